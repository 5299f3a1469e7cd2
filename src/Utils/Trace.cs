/*
 * Writes messages to the console, filtered by a static level shared by all callers. Info, Warning
 * and Error print only once SetTraceLevel raises the level to theirs, since it starts at Off;
 * Debug is switched separately and starts on. The If variants test a caller condition first.
 */
using System;
using System.Diagnostics;

namespace HMI.Utils
{
    // Class to handle all 'Trace' messages for HMI application.
    class Trace
    {
        // Define Trace levels
        public static readonly int Off = 0x00;
        public static readonly int ErrorLevel = 0x01;
        public static readonly int WarningLevel = 0x02;
        public static readonly int InfoLevel = 0x03;

        /// <summary>
        /// Higher levels include lower ones: at 2, Warning and Error print but Info does not.
        /// </summary>
        private static int currLevel = Off;
        private static bool debugEnabled = true;

        /// <summary>
        /// Unchecked: values above 3 act like InfoLevel, negatives like Off.
        /// </summary>
        public static void SetTraceLevel(Int32 newLevel)
        {
            currLevel = newLevel;
        }

        public static void EnableDebug(bool isEnabled)
        {
            debugEnabled = isEnabled;
        }

        public static void Info(string message)
        {
            if ((currLevel >= InfoLevel))
            {
                Console.WriteLine(message);
            }
        }

        public static void Warning(string message)
        {
            if ((currLevel >= WarningLevel))
            {
                Console.WriteLine(message);
            }
        }

        public static void Error(string message)
        {
            if ((currLevel >= ErrorLevel))
            {
                Console.WriteLine(message);
            }
        }

        public static void Debug(string message)
        {
            // Ignores currLevel, so Debug prints even at Off.
            if (debugEnabled)
            {
                Console.WriteLine(message);
            }
        }

        public static void InfoIf(string message, bool traceIf)
        {
            // A false condition skips the call entirely, so the level check never runs.
            if (traceIf) { Info(message); }
        }
        public static void WarningIf(string message, bool traceIf)
        {
            if (traceIf) { Warning(message); }
        }
        public static void ErrorIf(string message, bool traceIf)
        {
            if (traceIf) { Error(message); }
        }
        public static void DebugIf(string message, bool traceIf)
        {
            if (traceIf) { Debug(message); }
        }
    }
}
