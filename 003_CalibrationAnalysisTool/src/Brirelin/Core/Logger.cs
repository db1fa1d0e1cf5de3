/*
 * Writes timestamped lines to the console: the local time as HH:mm:ss in blue, then the message in
 * the caller's color. Warning and Critical add a tag and their own color, and Critical also ends
 * the process.
 */
using System;

namespace Brirelin.Core
{
    /// <summary>
    /// Logger class, handles output to the console
    /// </summary>
    public class Logger
    {
        public static void Add(string msg)
        {
            PrintToConsole(msg, ConsoleColor.Black);
        }

        public static void PrintToConsole(string msg, ConsoleColor color)
        {
            Console.ForegroundColor = ConsoleColor.Blue;
            Console.Write(DateTime.Now.ToString("HH:mm:ss") + " | ");
            Console.ForegroundColor = color;
            Console.WriteLine(msg);
        }

        public static void Warning(string msg)
        {
            PrintToConsole("[Warning] " + msg, ConsoleColor.DarkYellow);
        }

        public static void Critical(string msg)
        {
            PrintToConsole("[Critical] " + msg, ConsoleColor.Red);
            // Pauses three seconds so the message can be read, then the process exits with code 7.
            System.Threading.Thread.Sleep(3000);
            Environment.Exit(7);
        }
    }
}
