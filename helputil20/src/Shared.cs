/*
 * Appends one timestamped line per call to a log named after the running process, kept in the
 * folder of its executable. The file is opened and closed on every call, so no writer is held
 * between calls.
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
                string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\";
                path += Process.GetCurrentProcess().ProcessName + ".log";
                
                logging = new StreamWriter(path, true);
                // Each line reads yyyyMMdd, a space, HHmmss, a space, then the message. The true
                // argument opens the file in append mode, so lines from earlier runs are kept.
                logging.WriteLine(DateTime.Now.ToString("yyyyMMdd") + " " + DateTime.Now.ToString("HHmmss") + " " + line);
            }
            catch 
            {}
            
            // Flush and Close sit in their own guarded block, so the handle is released even when
            // the write threw.
            try
            {
                if(logging!=null)
                {
                    logging.Flush();
                    logging.Close();
                    logging = null;
                }
            }
            catch 
            {}
        }
    }
}
