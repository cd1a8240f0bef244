using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace CitadelQueryProxy
{
    /// <summary>
    /// Each call overwrites the last URL and raw response, so one instance should not serve
    /// concurrent queries if those properties are read afterwards.
    /// </summary>
    public class CitadelQueryProxy
    {
        string m_rawdata;
        string m_url;
        public CitadelQueryProxy(string host, string port)
        {
            this.ServerHost = host;
            this.ServerPort = port;
        }

        public CitadelQueryProxy()
        {
        }

        public string ServerHost { get; set; }
        public string ServerPort { get; set; }

        public string BaseUrl
        {
            get
            {
                return "http://" + ServerHost + ":" + ServerPort + "/nicitadel/";
            }
        }

        /// <summary>
        /// Read the raw data of the last request, before being deserialized into JSON
        /// </summary>
        public string LastReadRawData
        {
            get { return m_rawdata; }
        }

        public string LastRequestUrl
        {
            get { return m_url; }
        }
        /// <summary>
        /// Builds "?k1=v1&amp;k2=v2" with keys and values URL-encoded; with no parameters the
        /// result is the empty string, since the lone "?" is cut off.
        /// </summary>
        private string prepareParams(Parameters parameter)
        {
            string param = "?";

            foreach (KeyValuePair<string, string> item in parameter.param)
            {
                param += HttpUtility.UrlEncode(item.Key) + "=" + HttpUtility.UrlEncode(item.Value) + "&";
            }

            //I could use a string trimming function, but this code is simple and quick, so why not?
            return param.Substring(0, param.Length - 1);
        }

        /// <summary>
        /// Returns the response body as text; an HTTP error carrying a body is rethrown as a plain
        /// Exception whose message is that body, with the WebException kept as inner exception.
        /// </summary>
        private string RequestData(string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

            string responseValue = null;
            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseValue = reader.ReadToEnd();
                    }
            }
            catch (WebException ex)
            {
                // Without a response (DNS failure, refused connection, timeout) the original
                // WebException propagates unchanged.
                if (ex.Response != null)
                {
                    // Disposing the error response here releases the connection before the new
                    // exception leaves.
                    using (HttpWebResponse exResponse = ex.Response as HttpWebResponse)
                    using (var reader = new StreamReader(exResponse.GetResponseStream()))
                    {
                        throw new Exception(reader.ReadToEnd(), ex);
                    }
                }
                else throw;
            }

            return responseValue;
        }

        /// <summary>
        /// Get the list of the machines serving data for the Citadel system
        /// </summary>
        public string[] GetComputerList(Parameters parameter)
        {
            // Recorded before the request so LastRequestUrl shows the failing address when
            // RequestData throws.
            m_url = BaseUrl + "computerlist";
            m_url += prepareParams(parameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<string[]>(m_rawdata);
        }

        /// <summary>
        /// Get the list of the databases served by the machine named machine
        /// </summary>
        public string[] GetDataBaseList(string machine, Parameters parameter)
        {
            // The other queries encode their names with Uri.EscapeDataString, which keeps a space as %20.
            m_url = this.BaseUrl + "databaselist/" + HttpUtility.UrlEncode(machine);
            m_url += prepareParams(parameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<string[]>(m_rawdata);
        }

        /// <summary>
        /// Get the list of the variables stored by all loggers in Citadel
        /// </summary>
        public string[] GetTraceList(Parameters parameter)
        {
            m_url = this.BaseUrl + "tracelist";
            m_url += prepareParams(parameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<string[]>(m_rawdata);
        }

        /// <summary>
        /// Get some information about the specified trace in the specified time range on the database selected by the path parameter. The path parameter and the times are optional
        /// </summary>
        /// <param name="computer">The host of the logger database service (usually is localhost)</param>
        /// <param name="process">The database and/or process name</param>
        /// <param name="variable">The variable you want to get the data about</param>
        /// <param name="parameter">The query parameters</param>
        /// <returns>A TraceInfo structure that contains informations about the specified trace</returns>
        public TraceInfo GetTraceInfo(string computer, string process, string variable, Parameters parameter)
        {
            m_url = this.BaseUrl + "info/" + Uri.EscapeDataString(computer) + "/" + Uri.EscapeDataString(process) + "/" + Uri.EscapeDataString(variable);
            m_url += prepareParams(parameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<TraceInfo>(m_rawdata);
        }

        /// <summary>
        /// Get the trace of the specified variable and optional sampled at a lesser rate, with just maxitems points sampled evenly (for performance reasons). You can also specify an optional time range using start and end.
        /// </summary>
        /// <param name="computer">The host of the logger database service (usually is localhost)</param>
        /// <param name="process">The database and/or process name</param>
        /// <param name="variable">The variable you want to get the data about</param>
        /// <param name="parameter">The query parameters</param>
        /// <returns>A Trace structure that contains the trace</returns>
        public Trace GetTrace(string computer, string process, string variable, Parameters parameter)
        {
            m_url = this.BaseUrl + "trace/" + Uri.EscapeDataString(computer) + "/" + Uri.EscapeDataString(process) + "/" + Uri.EscapeDataString(variable);
            m_url += prepareParams(parameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<Trace>(m_rawdata);
        }

        /// <summary>
        /// Get the raw trace of the specified variable. You can specify an optional maximum number of items, even though this might cause performance issues, and a time range using start and end.
        /// </summary>
        /// <param name="computer">The host of the logger database service (usually is localhost)</param>
        /// <param name="process">The database and/or process name</param>
        /// <param name="variable">The variable you want to get the data about</param>
        /// <param name="parameter">The query parameters</param>
        /// <returns>A RawTrace structure that contains the raw trace</returns>
        public RawTrace GetRawTrace(string computer, string process, string variable, Parameters parameter)
        {
            // Decimate is turned off on a copy, so the caller's Parameters stay as they were.
            Parameters rawParameter = new Parameters { param = new Dictionary<string, string>(parameter.param), Decimate = false };
            // Unlike the other queries there is no resource segment here: the path starts directly
            // with the computer name.
            m_url = this.BaseUrl + Uri.EscapeDataString(computer) + "/" + Uri.EscapeDataString(process) + "/" + Uri.EscapeDataString(variable);
            m_url += prepareParams(rawParameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<RawTrace>(m_rawdata);
        }

        /// <summary>
        /// Get informations about alarms
        /// </summary>
        /// <param name="computer">The host of the logger database service (usually is localhost)</param>
        /// <param name="process">The database and/or process name, optional</param>
        /// <param name="variable">The variable you want to get the data about, optional</param>
        /// <param name="parameter">The query parameters: firstTimestamp and lastTimestamp for timerange and maxItems for limiting the cardinality</param>
        /// <returns>The alarms matching the query</returns>
        public AlarmInfo[] GetAlarms(string computer, string process, string variable, Parameters parameter)
        {
            
            // Process is appended only when non-empty, and variable only when process is present,
            // so a variable without a process is ignored; null counts as empty.
            m_url = this.BaseUrl + "alarms/" + Uri.EscapeDataString(computer);
            if (!string.IsNullOrEmpty(process))
            {
                m_url = m_url + "/" + Uri.EscapeDataString(process);
                if (!string.IsNullOrEmpty(variable))
                {
                    m_url = m_url + "/" + Uri.EscapeDataString(variable);
                }
            }
       
            m_url += prepareParams(parameter);
            m_rawdata = RequestData(m_url);
            return JavaScriptConvert.DeserializeObject<AlarmInfo[]>(m_rawdata);
        }
    }
}
