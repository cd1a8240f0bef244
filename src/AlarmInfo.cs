/*
 * Holds one alarm record as the alarm query deserializes it from the server's JSON array reply.
 * Each property is filled from the matching JSON field.
 */
namespace CitadelQueryProxy
{
    public class AlarmInfo
    {
        public string alarmUrl { get; set; }
        /// <summary>
        /// Times and users stay as the strings the server sends, and nothing here parses them.
        /// </summary>
        public string setTime { get; set; }
        public string setUser { get; set; }
        public string ackTime { get; set; }
        public string ackUser { get; set; }
        public string clearTime { get; set; }
        public string clearUser { get; set; }
        public double setPoint { get; set; }
        public double value { get; set; }
        public uint priority { get; set; }
        public string alarmArea { get; set; }
        public string alarmDescription { get; set; }
        public string ackComment { get; set; }
        public bool isEvent { get; set; }
        public long refnum { get; set; }
    }
}
