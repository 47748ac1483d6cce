/*
 * Appends one time-stamped line to a log named after the running process, beside its executable.
 * Any failure while opening, writing or closing the file is swallowed, so logging never throws.
 */
namespace HelpUtil
{
   using System;
   using System.IO;
   using System.Diagnostics;
   
   public class Shared
   {
      internal static void LogLine(string line)
      {
         StreamWriter writer = null;
         try
         {
            string dir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\";

            string filename = dir + Process.GetCurrentProcess().ProcessName + @".log";
            writer = new StreamWriter(filename, true);
            // The HH format is a 24-hour clock, so 14:05:09 is written as 140509.
            writer.WriteLine(System.DateTime.Now.ToString("yyyyMMdd") + " "
                + System.DateTime.Now.ToString("HHmmss") + " " + line);
         }
         catch
         {
         }

         try
         {
            if (writer != null)
            {
               writer.Flush();
               writer.Close();
               writer = null;
            }
         }
         catch
         {
         }
      }
   }
}
