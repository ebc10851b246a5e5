// Stand-in for the server and the sending cards it commands: it answers reads from memory blocks
// that its caller loads, and only those.
using System;
using System.Collections.Generic;

namespace Nova.LCT.Message.Client
{
    /// <summary>
    /// 服务端替身：保存设备表与各发送卡的内存块
    /// </summary>
    public class ServerProxyStandIn : ILCTServerBaseProxy
    {
        private readonly Dictionary<(string, int, uint), byte[]> _blocks = new Dictionary<(string, int, uint), byte[]>();

        public Dictionary<string, EquipmentInfo> EquipmentTable { get; } = new Dictionary<string, EquipmentInfo>();

        /// <summary>
        /// 载入发送卡在某地址的内存块
        /// </summary>
        public void SetSenderData(string portName, int senderIndex, uint address, byte[] block)
        {
            _blocks[(portName, senderIndex, address)] = block;
        }

        public byte[] ReadSenderData(string portName, int senderIndex, uint address, int length)
        {
            if (!_blocks.TryGetValue((portName, senderIndex, address), out var block))
            {
                return null;
            }
            var result = new byte[Math.Min(length, block.Length)];
            Array.Copy(block, result, result.Length);
            return result;
        }
    }
}
