/*
 * Formats log lines as local time with milliseconds, then a level, then the text. Code-based
 * overloads log INFO, or ERROR for an exception, and layer-based overloads put the layer name
 * before the message.
 */
using System;
using System.Diagnostics;

namespace Velneto.RISr2.Logging
{
    public class LogHandler
    {
        public enum Layers
        {
            Document
        }
    }

    /// <summary>
    /// Writes one line per call through System.Diagnostics.Trace, so the caller's trace
    /// listeners decide where it goes.
    /// </summary>
    public class Logger : LogHandler
    {
        public static void Log(decimal code)
        {
            Write("INFO", code.ToString());
        }

        public static void Log(decimal code, string message)
        {
            Write("INFO", code + " " + message);
        }

        public static void Log(decimal code, Exception ex)
        {
            // The exception's ToString adds its type, message and stack trace to the line.
            Write("ERROR", code + " " + ex);
        }

        public static void LogDebug(string message, Layers layer)
        {
            Write("DEBUG", layer + " " + message);
        }

        public static void LogWarning(string message, Layers layer)
        {
            Write("WARNING", layer + " " + message);
        }

        public static void LogError(string message, Layers layer)
        {
            Write("ERROR", layer + " " + message);
        }

        /// <summary>
        /// Internal so that PerformanceLogger writes the same line format under its own level.
        /// </summary>
        internal static void Write(string level, string text)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, text));
        }
    }

    public static class PerformanceLogger
    {
        public static void Log(string category, string message)
        {
            Logger.Write("PERFORMANCE", category + " " + message);
        }
    }
}
