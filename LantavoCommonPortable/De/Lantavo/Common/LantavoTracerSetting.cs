namespace De.Lantavo.Common
{
    /// <summary>
    /// Defaults used when neither app settings nor JSON give a value: tracing off, level None, and
    /// no debug output, direct flushing or call counting.
    /// </summary>
    public class LantavoTracerSetting
    {
        /// <summary>
        /// Tracing enabled.
        /// </summary>
        public bool Tracing {  get; set; }
        /// <summary>
        /// TraceDebugView enabled.
        /// </summary>
        public bool DebugOutput { get; set; }
        /// <summary>
        /// Trace current level.
        /// </summary>
        public LantavoTraceLevels TraceLevels {  get; set; }
        /// <summary>
        /// Enable direct flushing.
        /// </summary>
        public bool DirectFlush { get; set; }
        /// <summary>
        /// Count calls.
        /// </summary>
        public bool CountCalls { get; set; }

        public LantavoTracerSetting()
        {
            TraceLevels = LantavoTraceLevels.None;
            Tracing = false;
            DebugOutput = false;
            DirectFlush = false;
            CountCalls = false;
        }
    }
}
