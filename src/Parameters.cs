/*
 * Holds the query options that every request method turns into a URL query string. Each typed
 * property reads and writes one entry of the shared param dictionary under its wire key, so only
 * options that were set are sent. Getters for unset options return a fallback without adding it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CitadelQueryProxy
{
    public class Parameters
    {
        private string serializeTime(DateTimeOffset time)
        {
            // The zzz format keeps the colon in the offset, so a +02:00 offset is written as
            // +02:00, the form deserializeTime reads back.
            return time.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        private DateTimeOffset deserializeTime(string rfcStr)
        {
            Regex rx = new Regex(@"(\d{4})-(\d{2})-(\d{2})T(\d{2}):(\d{2}):(\d{2})([\+-])(\d{1,2}):(\d{2})");
            var mr = rx.Match(rfcStr);

            // The sign group is put in front of both the hours and the minutes, so -05:30 gives an
            // offset of -5 h and -30 min. If the regex finds no match, the groups are empty and
            // int.Parse throws.
            return new DateTimeOffset(int.Parse(mr.Groups[1].Value),
                int.Parse(mr.Groups[2].Value),
                int.Parse(mr.Groups[3].Value),
                int.Parse(mr.Groups[4].Value),
                int.Parse(mr.Groups[5].Value),
                int.Parse(mr.Groups[6].Value),
                new TimeSpan(int.Parse(mr.Groups[7].Value + mr.Groups[8].Value), int.Parse(mr.Groups[7].Value + mr.Groups[9].Value), 0)
            );  
        }
        internal IDictionary<string, string> param = new Dictionary<string, string>();

        public string DatabasePath {  set { param["dbpath"] = value; } get {
             return this.param.ContainsKey("dbpath") ? this.param["dbpath"] : "" ; } }
         public string output_format {  set { param["OUTPUT_FORMAT"] = value; } get {
             return this.param.ContainsKey("OUTPUT_FORMAT") ? this.param["OUTPUT_FORMAT"] : "" ; } }
        public DateTimeOffset FirstTimestamp { set { param["start"] = serializeTime(value); } get {
            return this.param.ContainsKey("start") ? deserializeTime(this.param["start"]) : default(DateTimeOffset) ; } }
        public DateTimeOffset LastTimestamp { set { param["end"] = serializeTime(value); } get {
            return this.param.ContainsKey("end") ? deserializeTime(this.param["end"]) : default(DateTimeOffset) ; } }
        public uint MaxItems { set { param["maxItems"] = value.ToString(); } get {
            // When unset, this reports 1000 even though nothing is sent.
            return this.param.ContainsKey("maxItems") ? uint.Parse(this.param["maxItems"]) : 1000 ; } }
        public bool Decimate { set { param["decimate"] = value.ToString().ToLower(); } get {
            return this.param.ContainsKey("decimate") ? bool.Parse(this.param["decimate"]) : true ; } }

    }
}
