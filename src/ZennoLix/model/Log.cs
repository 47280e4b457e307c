/*
 * Writes a log message to each "type=target" entry of a semicolon-separated list. WriteLog wraps
 * the text in a block of caller and local time, separators and a blank line, then calls OutputLog
 * per destination, which appends to a file, writes an event log entry, or ignores unknown types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace ZennoLix
{
	public static class Log
    {
		public static void WriteLog(string logText, string logLevel, string callingFrom, string logDestination)
		{
			// "file=app.log;eventviewer=Svc" gives two destinations; a trailing ";" adds an empty
			// one that OutputLog ignores.
			var destinations = logDestination.Split(new string[] { ";" }, StringSplitOptions.None);
            foreach (var destination in destinations)
            {
                var lines = new List<string>();
                lines.Add(string.Format("{0} {1}", callingFrom, DateTime.Now.ToString()));
                lines.Add("====================");
                lines.Add(logText);
                lines.Add("====================");
                lines.Add("");
                OutputLog(destination, logText, lines, logLevel);
            }
		}

		public static void OutputLog(string logDestination, string summaryText, List<string> lines, string logType)
		{
			var destinationType = logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[0];
			switch (destinationType)
			{
				case "file":
					File.AppendAllLines(logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[1], lines);
					break;
				case "eventviewer":
					var el = new EventLog();
					// A missing event source is created under a log of the same name.
					if (!EventLog.SourceExists(logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[1]))
						EventLog.CreateEventSource(logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[1],
												 logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[1]);
					el.Source = logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[1];
					el.Log = logDestination.Split(new string[] { "=" }, StringSplitOptions.None)[1];
					EventLogEntryType selectedLogType;
					// Matching is case-sensitive; any other level becomes Information.
					switch (logType)
					{
						case "Error":
							selectedLogType = EventLogEntryType.Error;
							break;
						case "Info":
							selectedLogType = EventLogEntryType.Information;
							break;
						case "Warn":
							selectedLogType = EventLogEntryType.Warning;
							break;
						default:
							selectedLogType = EventLogEntryType.Information;
							break;
					}
					var logMessage = string.Join("\r\n", lines);
					// Longer messages keep only their first 31839 characters.
					if (logMessage.Length > 31839)
						logMessage = logMessage.Substring(0, 31839);
					el.WriteEntry(logMessage, selectedLogType);
					el.Dispose();
					break;
				default:
					break;
			}
		}
    }
}
