// Stand-in for the historian's web service, which can't be had here: a small HttpListener server
// that answers the paths under /nicitadel/ that CitadelQueryProxy queries, computing every reply
// from a JSON data file (computer -> database -> variable -> points and alarms) and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CitadelServer
{
    public class Variable
    {
        public JArray[] points = new JArray[0];
        public JObject[] alarms = new JObject[0];
    }

    public class CitadelServer
    {
        const string TimeFormat = "yyyy-MM-ddTHH:mm:sszzz";
        readonly Dictionary<string, Dictionary<string, Dictionary<string, Variable>>> data;
        readonly HttpListener listener = new HttpListener();

        class HttpError : Exception
        {
            public readonly int Status;
            public HttpError(int status, string message) : base(message) { Status = status; }
        }

        public CitadelServer(string dataFile)
        {
            data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, Variable>>>>(
                File.ReadAllText(dataFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample.json");
            new CitadelServer(file).Start(port);
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/nicitadel/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/nicitadel/");
            listener.Prefixes.Add("http://localhost:" + port + "/nicitadel/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    Serve(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                body = JsonConvert.SerializeObject(Answer(context.Request.Url));
            }
            catch (Exception e)
            {
                status = e is HttpError error ? error.Status : 500;
                body = e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        object Answer(Uri url)
        {
            string[] segments = url.AbsolutePath.Substring("/nicitadel/".Length)
                .Split('/', StringSplitOptions.RemoveEmptyEntries).Select(HttpUtility.UrlDecode).ToArray();
            var query = HttpUtility.ParseQueryString(url.Query);
            DateTimeOffset? start = Time(query, "start"), end = Time(query, "end");
            bool Within(DateTimeOffset t) => !(t < start) && !(t > end);
            int maxItems = 1000;
            if (query["maxItems"] != null && !int.TryParse(query["maxItems"], out maxItems) || maxItems < 0)
                throw new HttpError(400, "malformed maxItems " + query["maxItems"]);
            string resource = segments.Length > 0 ? segments[0] : "";

            if (resource == "computerlist" && segments.Length == 1)
                return data.Keys;
            if (resource == "databaselist" && segments.Length == 2)
                return Computer(segments[1]).Keys;
            if (resource == "tracelist" && segments.Length == 1)
                return from c in data from d in c.Value from v in d.Value select @"\\" + c.Key + @"\" + d.Key + @"\" + v.Key;
            if (resource == "alarms" && segments.Length >= 2 && segments.Length <= 4)
            {
                var databases = Computer(segments[1]).Where(d => segments.Length < 3 || d.Key == segments[2]);
                if (segments.Length == 3) Database(segments[1], segments[2]);
                if (segments.Length == 4) Trace(segments[1], segments[2], segments[3]);
                return (from d in databases from v in d.Value where segments.Length < 4 || v.Key == segments[3]
                        from a in v.Value.alarms let t = Parse((string)a["setTime"])
                        where Within(t) orderby t select a).Take(maxItems);
            }
            var points = (segments.Length == 4 && (resource == "info" || resource == "trace")) ? Trace(segments[1], segments[2], segments[3])
                : segments.Length == 3 ? Trace(segments[0], segments[1], segments[2]) : throw new HttpError(404, "unknown path " + url.AbsolutePath);
            var inRange = points.Where(p => Within(p.Time)).ToList();

            if (resource == "info" && segments.Length == 4)
                return new { firstTimestamp = inRange.FirstOrDefault()?.Stamp, lastTimestamp = inRange.LastOrDefault()?.Stamp };
            if (resource == "trace" && segments.Length == 4)
            {
                DateTimeOffset first = start ?? points.First().Time, last = end ?? points.Last().Time;
                int interval = maxItems > 1 ? (int)((last - first).TotalMilliseconds / (maxItems - 1)) : 0;
                var values = Enumerable.Range(0, maxItems).Select(i => first.AddMilliseconds((double)i * interval))
                    .Select(t => points.LastOrDefault(p => p.Time <= t)?.Value ?? double.NaN);
                return new { firstTimestamp = first.ToString(TimeFormat, CultureInfo.InvariantCulture), sampleInterval = interval, data = values };
            }
            bool decimate = query["decimate"] == null || bool.Parse(query["decimate"]);
            var kept = inRange.Count <= maxItems || !decimate ? inRange.Take(maxItems)
                : Enumerable.Range(0, maxItems).Select(i => inRange[maxItems > 1 ? (int)((long)i * (inRange.Count - 1) / (maxItems - 1)) : 0]);
            return new { rawtrace = kept.Select(p => new { timestamp = p.Stamp, value = p.Value }) };
        }

        record Point(string Stamp, DateTimeOffset Time, double Value);

        Dictionary<string, Dictionary<string, Variable>> Computer(string computer)
        {
            return data.TryGetValue(computer, out var databases) ? databases : throw new HttpError(404, "unknown computer " + computer);
        }

        Dictionary<string, Variable> Database(string computer, string database)
        {
            return Computer(computer).TryGetValue(database, out var variables) ? variables : throw new HttpError(404, "unknown database " + database);
        }

        List<Point> Trace(string computer, string database, string variable)
        {
            if (!Database(computer, database).TryGetValue(variable, out var v))
                throw new HttpError(404, "unknown variable " + variable);
            return v.points.Select(p => new Point((string)p[0], Parse((string)p[0]), (double)p[1])).OrderBy(p => p.Time).ToList();
        }

        static DateTimeOffset Parse(string time)
        {
            return DateTimeOffset.ParseExact(time, TimeFormat, CultureInfo.InvariantCulture);
        }

        static DateTimeOffset? Time(System.Collections.Specialized.NameValueCollection query, string key)
        {
            if (query[key] == null) return null;
            if (DateTimeOffset.TryParseExact(query[key], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                return time;
            throw new HttpError(400, "malformed " + key + " " + query[key]);
        }
    }
}
