/*
 * Pauses for a key press only when the current process is the sole process attached to its
 * console, which is the case when that console was opened just for this program.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelteRex.CommonResources
{
    public static class ConsoleHelper
    {
        [DllImport(@"kernel32.dll", SetLastError = true)]
        static extern uint GetConsoleProcessList(uint[] processList, uint processCount);

        static uint[] ConsoleProcessList()
        {
            uint[] processList = new uint[128];
            uint processCount = GetConsoleProcessList(processList, (uint)processList.Length);
            // A count of zero means the call failed, and then null is returned. Otherwise only the
            // filled entries are kept.
            return processCount < 1 ? null : processList.Take((int)processCount).ToArray();
        }

        public static void WaitIfIsolatedConsole()
        {
            var processList = ConsoleProcessList();
            // A single entry means no other process, such as a shell, shares this console.
            if (processList != null && processList.Length == 1)
            {
                Console.Write(@"Press enter to continue...");
                try
                {
                    Console.ReadKey();
                }
                catch (Exception)
                {
                    // Any exception from ReadKey, for example when input is redirected, is
                    // replaced by a general Exception with a fixed message.
                    throw new Exception("there is error in Console input.");
                }
            }
        }
    }
}
