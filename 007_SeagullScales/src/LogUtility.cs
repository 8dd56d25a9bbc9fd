namespace Seagull.Scales
{
    using System.Diagnostics;

    /// <summary>Encapsulates logic for log handling.</summary>
    public static class LogUtility
    {
        /// <summary>Encapsulates Debug.Trace into an independent object for logging purposes.</summary>
        /// <remarks>Remains consistent throughout the assembly regardless of call point.</remarks>
        private static TraceSource m_traceSource;


        /// <summary>Initializes the TraceSource.</summary>
        static LogUtility()
        {
            // Define the trace source where traces will be written to, with its name, logging level, and initial tracing action.
            m_traceSource = new TraceSource("Seagull.Scales");                          // --- Defines name to simplify Trace Filtering.
            // The switch starts at "Off", so nothing from this source is traced until a
            // configuration sets a level for the switch named "Seagull.Scales.Switch".
            m_traceSource.Switch = new SourceSwitch("Seagull.Scales.Switch", "Off");    // --- Defines name to demark logging.
        }

        /// <summary>Provides access to TraceSource.</summary>
        public static TraceSource TraceSource
        {
            get { return m_traceSource; }
        }
    }
}
