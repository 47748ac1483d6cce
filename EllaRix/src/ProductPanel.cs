/*
 * Builds one row of a product listing inside a caller's panel. The first constructor makes a
 * header row with column titles. The second makes a row for one library file: its name, its
 * version, a link to its folder and, when a page can be found, a link to its release history. Each
 * instance owns a child Panel that it adds to the given panel, and the position properties read
 * through to that child so rows can be placed relative to each other. Version and history data
 * come from loading the assembly at the stored path, and load failures fall back to defaults
 * instead of throwing.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace EllaRix 
{
	/// <summary>
	/// Represents the controls that are located within a panel in the
	/// configuration application.
	/// </summary>
	public class ProductPanel
	{
		/// <summary>
		/// This is the row's own container, and every label is placed in it with coordinates
		/// relative to its top-left corner.
		/// </summary>
		private Panel m_Panel = new Panel();
		private string m_DLLPath = "";
		private Font m_HeaderFont = new Font("Verdana", 10, FontStyle.Underline);
		private Font m_NormalFont = new Font("Verdana", 10);
	

		/// <summary>
		/// Use this in the main for loop to build the list of assemblies that are known to the application
		/// </summary>
		/// <param name="panel"></param> the display panel that receives this panel
		/// <param name="location"></param> the panel location in the display panel
		/// <param name="productGroup"></param> simple label to describe the category for this portion of the display
		public ProductPanel(Panel panel, Point location, string productGroup) 
		{
			this.Location = location;

			//Create a label to describe the product group column
			Label lbl = new Label();
			lbl.Font = m_HeaderFont;
			// For example, a productGroup of "Network" gives the column title "Network Assembly".
			lbl.Text = productGroup + " Assembly";
			lbl.AutoSize = true;
			lbl.Location = new Point(0, 0);
			// The header row is made one pixel taller than its label.
			m_Panel.Height = lbl.Height + 1;
			// The panel does not size itself to its labels, so this fixed wide width keeps every
			// column inside the row's bounds.
			m_Panel.Width = 3000;
			m_Panel.Controls.Add(lbl);

			//Create a label to describe member columns
			Label lblVersion = new Label();
			lblVersion.Font = m_HeaderFont;
			lblVersion.Text = "Version";
			lblVersion.AutoSize = true;
			// Both constructors use the column offsets 0, 160, 250 and 310, so a change here needs
			// the same change in the other constructor.
			lblVersion.Location = new Point(160, 0);
			m_Panel.Controls.Add(lblVersion);

			panel.Controls.Add(m_Panel);
		}


		/// <summary>
		/// Use this in the main for loop to load the member components.
		/// </summary>
		/// <param name="panel"></param> the display panel that receives this panel
		/// <param name="dllPath"></param> get the DLL path
		/// <param name="location"></param> location of panel within the display
		public ProductPanel(Panel panel, string dllPath, Point location) 
		{
			// This must be stored before DLLVersion and HistoryUrl are read below, because both
			// load the assembly from this path.
			m_DLLPath = dllPath;
			this.Location = location;
			FileInfo fi = new FileInfo(m_DLLPath);
           
			//Create the product name label
			Label lblProdName = new Label();
			// The display name comes from the file name's dot-separated parts. "Lib.Ftp.Trial.dll"
			// splits into Lib, Ftp, Trial and dll, so the name shown is "Ftp.Trial", while
			// "Lib.Zip.dll" shows "Zip".
			string[] prodParts = fi.Name.Split(".".ToCharArray());
			string prodName = "";
			// The file name needs at least two parts, or three when the second-to-last is Trial or
			// Free. With fewer, the index goes negative and an IndexOutOfRangeException leaves the
			// constructor.
			if (prodParts[prodParts.Length-2].ToUpper() == "TRIAL")
			{
				prodName = prodParts[prodParts.Length-3] + ".Trial";
			}
			else if (prodParts[prodParts.Length-2].ToUpper() == "FREE")
			{
				prodName = prodParts[prodParts.Length-3] + ".Free";
			} else {
				prodName = prodParts[prodParts.Length-2];
			}
			lblProdName.Text = prodName;
			lblProdName.Font = m_NormalFont; 
			lblProdName.AutoSize = true; 
			lblProdName.Location = new Point(0, 0);
			m_Panel.Height = lblProdName.Height;
			m_Panel.Width = 3000;
			m_Panel.Controls.Add(lblProdName);

			//Version label
			Label lblVersion = new Label();
			lblVersion.Font = m_NormalFont; 
			lblVersion.Text = this.DLLVersion;
			lblVersion.AutoSize = true; 
			lblVersion.Location = new Point(160, 0);
			m_Panel.Controls.Add(lblVersion);

			//Locate label
			LinkLabel lblLocate = new LinkLabel();
			lblLocate.Font = m_NormalFont; 
			lblLocate.Height = lblProdName.Height;
			lblLocate.AutoSize = true; 
			lblLocate.Text = "Locate";
			// The folder path is kept in Tag so the click handler can read it back from the
			// sender.
			lblLocate.Tag = fi.DirectoryName;
			lblLocate.LinkClicked += new LinkLabelLinkClickedEventHandler(Locate_LinkClicked);
			lblLocate.Location = new Point(250, 0);
			m_Panel.Controls.Add(lblLocate);

			//History label
			if (this.HistoryUrl != "")
			{
				LinkLabel lblHistory = new LinkLabel();
				lblHistory.Font = m_NormalFont; 
				lblHistory.Height = lblProdName.Height;
				lblHistory.AutoSize = true; 
				lblHistory.Text = "Version History";
				lblHistory.Tag = this.HistoryUrl;
				lblHistory.LinkClicked += new LinkLabelLinkClickedEventHandler(History_LinkClicked);
				lblHistory.Location = new Point(310, 0);
				m_Panel.Controls.Add(lblHistory);
			}
			panel.Controls.Add(m_Panel);
		}

		// Property Version
		private string DLLVersion 
		{
			get
			{
				try
				{
					// Read without loading the library, so the file stays free.
					return AssemblyName.GetAssemblyName(m_DLLPath).Version.ToString();
				}
				catch (Exception)
				{
				}
				return "0.0.0.0";
			}
		}

		private string HistoryUrl 
		{
			get
			{
				// Every non-empty result starts with this base, and a page name is appended to it.
				string url = "http://www.vendor.example/";
				try
				{
					Assembly asm = Assembly.LoadFrom(m_DLLPath);
					foreach(Attribute attr in asm.GetCustomAttributes(false))
					{
						// The first attribute whose TypeId text equals this string supplies the
						// page, and its ToString text is appended to the base.
						if (attr.TypeId.ToString() == "AssemblyHistoryUrl")
						{

							return url + attr.ToString();
						}
					}
				}
				catch
				{}

				//Determine the history URL from the file name
				FileInfo fi = new FileInfo(m_DLLPath);
				// This repeats the constructor's name parsing: a Trial or Free part is skipped, so
				// for "Lib.Ftp.Free.dll" the lookup key is "FTP".
				string[] prodParts = fi.Name.Split(".".ToCharArray());
				string prodName = "";
				if (prodParts[prodParts.Length-2].ToUpper() == "TRIAL" || prodParts[prodParts.Length-2].ToUpper() == "FREE")
				{
					prodName = prodParts[prodParts.Length-3];
				}
				else
				{
					prodName = prodParts[prodParts.Length-2];
				}
				// Matching ignores case because the key is upper-cased, so "Lib.ftp.dll" still
				// selects the FTP page. Some names share a page, such as VT and EMULATION.
				switch(prodName.ToUpper())
				{
					case "FTP":
						return url + "ptftpnet_relhist.aspx";
					case "MAIL": 
						return url + "ptmlnet_relhist.aspx";
					case "EMAILVALIDATION": 
						return url + "ptmlvnet_relhist.aspx";
					case "VT":
					case "EMULATION":
						return url + "ptemnet_relhist.aspx";
					case "SOCKETS": 
						return url + "ptsknet_relhist.aspx";
					case "SSLSOCKETS": 
						return url + "ptsslnet_relhist.aspx";
					case "TELNET": 
						return url + "pttelnet_relhist.aspx";
					case "ZIP": 
						return url + "ptzpnet_relhist.aspx";
					case "SNMP": 
					case "POWERSNMP": 
						return url + "psnet_relhist.aspx";
					case "ZOOM": 
						return url + "pwzm_relhist.aspx";
					case "TEXTBOX": 
						return url + "pwtb_relhist.aspx";
					case "LIVECONTROLS": 
						return url + "pwlc_relhist.aspx";
					case "FILEUPLOAD": 
						return url + "pwfileup_relhist.aspx";
					case "SSH": 
						return url + "ptsshnet_relhist.aspx";
					// An unknown name returns an empty string, which the constructor treats as
					// having no history link.
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// Launch windows explorer to the selected directory 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Locate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LinkLabel lbl = (LinkLabel)sender;
			Explore((string)lbl.Tag);	
		}

		/// <summary>
		/// Open the version history page in the browser
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void History_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LinkLabel lbl = (LinkLabel)sender;
			Browse((string)lbl.Tag);
		}

		/// <summary>
		/// Launches Windows Explorer and displays specified folder/path
		/// </summary>
		/// <param name="path"></param>
		private void Explore(string path)
		{
			try
			{
				// Any failure to start the process is swallowed, so the click then has no visible
				// effect.
				System.Diagnostics.Process.Start("explorer.exe", path);
			} catch {}
		}


		/// <summary>
		/// Starts IE and navigates to the specified URL.
		/// </summary>
		/// <param name="url"></param>
		private void Browse(string url)
		{
			try
			{
				System.Diagnostics.Process.Start("iexplore.exe", url);
			} catch {}
		}

		/// <summary>
		/// Gets the bottom
		/// </summary>
		public int Bottom
		{
			get
			{
				// The edge properties read the child panel, so they give the row's position within
				// the caller's panel.
				return m_Panel.Bottom;
			}
		}


		/// <summary>
		/// Gets the top
		/// </summary>
		public int Top
		{
			get
			{
				return m_Panel.Top;
			}
		}


		/// <summary>
		/// Gets the left position
		/// </summary>
		public int Left
		{
			get
			{
				return m_Panel.Left;
			}
		}


		/// <summary>
		/// Gets the right position
		/// </summary>
		public int Right
		{
			get
			{
				return m_Panel.Right;
			}
		}
	

		/// <summary>
		/// Gets / sets the location of this control
		/// </summary>
		public Point Location
		{
			get
			{
				return m_Panel.Location;
			}
			set
			{
				// Moving the child panel moves the whole row, because all of its labels are
				// children of it.
				m_Panel.Location = value;
			}
		}
	}
}
