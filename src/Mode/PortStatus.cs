namespace LCT.DataManager.EquipmentManager.Mode
{
    /// <summary>
    /// 设备的端口状态
    /// </summary>
    public class PortStatus
    {
        /// <summary>
        /// 发送卡索引
        /// </summary>
        public int SenderIndex { get; set; }

        /// <summary>
        /// 端口索引
        /// </summary>
        public int PortIndex { get; set; }

        /// <summary>
        /// 端口接收状态
        /// </summary>
        public bool PortLink { get; set; }

        /// <summary>
        /// 端口有效状态
        /// </summary>
        public bool PortValid { get; set; }
    }

    /// <summary>
    /// The numeric values are not consecutive, and Other is the default used when the state byte
    /// matches neither marker.
    /// </summary>
    public enum MasterOrSlave
    {
        Master = 0,
        Slave = 1,
        Other = 3
    }
}
