/*
 * Writes level-tagged console lines prefixed with the caller's source file, line number and
 * current managed heap size. Debug messages are formatted but never printed.
 */
using System;

namespace PelriMex.util
{
    public class ALog
    {
        public static void Debug(string msg)
        {
            DebugPrintf(msg, "DBG");
        }

        public static void Info(string msg)
        {
            DebugPrintf(msg, "INF");
        }

        public static void Warning(string msg)
        {
            DebugPrintf(msg, "WRG");
        }

        public static void Error(string msg)
        {
            DebugPrintf(msg, "ERR");
        }

        protected static void DebugPrintf(string _message, string _level)
        {
            // Frame 2 skips DebugPrintf and the level wrapper, so it points at the code that
            // called Debug, Info, Warning or Error.
            var stackFrame = new System.Diagnostics.StackFrame(2, true);
            var file = stackFrame.GetFileName();
            var line = stackFrame.GetFileLineNumber();
            // For a 3145728-byte heap this gives "[3.00MB] ".
            string gcInfo = string.Format("[{0:F2}MB] ", GC.GetTotalMemory(false) / (1024.0 * 1024.0));
            if (_level != "DBG")
            {
                Console.WriteLine(file + " (" + line + ") : [" + _level + "] " + gcInfo + _message);
            }
        }
    }
}
