/*
 * Starts the development environment through its COM ProgID, focuses one tool window looked up by
 * GUID, waits, activates it, then releases the automation object and waits again before reporting
 * success. Each stage is logged through Shared.LogLine, and any exception is logged with its stack
 * trace and sets exit code 1.
 */
using System;
using System.Diagnostics;

namespace HelpUtil {
	class HelpUtil10 {
		[STAThread]
		static void Main(string[] args) {
			Shared.LogLine("Beginning Merge ...");
			
			Console.WriteLine("Beginning F1 Help Update for Visual Studio 2002 ...");
			Console.WriteLine("(NOTE: This could take several minutes)");
			try	{
				Type t = Type.GetTypeFromProgID("VisualStudio.DTE.7");
				// If the ProgID is not registered, nothing runs and nothing is printed, and the
				// exit code stays 0.
				if (t != null) {
					EnvDTE.DTE dte = (EnvDTE.DTE)Activator.CreateInstance(t, true);
					EnvDTE.Window w = dte.Windows.Item("{66DBA47C-61DF-11D2-AA79-00C04F990343}");
					w.SetFocus();
					System.Threading.Thread.Sleep(5000);
					w.Activate();

					// The COM reference is released and finalizers are forced so that no hold on
					// the automation object remains before the last wait.
					System.Runtime.InteropServices.Marshal.ReleaseComObject(dte);
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();					
					
					System.Threading.Thread.Sleep(5000);
					Console.WriteLine("Help Update Completed.\n");
					Shared.LogLine("Merge Complete");
				}
			} catch (Exception e) {
				Shared.LogLine("Exception: " + e.Message);
				Shared.LogLine("Stack Trace: " + e.StackTrace);
				
				Console.WriteLine("");
				Console.WriteLine("An Error Occured Forcing the Help Update for Visual Studio 2002");
				Console.WriteLine("and the process could not be completed.");
				Console.WriteLine("");
				Console.WriteLine("The next time F1 Help is accessed in the Visual Studio IDE");
				Console.WriteLine("a help update will be triggered.");
				
				Environment.ExitCode = 1;
			}
		}
	}
}
