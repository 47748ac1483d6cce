/*
 * Installs component assemblies into the development environment's toolbox through EnvDTE
 * automation. Main keeps the command-line arguments in a static field and runs TbxForm. Its Load
 * handler starts a timer whose first tick runs DoControls on the UI thread. DoControls waits until
 * no devenv process is left, gets assembly files from the registry's AssemblyFolders key through
 * Shared.GetAssemblyPaths, and removes matching tabs with Shared.DeleteBriderixTabs. It then calls
 * AddToolBoxItems once per path while advancing the progress bar.
 */
#nullable enable
namespace BridaTix
{
	using System;
	using System.Drawing;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Resources;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	using Microsoft.Win32;

	using EnvDTE;

		/// <summary>
		/// Progress window that also drives the whole install; all work runs on its UI thread, so
		/// the window only repaints where DoEvents is called.
		/// </summary>
		public class TbxForm : Form
		{
			#region Controls

			private Label lblStatus;
			private Label lblInfo;
			/// <summary>
			/// Set by Main before the form is built and read with args!, so Main must run first; an
			/// empty array selects the all-products path.
			/// </summary>
			private static String[]? args;
			/// <summary>
			/// Raised by the Load handler; the timer tick starts the work only once this is true.
			/// </summary>
			private static Boolean formLoaded;
			private System.Windows.Forms.Timer? timer1;
			private ProgressBar? pbToolBoxInstall;
			private IContainer? components;

			#endregion

			#region Constructor and Destructor

			public TbxForm()
			{
				InitializeComponent();
			}

			/// <summary>
			/// components owns timer1, so disposing it also stops and frees the timer.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing && (components != null)) {
					components.Dispose();
				}
				base.Dispose(disposing);
			}

			#endregion

			#region Designer code

			/// <summary>
			/// Required method for Designer support - do not modify
			/// the contents of this method with the code editor.
			/// </summary>
			private void InitializeComponent()
			{
				this.components = new Container();
				ResourceManager resources = new ResourceManager(typeof(TbxForm));
				this.pbToolBoxInstall = new ProgressBar();
				this.lblStatus = new Label();
				this.lblInfo = new Label();
				this.timer1 = new System.Windows.Forms.Timer(this.components);
				this.SuspendLayout();
				//
				// pbToolBoxInstall
				//
				this.pbToolBoxInstall.Location = new Point(8, 24);
				this.pbToolBoxInstall.Name = "pbToolBoxInstall";
				this.pbToolBoxInstall.Size = new System.Drawing.Size(352, 23);
				this.pbToolBoxInstall.TabIndex = 0;
				//
				// lblStatus
				//
				this.lblStatus.Location = new Point(8, 8);
				this.lblStatus.Name = "lblStatus";
				this.lblStatus.Size = new System.Drawing.Size(352, 16);
				this.lblStatus.TabIndex = 1;
				this.lblStatus.Text = "StatusText";
				//
				// lblInfo
				//
				this.lblInfo.Location = new Point(8, 48);
				this.lblInfo.Name = "lblInfo";
				this.lblInfo.Size = new System.Drawing.Size(352, 32);
				this.lblInfo.TabIndex = 2;
				//
				// timer1
				//
				this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
				//
				// TbxForm
				//
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.ClientSize = new System.Drawing.Size(368, 78);
				this.Controls.Add(this.lblInfo);
				this.Controls.Add(this.lblStatus);
				this.Controls.Add(this.pbToolBoxInstall);
				this.FormBorderStyle = FormBorderStyle.FixedSingle;
				this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "TbxForm";
				this.ShowInTaskbar = false;
				this.StartPosition = FormStartPosition.CenterScreen;
				this.Text = "Visual Studio 2003 Toolbox Installation";
				this.Load += new System.EventHandler(this.TbxForm_Load);
				this.ResumeLayout(false);
			}
			#endregion

			#region Main, supporting routines

			/// <summary>
			/// Windows Forms and the COM automation calls need a single-threaded apartment.
			/// </summary>
			[STAThread()]
			private static void Main(String[]? Args)
			{
				formLoaded = false;
				args = Args;
				
				Application.Run(new TbxForm());
			}

			/// <summary>
			/// Steps run in a fixed order: wait for devenv to exit, collect paths, delete old tabs,
			/// add new tabs, release the automation object. Any exception shows a message box and
			/// closes the form.
			/// </summary>
			private void DoControls()
			{
				try {
					DialogResult answer = DialogResult.Retry;
					try {
						while (answer == DialogResult.Retry) {
							// CheckProcess returns OK when devenv isn't running, otherwise the
							// user's Retry or Cancel choice; Retry loops and checks again.
							answer = Shared.CheckProcess();
							if (answer == DialogResult.Cancel) {
								Close();
								return;
							}
						}
					}
					catch (Exception ex) {
						// Only this exact message is handled here, by a box and then exit code 0;
						// any other exception is rethrown to the outer handler.
						if (ex.Message == "Couldn't get process information from remote machine.") {
							MessageBox.Show("This processed has failed due to UAC being enabled", "Toolbox Installation has failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
							Environment.Exit(0);
						} else {
							throw ex;
						}
					}

					//The asmPaths string will contain the paths to the controls assemblies
					//that we have chosen to install. This may be assemblies from one product line
					//for one framework or many product lines for different frameworks.
					StringCollection asmPaths = new StringCollection();
					
					//Determine if we got a good command-line to allow full customization.
					//Default is to install all product lines and all trial installations.
					//"/uninstall" is implicit on an installation
					if (args!.Length > 0) {
						// One argument names an assembly with install off, so that assembly's own
						// subkey is left out. A second argument of "/install" (any case) turns
						// install on. With no arguments every product is listed with install on.
						if (args.Length > 1) {
							if (args![1].ToLower() == "/install") {
								asmPaths = Shared.GetAssemblyPaths(args[0], true);
							} else {
								asmPaths = Shared.GetAssemblyPaths(args[0], false);
							}
						} else {
							asmPaths = Shared.GetAssemblyPaths(args[0], false);
						}
					} else {
						asmPaths = Shared.GetAssemblyPaths("All", true);
					}
					
					//Get the DTE object for the VS7.1 IDE
					Type? dteType = Type.GetTypeFromProgID("VisualStudio.DTE.7.1");
					if (dteType != null) {
						// If the ProgID isn't registered, dteType is null and the toolbox is left
						// alone, but the form still pauses and closes below.
						DTE? dte = (DTE?)Activator.CreateInstance(dteType, true);
						if (dte != null) {
							//For now we will always remove our controls from the Toolbox.
							//If there is a toolbox control that is installed but is later removed
							//this will correctly readd all the controls from the installed products
							if (args!.Length > 0) {
								Shared.DeleteBriderixTabs(dte, args[0]);
							} else {
								Shared.DeleteBriderixTabs(dte);
							}

							// One progress step per path, so Maximum equals the number of
							// assemblies.
							pbToolBoxInstall!.Maximum = asmPaths.Count;
							pbToolBoxInstall.Value = 0;
														
							foreach (String path in asmPaths) {
								AddToolBoxItems(path, dte);
								pbToolBoxInstall.Value = pbToolBoxInstall.Value + 1;
								// Lets the form repaint the bar and label between assemblies,
								// since this loop blocks the UI thread.
								Application.DoEvents();
							}

							lblStatus.Text = "Finalizing...";

							// Drops this process's COM reference to the automation object before
							// closing.
							Marshal.ReleaseComObject(dte);
						}
					}
				}
				catch (Exception ex) {
					MessageBox.Show("ERROR IN MAIN: " + ex.Message, "Fatal Error");
					Close();
				}
				// Forcing collection and finalizers after the release, then a five second pause,
				// runs on every path that reaches here, including after the catch above.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				System.Threading.Thread.Sleep(5000);
				Close();
			}

			/// <summary>
			/// Puts one assembly's components on the tab named by GetTabName, reusing that tab if
			/// it already exists.
			/// </summary>
			private void AddToolBoxItems(String assemblyPath, DTE dte)
			{
				String? tabName = Shared.GetTabName(assemblyPath);
				// For "C:\Lib\A.B.dll" this gives "A.B.dll", used only in the status text.
				String justAssemblyName = assemblyPath.Substring(assemblyPath.LastIndexOf('\\') + 1);

				lblStatus.Text = "Adding components from " + justAssemblyName + " ...";

				Windows? dteWindows;

				//WHY is dte.Windows returning object AND dteClass.Windows returning Windows??
				//The *easiest* way to get around this is to have this code contained in its own assembly
				//That way the method that is called is just the method that's returned by 
				//Type.GetTypeFromPropID like we are doing here.
				try {
					// If reading Windows throws, the DTEClass cast is tried; an object that is no
					// DTEClass reports the first error, and the caller moves on to the next path.
					dteWindows = dte.Windows;
				}
				catch (Exception ex) {
					if (!(dte is DTEClass dteClass)) {
						MessageBox.Show("Error adding Toolbox item: " + ex.Message + "\r\ntabName: " + tabName + "\r\nassemblyPath: " + assemblyPath,
							"An error occured while modifying the toolbox");
						return;
					}
					dteWindows = ((DTE)dteClass).Windows;
				}

				// add our components to the toolbox
				try {
					// The window with this id is used as the toolbox, since its Object is cast to
					// ToolBox. Any exception from here on jumps to the message box, so later steps
					// are skipped.
					EnvDTE.Window? w = dteWindows!.Item("{B1E99781-AB81-11D0-B683-00AA00A3EE26}");
					EnvDTE.ToolBox tlb = (EnvDTE.ToolBox)w.Object;
					EnvDTE.ToolBoxTabs tabs = tlb.ToolBoxTabs;
					
					// add a new tab, this will throw if the tab already exists
					ToolBoxTab? tab = null;
					try {
						// Item throws when no tab has this name, which is the cue to create it.
						tab = tabs.Item(tabName);
					}
					catch {
						tab = tabs.Add(tabName);
					}
					// show the toolbox since the add method steals focus
					w.Visible = true;
					// this call puts the focus back to the property grid
					w.DTE.ExecuteCommand("View.PropertiesWindow", "");

					// select the tab we just added
					tab!.Activate();
					// select the first item in that tab (this can error if the tab is empty)
					tab!.ToolBoxItems.Item(1).Select();
					
					// add our controls to the tab
					tab.ToolBoxItems.Add(tabName, assemblyPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
				}
					// any errors while adding, just show a message box for now
				catch (Exception ex) {
					// Errors are reported per assembly, and the caller moves on to the next path.
					MessageBox.Show("Error adding Toolbox item: " + ex.Message + "\r\ntabName: " + tabName + "\r\nassemblyPath: " + assemblyPath,
						"An error occured while modifying the toolbox");
				}
			}
			#endregion

			#region Events
			/// <summary>
			/// Work is deferred to the timer so the form is on screen before the long steps block
			/// it.
			/// </summary>
			private void TbxForm_Load(object? sender, EventArgs e)
			{
				lblStatus.Text = "Loading DTE...";
				lblInfo.Text = "This process may trigger a Help System Update. If so, it may take a minute or so. Please allow this process to complete.";
                formLoaded = true;
				timer1!.Enabled = true;
			}


			private void timer1_Tick(object? sender, EventArgs e)
			{
				if (formLoaded) {
					// Disabled first, because DoEvents inside DoControls could otherwise let
					// another tick start DoControls again.
					timer1!.Enabled = false;
					DoControls();
				}
			}
			#endregion
	}

	/// <summary>
	/// Static helpers for process checks, name parsing, registry lookup and tab removal.
	/// </summary>
	public class Shared
	{
		/// <summary>
		/// Each subkey under this key names an assembly, and its default value holds the folder
		/// that contains it.
		/// </summary>
		private const String AssemblyFoldersKey = @"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders";

		/// <summary>
		/// Checks up to three times over about four seconds, so a devenv process that is still
		/// exiting gets time to end before the user is asked.
		/// </summary>
		internal static DialogResult CheckProcess()
		{
			if (DevEnvRunning()) {
				System.Threading.Thread.Sleep(1000);
				if (DevEnvRunning()) {
					System.Threading.Thread.Sleep(3000);
					if (DevEnvRunning()) {
						String msg = "Visual Studio is running. Please stop all instances of devenv.exe";
						String caption = "DEVENV.EXE detected";
						return MessageBox.Show(msg, caption, MessageBoxButtons.RetryCancel);
					}
				}
			}
			return DialogResult.OK;
		}

		/// <summary>
		/// The console programs' opening text: what TbxForm shows in its caption and labels.
		/// </summary>
		internal static void ShowInfo(String ide)
		{
			Console.WriteLine(ide + " Toolbox Installation");
			Console.WriteLine("This process may trigger a Help System Update. If so, it may take a minute or so. Please allow this process to complete.");
			Console.WriteLine("Loading DTE...");
		}

		private static Boolean DevEnvRunning()
		{
			// Matches the exact, case-sensitive process name with no extension.
			foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
			{
				// Under Mono the name of a process that ended during the scan can no longer be read.
				try
				{
					if (p.ProcessName == "devenv")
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

		internal static String? GetTabName(String assemblyPath)
		{
			try
			{
				String prodLine = "BRIDERIX.";
				// start lands on the dot after the prefix searched for. For a path ending
				// "\P.Abc.Xyz.Trial.dll", where P is that prefix, the segment is "Abc" and the
				// result is "Abc (Trial)".
				int start = assemblyPath.ToUpper().IndexOf(prodLine) + prodLine.Length - 1;
				int end = assemblyPath.IndexOf('.', start+1);
				// With no dot after the segment, it runs to the end of the path.
				if(end < start) end = assemblyPath.Length;
				
				String tabName = assemblyPath.Substring(start+1, end - start - 1);
				if(assemblyPath.ToUpper().EndsWith(".TRIAL.DLL"))
				{
					tabName += " (Trial)";
				}
                else if(assemblyPath.ToUpper().EndsWith(".FREE.DLL"))
				{
					tabName += " (Free)";
				}
				return tabName;
			}
			catch (Exception)
			{
				// A Substring range error, for example, gives null instead of a name.
				return null;
			}
		}

		internal static String GetProductLine(String assembly)
		{
			// Takes the segment between the first and second dot, lower-cased: "X.Abc.Def" gives
			// "abc".
			int start = assembly.IndexOf(".") + 1;
			int end = assembly.IndexOf(".", start);
			if(end < start) 
				end = assembly.Length;

			return assembly.Substring(start, end - start).ToLower();
		}

		internal static String GetStatusModifier(String assembly)
		{
			// The segment after the last dot, lower-cased: "X.Abc.Trial" gives "trial", and
			// anything other than "trial" or "free" gives "".
			int start = assembly.LastIndexOf(".") + 1;
			String modifier = assembly.Substring(start, assembly.Length - start).ToLower();

			if (modifier == "trial" || modifier == "free")
				return modifier;
			else
				return "";
		}

		/// <summary>
		/// The console programs' form of TbxForm's choice: no assembly installs all products, one
		/// assembly is taken with install off.
		/// </summary>
		internal static StringCollection GetAssemblyPaths(String assembly)
		{
			return assembly == String.Empty ? GetAssemblyPaths("All", true) : GetAssemblyPaths(assembly, false);
		}

		/// <summary>
		/// For "All", productLine stays "", so every subkey with the prefix is taken. Otherwise
		/// subkeys of the same product line are filtered by status. Registry errors show a box and
		/// return whatever was collected so far.
		/// </summary>
		internal static StringCollection GetAssemblyPaths(String assembly, Boolean install)
		{
			StringCollection paths = new StringCollection();
			String productLine = "";
			String statusModifier = "";
			
			if (assembly != "All")
			{
				productLine = GetProductLine(assembly);
				statusModifier = GetStatusModifier(assembly);
			}
			
			try
			{
				// If the key is missing, OpenSubKey returns null and the call throws into the
				// catch below.
				String[] subKeyNames = Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey).GetSubKeyNames();
				foreach (String subKeyName in subKeyNames)
				{
					if (subKeyName.ToLower().StartsWith("briderix." + productLine) 
						|| (assembly == "All" && subKeyName.ToLower().StartsWith("briderix.")))
					{
						// With install off, the subkey equal to the given assembly name is
						// skipped.
						if(subKeyName.ToUpper() != assembly.ToUpper() || install)
						{
							RegistryKey subKey = Registry.LocalMachine.OpenSubKey(AssemblyFoldersKey + @"\" + subKeyName);
							
							//This is one of those nifty PowerTCP exceptions.  The EMULATION.VT product has two
							//assemblies inside the registered folder.  Everything else has just one.
							if(subKeyName.ToUpper() == "BRIDERIX.POWERTCP.EMULATION.VT")
							{
								// This subkey and the one below add two assemblies each and skip
								// the generic checks through continue.
								if(statusModifier != "trial" || assembly == "All")
								{
									paths.Add(subKey.GetValue("") + @"\Briderix.PowerTCP.Emulation.Vt.dll");
									paths.Add(subKey.GetValue("") + @"\Briderix.PowerTCP.Telnet.dll");
									continue;
								}
							}

							if(subKeyName.ToUpper() == "BRIDERIX.POWERTCP.EMULATION.VT.TRIAL")
							{
								if(statusModifier == "trial" || assembly == "All")
								{
									paths.Add(subKey.GetValue("") + @"\Briderix.PowerTCP.Emulation.Vt.Trial.dll");
									paths.Add(subKey.GetValue("") + @"\Briderix.PowerTCP.Telnet.Trial.dll");
									continue;
								}
							}

							// The && binds before ||, so "All" takes every subkey. Otherwise a
							// status modifier keeps subkeys that end with it, and no modifier
							// keeps only those ending in neither "trial" nor "free".
							if (statusModifier != "" && subKeyName.ToLower().EndsWith(statusModifier) || assembly == "All")
							{
								paths.Add(subKey.GetValue("") + @"\" + subKeyName + ".dll");
							}
							else if (statusModifier == "" && 
                                !subKeyName.ToLower().EndsWith("trial") && !subKeyName.ToLower().EndsWith("free") || assembly == "All")
							{
								paths.Add(subKey.GetValue("") + @"\" + subKeyName + ".dll");
							}
							
						} //if(subKeyName.ToUpper() != assembly.ToUpper() || install)
					} // if(subKeyName.ToLower().StartsWith("briderix." + productLine)                     
				} // foreach (String subKeyName in subKeyNames)
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error getting assembly paths: " + ex.Message, "An error occured!");
			}
			return paths;
		}

		internal static void DeleteBriderixTabs(DTE dte)
		{
			// "All" removes every tab under the three name prefixes checked below.
			DeleteBriderixTabs(dte, "All");
		}

		internal static void DeleteBriderixTabs(DTE dte, String dll)
		{
			EnvDTE.Window w = dte.Windows.Item("{B1E99781-AB81-11D0-B683-00AA00A3EE26}");
			ToolBoxTabs tabs = ((ToolBox)w.Object).ToolBoxTabs;

			//This is a total hack, but I don't see an easy way to separate toolbox tabs
			//from the PowerTCP, PowerWEB and PowerSNMP products.  So, I simply remove
			//all toolbox tabs that start with those prefixes when we add new tabs
			//during the installation process

			if (dll == "All")
			{
				// Matching is by tab-name prefix only, using the names GetTabName produces.
				foreach (ToolBoxTab tab in tabs)
				{
					if (tab.Name.StartsWith("PowerTCP") || tab.Name.StartsWith("PowerWEB") 
                        || tab.Name.StartsWith("PowerSNMP"))
					{
						tab.Delete();
					}
				}
			}
			else
			{
				String product = "";
				Boolean trial = false;
				Boolean free = false;

				// The status suffix of the name picks which tabs go: only "(Trial)" tabs, only
				// "(Free)" tabs, or only tabs with neither suffix.
				if (dll.ToLower().EndsWith("trial"))
					trial = true;
				if (dll.ToLower().EndsWith("free"))
					free = true;
				
				if (dll.ToLower().StartsWith("briderix.powertcp"))
					product = "PowerTCP";
				if (dll.ToLower().StartsWith("briderix.powerweb"))
					product = "PowerWEB";
				if (dll.ToLower().StartsWith("briderix.powersnmp"))
					product = "PowerSNMP";

				foreach (ToolBoxTab tab in tabs)
				{
					if (trial)
					{
						if (tab.Name.StartsWith(product) && tab.Name.EndsWith("(Trial)"))
							tab.Delete();
					}
                    else if (free)
					{
						if (tab.Name.StartsWith(product) && tab.Name.EndsWith("(Free)"))
							tab.Delete();
					}
					else
					{
						if (tab.Name.StartsWith(product) && !tab.Name.EndsWith("(Trial)") && !tab.Name.EndsWith("(Free)"))
							tab.Delete();
					}
				}
			}
		}

		/// <summary>
		/// The walk starts at the base type, so the type's own name is never checked; it ends after
		/// Object, whose BaseType is null.
		/// </summary>
		private Boolean IsComponentOrWebControl(Type type)
		{
			//do a walk up the type heirarchy to see if any of the base types is a WebControl
			Type? baseType = type.BaseType;
			while (baseType != null)
			{
				if (baseType.Name.IndexOf("WebControl") != -1 || 
					baseType.Name.IndexOf("Component") != -1)
				{
					return true;
				}
				baseType = baseType.BaseType;
			}
			return false; 
		}
	}

}
