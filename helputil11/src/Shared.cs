/*
 * Appends one timestamped line per call to a log named after the process, in the executable's
 * folder, opening and closing the file each time.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace HelpUtil
{
	public class Shared
  {
    internal static void LogLine(string line)
    {
      StreamWriter logging = null; 
      try
      {
        string path = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)+@"\";
        path += System.Diagnostics.Process.GetCurrentProcess().ProcessName+".log";
        logging = new StreamWriter(path, true);
        logging.WriteLine(DateTime.Now.ToString("yyyyMMdd")+" "+DateTime.Now.ToString("HHmmss")+" "+line);
      }
      catch
      {}
      // flush to disk and close
      try
      {
        // Failures in both steps are swallowed, so a logging error never reaches the caller.
        if(logging!=null)
        {
          logging.Flush();
          logging.Close();
          logging = null;
        }
      }
      catch{}
    }
  }
}
