/*
 * Plain structs that the trace, trace-info and raw-trace queries deserialize their JSON replies
 * into. Timestamps stay unparsed strings.
 */
namespace CitadelQueryProxy
{
    public struct TraceInfo
    {
        public string firstTimestamp;
        public string lastTimestamp;
    }
    public struct Trace
    {
        public string firstTimestamp;
        public int sampleInterval;
        public double[] data;
    }
    public struct RawTrace
    {
        public RawTraceItem[] rawtrace;
    }
    public struct RawTraceItem
    {
        public string timestamp;
        public double value;
    }
}
