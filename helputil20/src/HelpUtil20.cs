/*
 * Starts a new development-environment instance through COM automation, focuses its help window,
 * then polls until that process exits. It tells the new instance apart by comparing snapshots of
 * devenv process IDs taken before and after creation. Start and completion are logged through
 * Shared.LogLine. Any exception is logged with its stack trace, reported on the console and turned
 * into exit code 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HelpUtil
{
    class HelpUtil20
    {
        static StreamWriter  logging = new StreamWriter(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\helppump.log", true);
        static void Main(string[] args)
        {
            Shared.LogLine("Beginning Merge ...");
            Console.WriteLine("Beginning F1 Help Update for Visual Studio 2005, this could take several minutes...");
            Console.WriteLine("(NOTE: If the Help update progress dialog closes and this window remains open\nthis window may then be closed...)");
            bool devEnvActive = true;
            // This stays 0 if no new devenv process is found; DevEnvRunning then matches nothing,
            // and the wait loop ends after one pause.
            int devEnvId = 0;
            try
            {
                Type dteType = Type.GetTypeFromProgID("VisualStudio.DTE.8.0");
                // A null type means the ProgID isn't registered, so the work is skipped and
                // completion is still reported.
                if (dteType != null)
                {
                    // This snapshot is taken before creation, so the new instance's PID can be
                    // identified afterwards.
                    ArrayList originalIds = ProcIDList();
                    

                    EnvDTE.DTE dte = (EnvDTE.DTE)Activator.CreateInstance(dteType, true);
                    // The first PID missing from the earlier snapshot is taken as the instance
                    // just started; for example, before {100} and after {100, 240} gives 240.
                    foreach (int id in ProcIDList())
                    {
                        bool matched = false;
                        foreach (int originalId in originalIds)
                        {
                            if (id == originalId)
                            {
                                matched = true;
                                break;
                            }
                        }
                        if (!matched)
                        {
                            devEnvId = id;
                            break;
                        }
                    }

                    // The window is looked up by a fixed identifier and given focus, which opens
                    // it in the new instance.
                    EnvDTE80.Window2 win = (EnvDTE80.Window2)dte.Windows.Item("{66DBA47C-61DF-11D2-AA79-00C04F990343}");
                    win.SetFocus();
                    System.Threading.Thread.Sleep(5000);
                    // The COM reference is released before waiting, so from here on the instance
                    // is tracked only by its PID.
                    Marshal.ReleaseComObject(dte);
                    // Polls every five seconds until the process with that ID is gone.
                    while (devEnvActive)
                    {
                        System.Threading.Thread.Sleep(5000);
                        devEnvActive = DevEnvRunning(devEnvId);
                    }
                    
                }

                // Runs pending finalizers, such as those of leftover COM wrappers, before the
                // program exits.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Console.WriteLine("Help Update Completed.\n");
                Shared.LogLine("Merge Complete");
            }
            catch (Exception e)
            {
                Shared.LogLine("Exception: " + e.Message);
                Shared.LogLine("Stack Trace: " + e.StackTrace);

                Console.WriteLine("");
                Console.WriteLine("An Error Occured Forcing the Help Update for Visual Studio 2005");
                Console.WriteLine("and the process could not be completed.");
                Console.WriteLine("");
                Console.WriteLine("The next time F1 Help is accessed in the Visual Studio IDE");
                Console.WriteLine("a help update will be triggered.");
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Returns the IDs, as boxed ints, of every running process named devenv.
        /// </summary>
        private static ArrayList ProcIDList()
        {
            ArrayList ids = new ArrayList();
            foreach (Process process in Process.GetProcesses())
            {
                if (process.ProcessName == "devenv")
                {
                    ids.Add(process.Id);
                }
            }
            return ids;
        }

        /// <summary>
        /// Returns true while a process with this ID exists; a reused ID only matches if that
        /// process is also named devenv.
        /// </summary>
        private static bool DevEnvRunning(int devEnvId)
        {
            foreach (Process process in Process.GetProcesses())
            {
                if (process.ProcessName == "devenv" && process.Id == devEnvId)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
