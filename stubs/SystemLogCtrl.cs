// Stand-in for the outside log library: writes each line to standard error.
using System;

namespace Nova.LCT.GigabitSystem.Log
{
    public static class SystemLogCtrl
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
