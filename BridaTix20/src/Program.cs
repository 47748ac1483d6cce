/*
 * Registers itself as a COM message filter, waits for a retry loop to end, then starts a Visual
 * Studio automation object and deletes old tabs once. For each assembly path, it opens a throwaway
 * Windows application project in a uniquely named temp folder and adds the assembly's components
 * to a toolbox tab. The filter has to be registered before any DTE call so that calls the busy IDE
 * rejects are retried rather than thrown.
 */
using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace BridaTix
{
    class Program : IOleMessageFilter
    {
        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        [STAThread]
        static void Main(string[] args)
        {
            Program p = new Program();
            p.Register();

            try
            {
                Shared.ShowInfo("Visual Studio 2005");

                DialogResult result = DialogResult.Retry;
                // Loops while CheckProcess answers Retry. Cancel ends the program before any
                // automation, and any other answer goes on.
                while (result == DialogResult.Retry)
                {
                    result = Shared.CheckProcess();
                    if (result == DialogResult.Cancel) return;
                }

                // Passes the first command-line argument, or an empty string when none is given.
                StringCollection paths = Shared.GetAssemblyPaths(args.Length == 0 ? string.Empty : args[0]);

                Type t = Type.GetTypeFromProgID("VisualStudio.DTE.8.0");
                if (t != null)
                {
                    DTE dte = (EnvDTE.DTE)Activator.CreateInstance(t, true);
                    if (dte != null)
                    {
                        // Runs once before the loop, so tabs are deleted a single time and not
                        // once per assembly.
                        Shared.DeleteBriderixTabs(dte);

                        foreach (string assemblyPath in paths)
                            AddToolBoxItems(assemblyPath, dte);

                        Marshal.ReleaseComObject(dte);
                        Console.WriteLine("Done.");
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e.Message);
            }

            // Lets finalizers release leftover COM wrappers, then keeps the console open for five
            // seconds before exiting.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            System.Threading.Thread.Sleep(5000);
        }

        private static void AddToolBoxItems(string assemblyPath, DTE dte)
        {
            string tabName = Shared.GetTabName(assemblyPath);

            // For example, C:\lib\Foo.dll gives Foo.dll; with no backslash, LastIndexOf returns -1
            // and the whole string is kept.
            string dll = assemblyPath.Substring(assemblyPath.LastIndexOf('\\') + 1);
            Console.WriteLine("Adding components from " + dll + " ...");

            // GetTempFileName also creates an empty file; only its random name is reused as the
            // project folder under the temp path.
            string name = Path.GetFileNameWithoutExtension(Path.GetTempFileName());
            string projPath = string.Format("{0}{1}", Path.GetTempPath(), name);

            Solution2 sln2 = dte.Solution as Solution2;
            string template = sln2.GetProjectTemplate("WindowsApplication.zip", "CSharp");
            // The last argument, false, adds the project to the current solution instead of
            // replacing it.
            sln2.AddFromTemplate(template, projPath, "dummyproj", false);

            Window w = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
            EnvDTE.ToolBoxTabs tabs = ((ToolBox)w.Object).ToolBoxTabs;
            ToolBoxTab briderixTab;
            // Item throws when no tab has that name, so the catch creates the tab.
            try
            {
                briderixTab = tabs.Item(tabName);
            }
            catch (Exception)
            {
                briderixTab = tabs.Add(tabName);
            }
            briderixTab.Activate();

            briderixTab.ToolBoxItems.Add(tabName, assemblyPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);

            // Passing false closes without saving, which discards the throwaway project.
            dte.Solution.Close(false);
        }

        void Register()
        {
            IOleMessageFilter newFilter = this;
            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(newFilter, out oldFilter);
        }
        void Revoke()
        {
            IOleMessageFilter newFilter = null;
            IOleMessageFilter oldFilter = null;
            CoRegisterMessageFilter(newFilter, out oldFilter);
        }

        public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
        {
            //Return the flag SERVERCALL_ISHANDLED.
            return 0;
        }
        public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Returning 200 makes COM retry the call after 200 ms, while -1 makes the rejected
            // call fail.
            if (dwRejectType == 2)
            // flag = SERVERCALL_RETRYLATER.
            {
                // Retry the call after 200 milliseconds.
                return 200;
            }
            // Too busy; cancel call.
            return -1; 
        }
        public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            //Return the flag PENDINGMSG_WAITDEFPROCESS.
            return 2; 
        }
    }
}
