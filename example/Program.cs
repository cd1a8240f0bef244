/*
 * Exercises each query of CitadelQueryProxy against a host and port given on the command line. It
 * lists every computer with its databases and then all traces. For the first trace it fetches the
 * time range, a five-point resampled trace, the raw points and its computer's alarms.
 */
using System;
using CitadelQueryProxy;

// Usage: dotnet run --project example -- host port
var proxy = new CitadelQueryProxy.CitadelQueryProxy(args[0], args[1]);

foreach (string computer in proxy.GetComputerList(new Parameters()))
    Console.WriteLine("computer " + computer + ": databases " + string.Join(", ", proxy.GetDataBaseList(computer, new Parameters())));

string[] traces = proxy.GetTraceList(new Parameters());
Console.WriteLine("traces: " + string.Join(", ", traces));

// A trace list entry reads \\computer\database\variable
string[] name = traces[0].TrimStart('\\').Split('\\');
// After the leading backslashes are trimmed, the split puts computer, database and variable at
// indexes 0 to 2; an empty trace list makes traces[0] throw.
TraceInfo info = proxy.GetTraceInfo(name[0], name[1], name[2], new Parameters());
Console.WriteLine(traces[0] + " from " + info.firstTimestamp + " to " + info.lastTimestamp);

Trace trace = proxy.GetTrace(name[0], name[1], name[2], new Parameters { MaxItems = 5 });
Console.WriteLine("5 values from " + trace.firstTimestamp + " every " + trace.sampleInterval + " ms: " + string.Join(", ", trace.data));

foreach (RawTraceItem item in proxy.GetRawTrace(name[0], name[1], name[2], new Parameters()).rawtrace)
    Console.WriteLine("  " + item.timestamp + " " + item.value);

// With an empty database the proxy's request names only the computer, as ProxyTests checks.
foreach (AlarmInfo alarm in proxy.GetAlarms(name[0], "", "", new Parameters()))
    Console.WriteLine("alarm " + alarm.alarmUrl + " set " + alarm.setTime + " priority " + alarm.priority + ": " + alarm.alarmDescription);
