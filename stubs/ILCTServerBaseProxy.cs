// Stand-in for the server's proxy interface: only the members this component calls.
using System.Collections.Generic;

namespace Nova.LCT.Message.Client
{
    /// <summary>
    /// 服务端代理（替身）
    /// </summary>
    public interface ILCTServerBaseProxy
    {
        /// <summary>
        /// 设备表：端口名称 → 设备信息
        /// </summary>
        Dictionary<string, EquipmentInfo> EquipmentTable { get; }

        /// <summary>
        /// 从发送卡读取数据，无应答时返回null
        /// </summary>
        byte[] ReadSenderData(string portName, int senderIndex, uint address, int length);
    }

    /// <summary>
    /// 设备信息（替身）
    /// </summary>
    public class EquipmentInfo
    {
        /// <summary>
        /// 模块ID
        /// </summary>
        public ushort ModuleID { get; set; }

        /// <summary>
        /// 发送卡数量
        /// </summary>
        public int EquipTypeCount { get; set; }
    }
}
