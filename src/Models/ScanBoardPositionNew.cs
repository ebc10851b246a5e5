namespace LCT.Utils.Models
{
    /// <summary>
    /// 接收卡位置
    /// </summary>
    public class ScanBoardPositionNew
    {
        /// <summary>
        /// 端口名称
        /// </summary>
        public string SelectedPortName { get; set; }

        /// <summary>
        /// 发送卡索引
        /// </summary>
        public int SenderIndex { get; set; }

        /// <summary>
        /// 网口索引
        /// </summary>
        public int PortIndex { get; set; }

        /// <summary>
        /// 接收卡索引
        /// </summary>
        public int ScanBdIndex { get; set; }
    }
}
