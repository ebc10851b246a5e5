// Stand-in for the outside hardware configuration library.
namespace Nova.LCT.GigabitSystem.HWConfigAccessor
{
    /// <summary>
    /// 发卡接口类型
    /// </summary>
    public enum CoaxialType
    {
        OpticalFiber,
        CoaxialCable
    }
}
