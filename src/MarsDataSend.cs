/*
 * Reads a block of the given length at an address from the card that a position names by port name
 * and sender index. When the card does not answer, it logs an error carrying the command name.
 */
using LCT.Utils.Models;
using Nova.LCT.GigabitSystem.Log;
using Nova.LCT.Message.Client;

namespace LCT.DataManager.TGDataManager
{
    /// <summary>
    /// 发送卡命令收发
    /// </summary>
    public static class MarsDataSend
    {
        /// <summary>
        /// 从发送卡读取指定地址的数据，无应答时返回null
        /// </summary>
        public static byte[] ReceiveCommandBySender(ILCTServerBaseProxy serverProxy, ScanBoardPositionNew position, uint address, string commandName, int length)
        {
            var data = serverProxy.ReadSenderData(position.SelectedPortName, position.SenderIndex, address, length);
            // Null is logged but still returned, so callers must check it themselves.
            if (data == null)
            {
                SystemLogCtrl.Error($"MarsDataSend >> ReceiveCommandBySender : {commandName} 发送卡无应答！");
            }
            return data;
        }
    }
}
