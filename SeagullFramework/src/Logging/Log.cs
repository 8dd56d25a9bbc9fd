using System.Diagnostics;

namespace Seagull.Framework.Logging
{
    /// <summary>
    /// Writes diagnostic messages, each with its level, to the trace listeners.
    /// </summary>
    public partial class Log
    {
        /// <summary>Logs a failed assertion: something that should not have happened.</summary>
        public void Assert(string format, params object[] args)
        {
            Write("Assert", format, args);
        }

        /// <summary>Logs the message when the condition does not hold.</summary>
        public void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write("Assert", message);
            }
        }

        public void Warning(string format, params object[] args)
        {
            Write("Warning", format, args);
        }

        public void Info(string format, params object[] args)
        {
            Write("Info", format, args);
        }

        protected static void Write(string level, string format, params object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            System.Diagnostics.Trace.WriteLine(message, level);
        }
    }
}
