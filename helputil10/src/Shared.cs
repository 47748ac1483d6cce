/*
 * Appends one timestamped line to a log file in the executable's folder, named after the process;
 * every failure is swallowed so logging never stops the caller.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace HelpUtil {
	public class Shared {
		internal static void LogLine(string line) {
			StreamWriter logging = null;
			try {
				string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\";
				path += Process.GetCurrentProcess().ProcessName + ".log";
				// The true argument opens the file for appending, so lines from earlier runs are
				// kept.
				logging = new StreamWriter(path, true);
				logging.WriteLine(DateTime.Now.ToString("yyyyMMdd") + " " + DateTime.Now.ToString("HHmmss") + " " + line);
			} catch {}
			try {
				if (null != logging) {
					logging.Flush();
					logging.Close();
					logging = null;
				}
			} catch {}
		}
	}
}
