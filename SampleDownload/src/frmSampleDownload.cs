/*
 * Downloads one sample archive, named by the first command-line argument, over HTTP into a file
 * the user picks, with a progress bar, a Cancel button and resumable retries. Loading the form
 * starts a timer. Its tick closes the form once QuitTime is set, and otherwise runs
 * DownloadSample, which asks for a save path and repeats DoDownload until QuitTime is set.
 * QuitTime, Retry, DownloadedBytes and TotalBytes persist across attempts, so a retry appends to
 * the partial file and requests only the missing bytes. Afterwards the timer is restarted so the
 * next tick closes the form.
 */
namespace SampleDownload
{
	using System;
	using System.Drawing;
	using System.Net;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text;
	using System.IO;

	public class frmSampleDownload : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar pbDownload;
		private System.Windows.Forms.Label lblProg;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Timer tmrDownloadStart;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SaveFileDialog sfdSampleDownload;
		private string SampleName;
		private bool QuitTime = false;
		/// <summary>
		/// Set after a failed attempt the user chose to retry, so the next attempt appends instead
		/// of truncating.
		/// </summary>
		private bool Retry = false;
		private int DownloadedBytes = 0;
		/// <summary>
		/// Full archive size taken from the first response; -1 when the server sends no length.
		/// </summary>
		private Int64 TotalBytes = 0;
		/// <summary>
		/// args must hold at least the sample name; an optional second argument "/s" selects silent
		/// mode.
		/// </summary>
		public frmSampleDownload(String[] args)
		{
			InitializeComponent();
			// parse the arguments, namely the sample file name to download, and the silent 
			// tag that may or may not be given.
			this.SampleName = args[0];
			if (args.Length > 1)
			{
				if (args[1] == "/s")
				{
					this.Size = new System.Drawing.Size(0, 0);
				}
			}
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
			this.components = new System.ComponentModel.Container();
			this.lblProg = new System.Windows.Forms.Label();
			this.pbDownload = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tmrDownloadStart = new System.Windows.Forms.Timer(this.components);
			this.sfdSampleDownload = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// lblProg
			// 
			this.lblProg.Location = new System.Drawing.Point(13, 13);
			this.lblProg.Name = "lblProg";
			this.lblProg.Size = new System.Drawing.Size(360, 16);
			this.lblProg.TabIndex = 0;
			this.lblProg.Text = "Preparing Download...";
			// 
			// pbDownload
			// 
			this.pbDownload.Location = new System.Drawing.Point(12, 29);
			this.pbDownload.Name = "pbDownload";
			this.pbDownload.Size = new System.Drawing.Size(350, 23);
			this.pbDownload.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(287, 58);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// tmrDownloadStart
			// 
			this.tmrDownloadStart.Tick += new System.EventHandler(this.tmrDownloadStart_Tick);
			// 
			// frmSampleDownload
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(374, 86);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.pbDownload);
			this.Controls.Add(this.lblProg);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmSampleDownload";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Downloading Samples";
			this.Load += new System.EventHandler(this.frmSampleDownload_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new frmSampleDownload(args));
		}

		private void frmSampleDownload_Load(object sender, System.EventArgs e)
		{
			// Deferring the work to a timer tick lets Load finish before the save dialog and
			// download run.
			this.tmrDownloadStart.Start();
		}

		private void tmrDownloadStart_Tick(object sender, System.EventArgs e)
		{
			// Stopped first so no further tick fires while the download pumps messages through
			// DoEvents.
			this.tmrDownloadStart.Stop();
			
			if (QuitTime)
			{
				this.Close();
				return;
			}
			this.DownloadSample();
		}

		private void DoDownload(string SaveFilename)
		{
			FileStream SaveStream;
			if (Retry)
				SaveStream = new FileStream(SaveFilename, FileMode.Append);
			else
				SaveStream = new FileStream(SaveFilename, FileMode.Create);

			HttpWebResponse WebResp = null;
			try
			{
				UriBuilder UrlBuilder = new UriBuilder();
				UrlBuilder.Host = "www.samples-vendor.example";
				
				UrlBuilder.Path = "/samples/" + SampleName;
				
				HttpWebRequest WebReq = (HttpWebRequest) WebRequest.Create(UrlBuilder.Uri);
				// On a resume, the count is resynced to the file's real length so the requested
				// range continues exactly where the disk copy ends, e.g. 20000 bytes saved gives a
				// range starting at 20000.
				if (DownloadedBytes > 0)
				{
					if (System.IO.File.Exists(SaveFilename))
					{
						DownloadedBytes = (int)new FileInfo(SaveFilename).Length;
					}

					WebReq.AddRange(DownloadedBytes);
				}

				WebResp = (HttpWebResponse) WebReq.GetResponse();
				Stream ResponseStream = WebResp.GetResponseStream();

				lblProg.Text = String.Concat("Downloading ", SampleName, "...");
				byte[] buffer = new byte[8192];
				int bytesRead = 0;
				// Only the first response sets this, because a ranged response reports just the
				// remainder, and the progress bar needs the full size.
				if (TotalBytes == 0)
				{
					TotalBytes = WebResp.ContentLength;
				}
				this.pbDownload.Maximum = 100;
				// A length of -1 (none sent) reads until the server ends the body.
				while (TotalBytes - DownloadedBytes > 0 || TotalBytes < 0)
				{
					if (QuitTime)
						break;
					bytesRead = ResponseStream.Read(buffer, 0, buffer.Length);
					if (bytesRead > 0)
					{
						SaveStream.Write(buffer, 0, bytesRead);
						DownloadedBytes += bytesRead;
						if (TotalBytes > 0)
							pbDownload.Value = (int)(((double)DownloadedBytes / TotalBytes) * 100);
						SaveStream.Flush();
						// Lets a Cancel click set QuitTime, which is checked before the next read.
						Application.DoEvents();
					}
					else if (TotalBytes < 0)
						break;
					else
						throw new IOException("The connection closed before the whole sample arrived.");
				}
				if (QuitTime)
				{
					WebReq.Abort();
					lblProg.Text = "Download Cancelled.";
				}
				else
				{
					lblProg.Text = "Download Completed.";
					// Ends the retry loop in DownloadSample.
					QuitTime = true;
				}
				// The restarted timer then closes the form one second later.
				this.tmrDownloadStart.Interval = 1000;
				WebResp.Close();
				SaveStream.Close();
			}
			catch (Exception ex)
			{
				if (WebResp != null)
					WebResp.Close();
				SaveStream.Close();
				// Rethrown so DownloadSample can offer a retry.
				throw ex;
			}
		}

		private void DownloadSample()
		{
			sfdSampleDownload.FileName = this.SampleName;
			sfdSampleDownload.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			if (sfdSampleDownload.ShowDialog(this) == DialogResult.OK)
			{
				while (!QuitTime)
				{
					try
					{
						this.DoDownload(sfdSampleDownload.FileName);
					}
					catch (Exception)
					{
						StringBuilder sb = new StringBuilder();
						sb.Append("An error has occured while downloading the sample archive,\r\n");
						sb.Append("make sure you have an active internet connection available\r\n");
						sb.Append("as it is required to download the samples.\r\n\r\n");
						sb.Append("The samples can be downloaded manually by opening the samples\r\n");
						sb.Append("shortcut for the appropriate product in the start menu after the\r\n");
						sb.Append("rest of the installation process completes.\r\n\r\n");
						sb.Append("Would you like to retry the download?\r\n");
						if (MessageBox.Show(sb.ToString(), "The sample download was interrupted.", 
							MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != System.Windows.Forms.DialogResult.Retry)
						{
							QuitTime = true;
							lblProg.Text = "Download Cancelled.";
						}
						else
						{
							Retry = true;
						}
					}
				}
				this.tmrDownloadStart.Start();
				return;
			}
			// Reached when the save dialog is dismissed, so nothing is downloaded.
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			QuitTime = true;
		}
	}
}
