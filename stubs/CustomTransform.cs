// Stand-in for the outside conversion library. The stand-in's own rule: the module ID's low byte
// is the port count (0x0004 a 4-port card, 0x0014 a 20-port card).
namespace Nova.LCT.GigabitSystem.Common
{
    public static class CustomTransform
    {
        public static int GetPortNumber(ushort moduleID)
        {
            return moduleID & 0xFF;
        }
    }
}
