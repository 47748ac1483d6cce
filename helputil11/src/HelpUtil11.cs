/*
 * Starts the IDE as a COM automation server, focuses and then activates one of its windows, and
 * reports the outcome on the console and through Shared.LogLine. Any exception goes to the catch
 * block, which logs the message and stack trace and sets exit code 1.
 */
using System;
using System.IO;
using EnvDTE;


namespace HelpUtil
{
  class HelpUtil11{
		static StreamWriter logging = new StreamWriter(
			Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().
			MainModule.FileName)+@"\helppump.log", true);

		static void Main(string[] args)
		{
      Shared.LogLine("Beginning Merge ...");

      System.Console.WriteLine("Beginning F1 Help Update for Visual Studio 2003 ...");
      System.Console.WriteLine("(NOTE: This could take several minutes)");

      try
      {
        Type t = System.Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
        // When the ProgID is not registered, the block is skipped with no console message and the
        // exit code stays 0.
        if (t != null)
        {
          EnvDTE.DTE dte = (EnvDTE.DTE)Activator.CreateInstance(t, true);
          EnvDTE.Window win = dte.Windows.Item("{66DBA47C-61DF-11D2-AA79-00C04F990343}");
          win.SetFocus();
          System.Threading.Thread.Sleep(5000);
          win.Activate();
          // Releasing the reference, then collecting and running finalizers, drops any remaining
          // runtime wrappers so this process does not keep the automation server alive.
          System.Runtime.InteropServices.Marshal.ReleaseComObject(dte); 
          System.GC.Collect();
          System.GC.WaitForPendingFinalizers();
          System.Threading.Thread.Sleep(5000);
          System.Console.WriteLine("Help Update Completed.\n");
          Shared.LogLine("Merge Complete");
        }
      }
      catch(Exception e)
      {
        Shared.LogLine("Exception: "+e.Message);
        Shared.LogLine("Stack Trace: "+e.StackTrace);
        System.Console.WriteLine("");
        System.Console.WriteLine("An Error Occured Forcing the Help Update for Visual Studio 2003");
        System.Console.WriteLine("and the process could not be completed.");
        System.Console.WriteLine("");
        System.Console.WriteLine("The next time F1 Help is accessed in the Visual Studio IDE");
        System.Console.WriteLine("a help update will be triggered.");
        System.Environment.ExitCode = 1;
      }
    }
  }
}
