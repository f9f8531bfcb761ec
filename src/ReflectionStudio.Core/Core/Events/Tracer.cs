/*
 * Writes one line per call to System.Diagnostics.Trace, prefixed ERROR, VERBOSE or SPEAK. Error
 * puts the exception message first and the source on the next line, and it throws if exception is
 * null.
 */
using System;
using System.Diagnostics;

namespace ReflectionStudio.Core.Events
{
    /// <summary>
    /// 日志：写到System.Diagnostics.Trace
    /// </summary>
    public static class Tracer
    {
        public static void Error(string source, Exception exception)
        {
            Trace.WriteLine("ERROR " + exception.Message + Environment.NewLine + source);
        }

        public static void Verbose(string source, string message)
        {
            Trace.WriteLine("VERBOSE " + source + ": " + message);
        }

        /// <summary>
        /// 本机没有语音设备，朗读的内容同样写入日志
        /// </summary>
        public static void Speak(string message)
        {
            Trace.WriteLine("SPEAK " + message);
        }
    }
}
