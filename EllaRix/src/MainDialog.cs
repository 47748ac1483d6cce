/*
 * Finds installed component assemblies by reading the AssemblyFolders registry key under both the
 * machine and the user hive, shows them in a scrollable list, and launches helper executables that
 * merge or remove their help and add toolbox items for each installed IDE version. The three path
 * properties scan the registry again on every read, and the load check, the panel builder and
 * MergePaths each read them, so nothing is cached. Each button handler loops on CheckDevEnv until
 * no devenv process remains or the user cancels, then starts helpers one at a time and waits for
 * each to exit. All of this runs on the UI thread, and a failing key, file or launch is skipped so
 * the rest of the run goes on.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace EllaRix
{
	/// <summary>
	/// Main window. Apart from its controls, its only state is m_Shown; everything it lists is
	/// recomputed from the registry when needed.
	/// </summary>
	public class MainDialog : System.Windows.Forms.Form
	{
        /// <summary>
        /// Read under both HKLM and HKCU. Each subkey names a component, and the subkey's default
        /// value holds the folder that contains the assembly.
        /// </summary>
        const string AssemblyFoldersKey = @"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders";
        /// <summary>
        /// Its subkeys are IDE version names such as "8.0". Ides keeps those that parse to at least
        /// 7.0 and have a non-empty InstallDir.
        /// </summary>
        const string VisualStudioKey = @"SOFTWARE\Microsoft\VisualStudio";

		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button cmdMerge;
        private System.Windows.Forms.Button cmdToolbox;
        private System.Windows.Forms.Label lblGreeting;
        private System.Windows.Forms.Label lblComponents;
        private System.Windows.Forms.Panel panelComponentsOuter;
        private System.Windows.Forms.Panel panelComponentsInner;
        private System.Windows.Forms.VScrollBar vsComponents;
        private System.Windows.Forms.Button cmdUnmergeAll;
        /// <summary>
        /// Set by the first Activated event so the component list is built only once. Activated
        /// fires again every time the window regains focus.
        /// </summary>
        private bool m_Shown = false;

		public MainDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainDialog));
            this.cmdMerge = new System.Windows.Forms.Button();
            this.cmdToolbox = new System.Windows.Forms.Button();
            this.lblGreeting = new System.Windows.Forms.Label();
            this.lblComponents = new System.Windows.Forms.Label();
            this.panelComponentsOuter = new System.Windows.Forms.Panel();
            this.panelComponentsInner = new System.Windows.Forms.Panel();
            this.vsComponents = new System.Windows.Forms.VScrollBar();
            this.cmdUnmergeAll = new System.Windows.Forms.Button();
            this.panelComponentsOuter.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdMerge
            // 
            this.cmdMerge.Location = new System.Drawing.Point(16, 56);
            this.cmdMerge.Name = "cmdMerge";
            this.cmdMerge.Size = new System.Drawing.Size(160, 32);
            this.cmdMerge.TabIndex = 0;
            this.cmdMerge.Text = "Merge Help Into All IDEs";
            this.cmdMerge.Click += new System.EventHandler(this.cmdMerge_Click);
            // 
            // cmdToolbox
            // 
            this.cmdToolbox.Location = new System.Drawing.Point(184, 56);
            this.cmdToolbox.Name = "cmdToolbox";
            this.cmdToolbox.Size = new System.Drawing.Size(160, 32);
            this.cmdToolbox.TabIndex = 1;
            this.cmdToolbox.Text = "Add Toolbox Items";
            this.cmdToolbox.Click += new System.EventHandler(this.cmdToolbox_Click);
            // 
            // lblGreeting
            // 
            this.lblGreeting.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblGreeting.Location = new System.Drawing.Point(16, 16);
            this.lblGreeting.Name = "lblGreeting";
            this.lblGreeting.Size = new System.Drawing.Size(464, 32);
            this.lblGreeting.TabIndex = 2;
            this.lblGreeting.Text = "Welcome! This program can be used to configure PowerTCP, PowerWEB and PowerSNMP c" +
                "omponents for use inside the Visual Studio IDE";
            // 
            // lblComponents
            // 
            this.lblComponents.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblComponents.Location = new System.Drawing.Point(16, 136);
            this.lblComponents.Name = "lblComponents";
            this.lblComponents.Size = new System.Drawing.Size(464, 41);
            this.lblComponents.TabIndex = 4;
            this.lblComponents.Text = "The following components appear to be installed on this system. Click the \'Locate" +
                "\' link to open an explorer window in the location of the assembly. Click \'Version" +
                " History\' to direct a browser to a report containing the release history of the " +
                "component:";
            // 
            // panelComponentsOuter
            // 
            this.panelComponentsOuter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelComponentsOuter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelComponentsOuter.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                               this.panelComponentsInner,
                                                                                               this.vsComponents});
            this.panelComponentsOuter.Location = new System.Drawing.Point(8, 184);
            this.panelComponentsOuter.Name = "panelComponentsOuter";
            this.panelComponentsOuter.Size = new System.Drawing.Size(480, 288);
            this.panelComponentsOuter.TabIndex = 5;
            // 
            // panelComponentsInner
            // 
            this.panelComponentsInner.Location = new System.Drawing.Point(16, 16);
            this.panelComponentsInner.Name = "panelComponentsInner";
            this.panelComponentsInner.TabIndex = 1;
            // 
            // vsComponents
            // 
            this.vsComponents.Dock = System.Windows.Forms.DockStyle.Right;
            this.vsComponents.Location = new System.Drawing.Point(461, 0);
            this.vsComponents.Name = "vsComponents";
            this.vsComponents.Size = new System.Drawing.Size(17, 286);
            this.vsComponents.TabIndex = 0;
            this.vsComponents.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vsComponents_Scroll);
            // 
            // cmdUnmergeAll
            // 
            this.cmdUnmergeAll.Location = new System.Drawing.Point(16, 96);
            this.cmdUnmergeAll.Name = "cmdUnmergeAll";
            this.cmdUnmergeAll.Size = new System.Drawing.Size(160, 32);
            this.cmdUnmergeAll.TabIndex = 7;
            this.cmdUnmergeAll.Text = "Remove Help From All IDEs";
            this.cmdUnmergeAll.Click += new System.EventHandler(this.cmdUnmergeAll_Click);
            // 
            // MainDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(498, 480);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.cmdUnmergeAll,
                                                                          this.panelComponentsOuter,
                                                                          this.lblComponents,
                                                                          this.lblGreeting,
                                                                          this.cmdToolbox,
                                                                          this.cmdMerge});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainDialog";
            this.Text = "Briderix Component Configuration Utility";
            this.Load += new System.EventHandler(this.MainDialog_Load);
            this.Activated += new System.EventHandler(this.MainDialog_Activated);
            this.panelComponentsOuter.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Load runs before the window first appears and may end the application when nothing
			// is installed.
			Application.Run(new MainDialog());
		}

        private void MainDialog_Load(object sender, System.EventArgs e)
        {
            // Each property scans the registry here. They return empty arrays rather than null, so
            // reading Length cannot throw.
            if (PowerTcpPaths.Length + PowerWebPaths.Length + PowerSnmpPaths.Length == 0)
            {
                MessageBox.Show("No PowerTCP products were detected! This progam will now exit.");
                Application.Exit();
            }
        }

        private void MainDialog_Activated(object sender, System.EventArgs e)
        {
            if (m_Shown)
            {
                return;
            }

            m_Shown = true;

            AddComponentPanels();
        }

        /// <summary>
        /// Stacks rows into panelComponentsInner from y = 0 downward, using each new ProductPanel's
        /// Bottom as the top of the next one. It then sizes the inner panel to the total height and
        /// shows the scrollbar only if that height is larger than the outer panel.
        /// </summary>
        private void AddComponentPanels()
        {
            int top = 0;
            int left = 0;

            panelComponentsInner.Top = 0;
            panelComponentsInner.Left = 0;
            // With the designer sizes this is 480 - 17 = 463, so the rows stay clear of the
            // scrollbar docked on the right.
            panelComponentsInner.Width = panelComponentsOuter.Width - vsComponents.Width;
            // Hidden by default and shown again below only when the content is taller than the
            // viewport.
            vsComponents.Visible = false;

            ProductPanel pTitle = null;

            if (PowerTcpPaths.Length > 0)
            {
                // The overload that takes a caption string starts each group. A group with no
                // paths gets no caption.
                pTitle = new ProductPanel(panelComponentsInner,new Point(left,top),"PowerTCP");
                top = pTitle.Bottom;
                foreach (string path in PowerTcpPaths)
                {
                    ProductPanel p = new ProductPanel(panelComponentsInner, path,new Point(left,top));
                    top = p.Bottom;    
                }
                // Leaves a 15-pixel gap between groups.
                top += 15;
            }
          
            if (PowerWebPaths.Length > 0)
            {
                pTitle = new ProductPanel(panelComponentsInner,new Point(left,top),"PowerWEB");
                top = pTitle.Bottom;
                foreach (string path in PowerWebPaths)
                {
                    ProductPanel p = new ProductPanel(panelComponentsInner, path, new Point(left, top));
                    top = p.Bottom;    
                }
                top += 15;
            }

            if (PowerSnmpPaths.Length > 0)
            {
                pTitle = new ProductPanel(panelComponentsInner, new Point(left, top), "PowerSNMP");
                top = pTitle.Bottom;
                foreach (string path in PowerSnmpPaths)
                {
                    ProductPanel p = new ProductPanel(panelComponentsInner, path, new Point(left, top));
                    top = p.Bottom;
                    // In this group the 15-pixel gap comes after every entry instead of once after
                    // the group.
                    top += 15;
                }
            }

            // The running cursor already includes the trailing gaps, so it serves directly as the
            // height.
            panelComponentsInner.Height = top;

            if (panelComponentsInner.Height > panelComponentsOuter.Height)
            {
                vsComponents.Visible = true;
                vsComponents.Minimum = 0;
                // Maximum equals the overflow. For example, an inner height of 400 in the 288-high
                // outer panel gives 112.
                vsComponents.Maximum = panelComponentsInner.Height - panelComponentsOuter.Height;
            }
        }

        private void vsComponents_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // A scroll value of 50 moves the inner panel to Top = -50, showing rows that began 50
            // pixels below the top of the viewport. The outer panel clips everything else.
            panelComponentsInner.Top = -e.NewValue;
        }

        #region Properties
        /// <summary>
        /// Maps each found assembly to a help ini in the Help folder beside the assembly's parent
        /// folder; for X\Bin\a.dll it searches X\Help. A match counts only when exactly one file
        /// fits "*help*.ini". Assemblies sharing a folder each add the same ini, and a missing Help
        /// folder throws into the empty catch, so that assembly is skipped.
        /// </summary>
        private string[] MergePaths
        {
            get
            {
                ArrayList alist = new ArrayList();
                foreach (string path in PowerTcpPaths)
                {
                    alist.Add(path);
                }

                foreach (string path in PowerWebPaths)
                {
                    alist.Add(path);
                }

                foreach (string path in PowerSnmpPaths)
                {
                    alist.Add(path);
                }
               
                ArrayList hlist = new ArrayList();
                foreach(string sGenericPath in alist)
                {
                    try
                    {
                        FileInfo fileinfo = new FileInfo(sGenericPath);
                        string[] helpfiles = Directory.GetFiles(fileinfo.Directory.Parent.FullName + @"\Help", "*help*.ini");
                        // With zero or several matches the assembly gets no help file; the code
                        // never picks between candidates.
                        if (helpfiles.Length == 1)
                        {
                            hlist.Add(helpfiles[0]);
                        }
                    }
                    catch
                    {
                    }
                }

                // Copies to a typed array; when nothing matches, the array has length zero.
                string[] allpaths = new string[hlist.Count];
                for (int i = 0; i < hlist.Count; i++)
                {
                    allpaths[i] = (string)hlist[i];
                }

                return allpaths;
            }
        }
        #endregion

        /// <summary>
        /// Works in two passes: first the registration helper beside the executable runs once per
        /// help ini from MergePaths with -R, then a version-specific helputil executable runs once
        /// per entry in Ides. The button stays disabled until the end or a cancel. Because
        /// WaitForExit blocks the UI thread, the window does not repaint meanwhile.
        /// </summary>
        private void cmdMerge_Click(object sender, System.EventArgs e)
        {
            cmdMerge.Enabled = false;
   
			// Built from the program's own folder, so the helper must sit next to the executable.
			string h2regPath = Path.Combine(Application.StartupPath, "h2reg.exe");
            
            // checking devenv.exe being run ... apparently it cannot be run during help merge 

            DialogResult dr = DialogResult.Retry;
            // Check before MergePaths is read. Cancel re-enables the button and returns before
            // anything has run.
            while (dr == DialogResult.Retry)
            {
                dr = CheckDevEnv();
                if (dr == DialogResult.Cancel)
                {
                    cmdMerge.Enabled = true;
                    return;
                }
            }

			foreach (string sPath in MergePaths)
			{
                try
                {
                    // Checked again before each launch, because the IDE may have been started
                    // while the previous helper ran. Cancel here keeps the registrations already
                    // done.
                    dr = DialogResult.Retry;
                    while (dr == DialogResult.Retry)
                    {
                        dr = CheckDevEnv();
                        if (dr == DialogResult.Cancel)
                        {
                            cmdMerge.Enabled = true;
                            return;
                        }
                    }
                    
                    FileInfo fileinfo = new FileInfo(sPath);
                    
                    ProcessStartInfo psi = new ProcessStartInfo();
                    // With UseShellExecute false the file is started directly. A missing or
                    // failing executable raises an exception, which the empty catch drops, so the
                    // next ini is still processed.
                    psi.ErrorDialog = false;
                    psi.UseShellExecute = false;
                    psi.WorkingDirectory = fileinfo.DirectoryName;
                    psi.FileName = h2regPath;
                    // The helper runs in the ini's own folder. The ini path is passed quoted as
                    // cmdfile=..., so spaces in it survive.
                    psi.Arguments = "-R \"cmdfile=" + sPath + "\"";

                    Process myProcess = Process.Start(psi);

                    // Only one helper runs at a time; the next check and launch wait for this one
                    // to exit.
                    myProcess.WaitForExit();
                    myProcess.Dispose();
                }
                catch (Exception)
                {
                }
			}

			// Second pass: one helper per detected IDE version, started from the program folder
			// with no arguments.
			foreach (string sIde in Ides)
			{
				string helputilPath = Path.Combine(Application.StartupPath, "helputil");
				// The version string picks the suffix: "7.0" gives helputil10.exe, "7.1"
				// helputil11.exe, "8.0" helputil20.exe and "9.0" helputil35.exe.
				switch (sIde)
				{
					case ("7.0"):
						helputilPath += "10.exe";
						break;
					case ("7.1"):
						helputilPath += "11.exe";
						break;
					case ("8.0"):
						helputilPath += "20.exe";
						break;
					case ("9.0"):
						helputilPath += "35.exe";
						break;
				}

				try 
				{
					dr = DialogResult.Retry;
					while (dr == DialogResult.Retry)
					{
						dr = CheckDevEnv();
						if (dr == DialogResult.Cancel)
						{
							cmdMerge.Enabled = true;
							return;
						}
					}

					ProcessStartInfo psi = new ProcessStartInfo();
					psi.ErrorDialog = false;
					psi.UseShellExecute = false;
					psi.WorkingDirectory = Application.StartupPath;
					psi.FileName = helputilPath;
					
					Process myProcess = Process.Start(psi);
					
					myProcess.WaitForExit();
					myProcess.Dispose();
				}
				catch (Exception)
				{
				}
			}

            cmdMerge.Enabled = true;
        }

        /// <summary>
        /// Calls DevEnvRunning up to three times, sleeping 1 s and then 3 s between checks, so an
        /// IDE that is closing has about four seconds before the user is asked. Returns OK as soon
        /// as a check finds no process; otherwise it returns the user's Retry or Cancel, and
        /// callers loop while it is Retry. The sleeps block the UI thread.
        /// </summary>
        private DialogResult CheckDevEnv()
        {
            if (DevEnvRunning())
            {
                Thread.Sleep(1000);
                if (DevEnvRunning())
                {
                    Thread.Sleep(3000);
                    if (DevEnvRunning())
                    {
                        return MessageBox.Show("Visual Studio is running. Please stop all instances of devenv.exe", "DEVENV.EXE detected", MessageBoxButtons.RetryCancel);
                    }
                }
            }
            return DialogResult.OK;
        }

        /// <summary>
        /// Compares each process name, which carries no .exe extension, with "devenv" by exact,
        /// case-sensitive match. The first hit returns true.
        /// </summary>
        private bool DevEnvRunning()
        {
            foreach (Process proc in Process.GetProcesses())
            {
                // Under Mono the name of a process that ended during the scan can no longer be read.
                try
                {
                    if (proc.ProcessName == "devenv")
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            return false;
        }

        string[] Ides
        {
            get
            {
                ArrayList alist = new ArrayList();

                try
                {
                    foreach (string version in Registry.LocalMachine.OpenSubKey(VisualStudioKey).GetSubKeyNames())
                    {
                        try
                        {
                            if (Convert.ToDouble(version) >= 7.0)
                            {
                                // A missing InstallDir value is null and throws on ToString; the
                                // inner catch then skips that version as if the value were empty.
                                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(VisualStudioKey + @"\" + version))
                                    if (rk.GetValue("InstallDir").ToString() != "")
                                    {
                                        alist.Add(version);
                                    }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                string[] allIdes = new string[alist.Count];
                for (int i = 0; i < alist.Count; i++)
                {
                    allIdes[i] = (string)alist[i];
                }

                return allIdes;
            }
        }
        
        /// <summary>
        /// Starts one toolbox helper per known IDE version. It checks for a running IDE only once,
        /// before the loop, not before each launch.
        /// </summary>
        private void cmdToolbox_Click(object sender, System.EventArgs e)
        {
            cmdToolbox.Enabled = false;

			DialogResult dr = DialogResult.Retry;
            while (dr == DialogResult.Retry)
            {
                dr = CheckDevEnv();
                if (dr == DialogResult.Cancel)
                {
                    cmdToolbox.Enabled = true;
                    return;
                }
            }

            string toolboxPath = "";
			foreach (string sIde in Ides)
			{
                // Rebuilt for each version so the previous iteration's suffix or empty value does
                // not carry over.
                toolboxPath = Path.Combine(Application.StartupPath, "BridaTix");
				switch (sIde)
				{
					case ("7.0"):
						toolboxPath += "10.exe";
						break;
					case ("7.1"):
						toolboxPath += "11.exe";
						break;
					case ("8.0"):
						toolboxPath += "20.exe";
						break;
					case ("9.0"):
						toolboxPath += "35.exe";
						break;
                    // Versions other than the four known strings get an empty path and are skipped
                    // below, so nothing is launched for them.
                    default:
                        toolboxPath = "";
                        break;
				}

                if (toolboxPath != "")
                {
                    try
                    {
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.ErrorDialog = false;
                        psi.UseShellExecute = false;
                        psi.WorkingDirectory = Application.StartupPath;
                        psi.FileName = toolboxPath;

                        Process myProcess = Process.Start(psi);

                        myProcess.WaitForExit();
                        myProcess.Dispose();
                    }
                    catch
                    {
                    }
                }
			}

            cmdToolbox.Enabled = true;
		}

        /// <summary>
        /// Mirrors cmdMerge_Click with -U in place of -R: the same checks, the same help ini list
        /// and the same per-version helpers, run in the same order.
        /// </summary>
        private void cmdUnmergeAll_Click(object sender, System.EventArgs e)
        {
			DialogResult dr = DialogResult.Retry;
			while (dr == DialogResult.Retry)
			{
				dr = CheckDevEnv();
				if (dr == DialogResult.Cancel)
				{
					cmdMerge.Enabled = true;
					return;
				}
			}

			string h2regPath = Path.Combine(Application.StartupPath, "h2reg.exe");

			foreach (string sPath in MergePaths)
			{
				try 
				{
					dr = DialogResult.Retry;
					while (dr == DialogResult.Retry)
					{
						dr = CheckDevEnv();
						if (dr == DialogResult.Cancel)
						{
							cmdMerge.Enabled = true;
							return;
						}
					}

					FileInfo fileinfo = new FileInfo(sPath);
                    
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.ErrorDialog = false;
					psi.UseShellExecute = false;
					psi.WorkingDirectory = fileinfo.DirectoryName;
					psi.FileName = h2regPath;
					// -U is the only argument that differs from the merge pass.
					psi.Arguments = "-U \"cmdfile=" + sPath + "\"";

					Process myProcess = Process.Start(psi);
					
					myProcess.WaitForExit();
					myProcess.Dispose();
				}
				catch (Exception)
				{
				}
			}

			// After the inis are processed, the same per-version helpers as in the merge pass are
			// launched again.
			foreach (string sIde in Ides)
			{
				string helputilPath = Path.Combine(Application.StartupPath, "helputil");
				switch (sIde)
				{
					case ("7.0"):
						helputilPath += "10.exe";
						break;
					case ("7.1"):
						helputilPath += "11.exe";
						break;
					case ("8.0"):
						helputilPath += "20.exe";
						break;
					case ("9.0"):
						helputilPath += "35.exe";
						break;
				}

				try 
				{
					dr = DialogResult.Retry;
					while (dr == DialogResult.Retry)
					{
						dr = CheckDevEnv();
						if (dr == DialogResult.Cancel)
						{
							cmdMerge.Enabled = true;
							return;
						}
					}

					ProcessStartInfo psi = new ProcessStartInfo();
					psi.ErrorDialog = false;
					psi.UseShellExecute = false;
					psi.WorkingDirectory = Application.StartupPath;
					psi.FileName = helputilPath;
					
					Process myProcess = Process.Start(psi);
					
					myProcess.WaitForExit();
					myProcess.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}

        /// <summary>
        /// Scans the machine hive, then the user hive, for keys starting with either the dotted or
        /// the spaced prefix. It keeps each built path whose file exists, with HKLM results first.
        /// If the AssemblyFolders key is missing under HKLM, OpenSubKey returns null and the outer
        /// catch ends the scan before the user hive is read.
        /// </summary>
        private string[] PowerWebPaths
        {
            get
            {
                ArrayList alist = new ArrayList();

                try
                {
                    foreach (string regkeyName in Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames())
                    {
                        try
                        {
                            if (regkeyName.ToUpper().StartsWith("BRIDERIX.POWERWEB") || regkeyName.ToUpper().StartsWith("BRIDERIX POWERWEB"))
                            {
                                // In the machine hive the key name itself is the file name: folder
                                // + "\" + key + ".dll".
                                string path = Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\" + regkeyName + @".dll";
                                if (File.Exists(path))
                                {
                                    alist.Add(path);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    foreach (string regkeyName in Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames())
                    {
                        try
                        {
                            if (regkeyName.ToUpper().StartsWith("BRIDERIX.POWERWEB") || regkeyName.ToUpper().StartsWith("BRIDERIX POWERWEB"))
                            {
                                // The file name is cut from between the 14-character spaced prefix
                                // and " for". Example: a key of length 30 with " for" at index 18
                                // gives startindex 14 and stopindex 30 - 18 = 12, so Substring(14,
                                // 4); the file name is the fixed lowercase prefix plus those 4
                                // characters.
                                int startindex = "Briderix PowerWEB ".Length;
                                // Without " for", IndexOf returns -1, the substring length comes
                                // out negative, Substring throws and the inner catch skips that
                                // key.
                                int stopindex = regkeyName.Length - regkeyName.IndexOf(" for");
                                string filename = "briderix." + regkeyName.Substring(startindex, regkeyName.Length - startindex - stopindex);
                                // The derived name is appended directly to the folder value.
                                string path = Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + filename + @".dll";
                                if (File.Exists(path))
                                {
                                    alist.Add(path);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                // An empty scan returns a zero-length array, never null.
                string[] allpaths = new string[alist.Count];

                if (alist.Count > 0)
                {
                    for (int i = 0; i < alist.Count; i++)
                    {
                        allpaths[i] = (string)alist[i];
                    }
                    return allpaths;
                }
                else
                    return new string[0];
            }
        }

        /// <summary>
        /// Passes both hives to GetBriderixComponents, machine first, with one shared list. A missing
        /// HKLM key throws before the user hive is read.
        /// </summary>
        private string[] PowerTcpPaths
        {
            get
            {
                ArrayList alist = new ArrayList();

                try
                {
                    GetBriderixComponents(Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames(), ref alist, false);
                    GetBriderixComponents(Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames(), ref alist, true);
                }
                catch
                {
                }

                string[] allpaths = new string[alist.Count];
                if (alist.Count > 0)
                {
                    for (int i = 0; i < alist.Count; i++)
                    {
                        allpaths[i] = (string)alist[i];
                    }
                    return allpaths;
                }
                else
                    return new string[0];
            }
        }

        /// <summary>
        /// Adds to alist every existing file path built for keys that start with the dotted or
        /// spaced prefix. currentuser only chooses which hive is reopened to read each key's
        /// folder; the form of the name decides the shape of the path.
        /// </summary>
        private void GetBriderixComponents(string[] keyNames, ref ArrayList alist, bool currentuser)
        {
            bool spacedKey = false;
            try
            {
                foreach (string regkeyName in keyNames)
                {
                    // Set from the spaced prefix anywhere in the name. It chooses below between
                    // the derived file name and the key name.
                    spacedKey = regkeyName.ToUpper().Contains("BRIDERIX POWERTCP");

                    try
                    {
                        if (regkeyName.ToUpper().StartsWith("BRIDERIX.POWERTCP") || regkeyName.ToUpper().StartsWith("BRIDERIX POWERTCP"))
                        {
                            string filename = "";
                            if (regkeyName.ToUpper().Contains("BRIDERIX POWERTCP"))
                            {
                                // Same cut as in PowerWebPaths with a 14-character prefix: a key
                                // of length 30 with " for" at 18 gives Substring(14, 4). A name
                                // without " for" throws and the catch skips it.
                                int startindex = "Briderix PowerTCP ".Length;
                                int stopindex = regkeyName.Length - regkeyName.IndexOf(" for");
                                filename = "briderix." + regkeyName.Substring(startindex, regkeyName.Length - startindex - stopindex);
                            }

                            string path = "";

                            if (currentuser)
                            {
                                // Spaced names append the derived file name straight to the folder
                                // value; dotted names use folder + "\" + key + ".dll".
                                path = spacedKey ? Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + filename + @".dll" : Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\" + regkeyName + @".dll";
                            }
                            else
                            {
                                path = spacedKey ? Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + filename + @".dll" : Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\" + regkeyName + @".dll";
                            }

                            // Only files that exist are kept, so stale registry entries drop out
                            // here.
                            if (File.Exists(path))
                            {
                                alist.Add(path);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same two-hive scan as PowerWebPaths, but without name parsing. Dotted keys use the key
        /// name as the file name; spaced keys always point at one fixed assembly file name in the
        /// key's folder.
        /// </summary>
        private string[] PowerSnmpPaths
        {
            get
            {
                ArrayList alist = new ArrayList();

                try
                {
                    foreach (string regkeyName in Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames())
                    {
                        try
                        {
                            if (regkeyName.ToUpper().StartsWith("BRIDERIX.POWERSNMP"))
                            {
                                string path = Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\" + regkeyName + @".dll";
                                if (File.Exists(path))
                                {
                                    alist.Add(path);
                                }
                            }
                            else if (regkeyName.ToUpper().StartsWith("BRIDERIX POWERSNMP"))
                            {
                                // Every spaced key maps to the same fixed file name, so two such
                                // keys pointing at one folder add that path twice.
                                string path = Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\Briderix.Snmp.dll";
                                if (File.Exists(path))
                                {
                                    alist.Add(path);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    foreach (string regkeyName in Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames())
                    {
                        try
                        {
                            if (regkeyName.ToUpper().StartsWith("BRIDERIX.POWERSNMP"))
                            {
                                string path = Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\" + regkeyName + @".dll";
                                if (File.Exists(path))
                                {
                                    alist.Add(path);
                                }
                            }
                            else if (regkeyName.ToUpper().StartsWith("BRIDERIX POWERSNMP"))
                            {
                                string path = Registry.CurrentUser.OpenSubKey(AssemblyFoldersKey + @"\" + regkeyName).GetValue("").ToString() + @"\Briderix.Snmp.dll";
                                if (File.Exists(path))
                                {
                                    alist.Add(path);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                // Returns a zero-length array when nothing is found, which the Load check relies
                // on.
                string[] allpaths = new string[alist.Count];
                if (alist.Count > 0)
                {
                    for (int i = 0; i < alist.Count; i++)
                    {
                        allpaths[i] = (string)alist[i];
                    }
                    return allpaths;
                }
                else
                    return new string[0];
            }
        }
	}
}
