/*
 * Starts the development environment through its COM automation ProgID, activates one of its
 * windows, waits five seconds and releases the COM reference, then forces garbage collection.
 * Progress goes to the console and, through Shared.LogLine, to a log file. Any exception is logged
 * with its stack trace, a console explanation is printed, and the exit code becomes 1.
 */
namespace HelpUtil
{
   using System;
   using System.Diagnostics;
   using EnvDTE80;
   using System.Runtime.InteropServices;
   using System.IO;
   using System.Threading;

   class HelpUtil35
   {
      private static StreamWriter logging = new StreamWriter(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\helppump.log", true);

      static void Main(string[] args)
      {
         bool devEnvRunning = false;
         try
         {
            Shared.LogLine("Beginning Merge ...");
            Console.WriteLine("Beginning F1 Help Update for Visual Studio 2008 ...");
            Console.WriteLine("(NOTE: This could take several minutes)");

            // Perform Update
            Type t = Type.GetTypeFromProgID("VisualStudio.DTE.9.0");
            // A null type means the ProgID is not registered, so the update step is skipped and
            // completion is still reported.
            if (t != null)
            {
               // Passing true allows a non-public constructor; this call starts the environment as
               // a COM server.
               DTE2 ide = (DTE2)Activator.CreateInstance(t, true);
               Window2 window = (Window2)ide.Windows.Item("{66DBA47C-61DF-11D2-AA79-00C04F990343}");
               window.Activate();
               Thread.Sleep(5000);
               Marshal.ReleaseComObject(ide);
            }

            // Waiting for pending finalizers lets any leftover COM wrappers release before the
            // program moves on.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            while (devEnvRunning)
            {
               Thread.Sleep(5000);
               devEnvRunning = DevEnvRunning();
            }

            Console.WriteLine("Help Update Completed.\n");
            Shared.LogLine("Merge Complete");
         }
         catch (Exception e)
         {
            Shared.LogLine("Exception: " + e.Message);
            Shared.LogLine("Stack Trace: " + e.StackTrace);
            Console.WriteLine("");
            Console.WriteLine("An Error Occured Forcing the Help Update for Visual Studio 2008");
            Console.WriteLine("and the process could not be completed.");
            Console.WriteLine("");
            Console.WriteLine("The next time F1 Help is accessed in the Visual Studio IDE");
            Console.WriteLine("a help update will be triggered.");
            Environment.ExitCode = 1; // 1=Failure
         }
      }

      private static bool DevEnvRunning()
      {
         // Returns true as soon as any process named devenv exists on the machine, whichever
         // session owns it.
         foreach (Process p in Process.GetProcesses()) 
         {    
            if (p.ProcessName == "devenv")          
               return true; 
         } 
         return false;  
      }
   }
}
