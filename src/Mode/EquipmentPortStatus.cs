using System.Collections.Generic;

namespace LCT.DataManager.EquipmentManager.Mode
{
    /// <summary>
    /// Status for one sending card, identified by port name together with sender index.
    /// </summary>
    public class EquipmentPortStatus
    {
        /// <summary>
        /// 端口名称
        /// </summary>
        public string SelectedPortName { get; set; }

        /// <summary>
        /// 卡索引
        /// </summary>
        public int SenderIndex { get; set; }

        /// <summary>
        /// 主备状态
        /// </summary>
        public MasterOrSlave StandbyState { get; set; }

        /// <summary>
        /// 网口状态列表
        /// </summary>
        public List<PortStatus> PortStatusList { get; set; }
    }
}
