/*
 * Checks the query string that CitadelQueryProxy builds from Parameters, read from LastRequestUrl
 * after a request to a closed port fails.
 */
using System;
using System.Net;
using Xunit;

namespace CitadelQueryProxy.Tests
{
    public class ParametersTests
    {
        [Fact]
        public void QueryStringAndTimesAsSent()
        {
            // Nothing listens on this port: the request is refused after LastRequestUrl is set.
            var proxy = new CitadelQueryProxy("127.0.0.1", ServerFixture.FreePort().ToString());
            var p = new Parameters();
            Assert.Throws<WebException>(() => proxy.GetTraceList(p));
            // Default parameters add no query string at all.
            Assert.Equal(proxy.BaseUrl + "tracelist", proxy.LastRequestUrl);

            var first = new DateTimeOffset(2020, 3, 5, 14, 7, 9, new TimeSpan(-3, -30, 0));
            var last = new DateTimeOffset(2020, 3, 6, 1, 2, 3, new TimeSpan(5, 30, 0));
            p.FirstTimestamp = first;
            p.LastTimestamp = last;
            p.MaxItems = 5;
            p.Decimate = false;
            p.DatabasePath = @"C:\db x";
            p.output_format = "JSON";
            Assert.Throws<WebException>(() => proxy.GetTraceList(p));
            // Each time keeps its own offset, with escapes in lowercase hex; the space in the path
            // comes out as +, and output_format is sent as OUTPUT_FORMAT.
            Assert.Equal(proxy.BaseUrl + "tracelist?start=2020-03-05T14%3a07%3a09-03%3a30&end=2020-03-06T01%3a02%3a03%2b05%3a30"
                + "&maxItems=5&decimate=false&dbpath=C%3a%5cdb+x&OUTPUT_FORMAT=JSON", proxy.LastRequestUrl);
            // Round-trip strings compare the offset too, which DateTimeOffset equality ignores.
            Assert.Equal(first.ToString("o"), p.FirstTimestamp.ToString("o"));
            Assert.Equal(last.ToString("o"), p.LastTimestamp.ToString("o"));
        }
    }
}
