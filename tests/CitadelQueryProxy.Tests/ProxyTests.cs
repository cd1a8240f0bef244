using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CitadelQueryProxy.Tests
{
    /// <summary>Hosts the stand-in service on the shipped sample, on a free loopback port.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly string Port = FreePort().ToString();
        readonly CitadelServer.CitadelServer server = new CitadelServer.CitadelServer(Path.Combine(AppContext.BaseDirectory, "sample.json"));

        public ServerFixture() { server.Start(int.Parse(Port)); }

        public void Dispose() { server.Stop(); }

        /// <summary>
        /// Binding to port 0 lets the system assign an unused loopback port, which is read back and
        /// then released for the server.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    public class ProxyTests : IClassFixture<ServerFixture>
    {
        readonly CitadelQueryProxy proxy;
        const string Tank1 = "Tank1", Plant = "Plant Data";

        public ProxyTests(ServerFixture fixture) { proxy = new CitadelQueryProxy("127.0.0.1", fixture.Port); }

        [Fact]
        public void ComputerList()
        {
            Assert.Equal(new[] { "localhost", "historian2" }, proxy.GetComputerList(new Parameters()));
        }

        [Fact]
        public void DataBaseList()
        {
            Assert.Equal(new[] { "Plant Data", "Utilities" }, proxy.GetDataBaseList("localhost", new Parameters()));
        }

        [Fact]
        public void TraceList()
        {
            string[] traces = proxy.GetTraceList(new Parameters());
            Assert.Equal(4, traces.Length);
            Assert.Contains(@"\\localhost\Plant Data\Tank1", traces);
        }

        [Fact]
        public void TraceInfo()
        {
            // 14:07 falls between sample points, so the first timestamp reported is the next
            // point, 14:10.
            var p = new Parameters { FirstTimestamp = DateTimeOffset.Parse("2020-03-05T14:07:00+01:00") };
            TraceInfo info = proxy.GetTraceInfo("localhost", Plant, Tank1, p);
            Assert.Equal("2020-03-05T14:10:00+01:00", info.firstTimestamp);
            Assert.Equal("2020-03-05T14:45:00+01:00", info.lastTimestamp);
        }

        [Fact]
        public void Trace()
        {
            Trace trace = proxy.GetTrace("localhost", Plant, Tank1, new Parameters { MaxItems = 5 });
            Assert.Equal("2020-03-05T14:00:00+01:00", trace.firstTimestamp);
            // Five samples from 14:00 to 14:45 leave four gaps of 45 min / 4 = 675000 ms; each
            // value is the last point at or before its sample time.
            Assert.Equal(675000, trace.sampleInterval);
            Assert.Equal(new[] { 1.5, 2.5, 3.5, 4.5, 6.0 }, trace.data);
        }

        [Fact]
        public void RawTraceTurnsDecimateOffOnACopy()
        {
            // With decimation off, the first three points come back in a row (14:00, 14:05,
            // 14:10), while the caller's Parameters keep Decimate set.
            var p = new Parameters { MaxItems = 3, Decimate = true };
            RawTrace raw = proxy.GetRawTrace("localhost", Plant, Tank1, p);
            Assert.True(p.Decimate);
            Assert.Equal(new[] { 1.5, 2.0, 2.5 }, raw.rawtrace.Select(i => i.value));
            Assert.Equal("2020-03-05T14:05:00+01:00", raw.rawtrace[1].timestamp);
        }

        [Fact]
        public void AlarmsLeaveOutTheVariableWithoutAProcess()
        {
            // An empty database stops the path at the computer, so alarms of every variable there
            // come back, ordered by set time.
            AlarmInfo[] alarms = proxy.GetAlarms("localhost", "", Tank1, new Parameters());
            Assert.EndsWith("/nicitadel/alarms/localhost", proxy.LastRequestUrl);
            Assert.Equal(new[] { "Tank1.LO", "Pressure.Event", "Tank1.HI", "Tank2.LO" }, alarms.Select(a => a.alarmUrl));
            Assert.Equal(5u, alarms[2].priority);
            Assert.Equal("2020-03-05T14:37:00+01:00", alarms[2].ackTime);
        }

        [Fact]
        public void ServerErrorBodyBecomesTheMessage()
        {
            var e = Assert.Throws<Exception>(() => proxy.GetTraceInfo("localhost", Plant, "Tank9", new Parameters()));
            Assert.Equal("unknown variable Tank9", e.Message);
            Assert.IsType<WebException>(e.InnerException);
            Assert.Equal(proxy.BaseUrl + "info/localhost/Plant%20Data/Tank9", proxy.LastRequestUrl);
        }
    }
}
