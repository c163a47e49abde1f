/*
 * Static entry points that pass each line to the shared LogManager instance: Write(string) and
 * Info log at INFO, while Error and every exception overload log at ERROR.
 */
using System;
using System.Diagnostics;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Log
{
    public static class LOG
    {
        public static void Write(string message)
        {
            Singleton<LogManager>.Instance.Write("INFO", message);
        }

        public static void Write(Exception ex)
        {
            // Logs the exception's full ToString text, which holds its type, message and stack
            // trace.
            Singleton<LogManager>.Instance.Write("ERROR", ex.ToString());
        }

        public static void Write(Exception ex, string message)
        {
            // The message comes first, with the exception text on the next line.
            Singleton<LogManager>.Instance.Write("ERROR", message + Environment.NewLine + ex);
        }

        public static void Error(string message)
        {
            Singleton<LogManager>.Instance.Write("ERROR", message);
        }

        public static void Error(string message, Exception ex)
        {
            Singleton<LogManager>.Instance.Write("ERROR", message + Environment.NewLine + ex);
        }

        /// <summary>
        /// trace also sends the line to the debug trace listeners.
        /// </summary>
        public static void Info(string message, bool trace)
        {
            Singleton<LogManager>.Instance.Write("INFO", message);
            // Trace gets only the bare message, without the timestamp or level.
            if (trace)
                Trace.WriteLine(message);
        }
    }
}
