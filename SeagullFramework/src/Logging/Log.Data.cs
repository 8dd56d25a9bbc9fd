namespace Seagull.Framework.Logging
{
    public partial class Log
    {
        /// <summary>Logs an error: an operation failed.</summary>
        public void Error(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        /// <summary>Logs a trace message: the detail of what is being done.</summary>
        public void Trace(string format, params object[] args)
        {
            Write("Trace", format, args);
        }
    }
}
