/*
 * The page's upload coordinator, which every Upload and OpenFileDialog on the page finds by walking
 * the page's controls. It holds the settings that all uploads of the page share: how the browser
 * sends files, whether the upload frame is reached over https, and the folder that receives the
 * files, which stays on the server under the key that each upload carries in EncodedString. The
 * upload frame posts back to it when a
 * file has arrived (InternalUploadComplete): it raises UploadComplete with the PostedFile records
 * and answers the frame, whose page then calls pwUploadComplete. While a file is on its way the page
 * polls it (pwStartManagerProgress, a callback with the event "Progress" and the upload's id): it
 * answers from the upload record through the page's ProgressPanel, cancels the upload when asked,
 * applies the panel's CloseBehavior at the end and stops the polling.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using FileUploadHelpers;

namespace Briderix.PowerWEB.FileUpload
{
	[ToolboxData("<{0}:UploadManager runat=server></{0}:UploadManager>"), LicenseProvider(typeof(UploadManagerLicenseProvider))]
	public class UploadManager : Control, IPostBackEventHandler
	{
		private PostedFile[] postedFiles = new PostedFile[0];
		private string settingsKey;
		public UploadManager()
		{
			LicenseManager.Validate(typeof(UploadManager), this).Dispose();
		}

		/// <summary>How the browser sends the chosen files.</summary>
		[Category("Behavior"), DefaultValue(UploadType.IFrame)]
		public UploadType UploadType
		{
			get
			{
				object o = ViewState["UploadType"];
				return o == null ? UploadType.IFrame : (UploadType)o;
			}
			set { ViewState["UploadType"] = value; }
		}

		/// <summary>Whether the upload frame is loaded over https whatever the page's scheme.</summary>
		[Category("Behavior"), DefaultValue(false)]
		public bool ForceSSL
		{
			get
			{
				object o = ViewState["ForceSSL"];
				return o == null ? false : (bool)o;
			}
			set { ViewState["ForceSSL"] = value; }
		}

		/// <summary>The application's folder that receives the uploaded files.</summary>
		[Category("Behavior"), DefaultValue("~/Uploads")]
		public string SaveFolder
		{
			get
			{
				object o = ViewState["SaveFolder"];
				return o == null ? "~/Uploads" : (string)o;
			}
			set { ViewState["SaveFolder"] = value; }
		}

		/// <summary>
		/// What the upload form carries in its pwFileUploadData field: the key under which the
		/// upload settings (the save folder) stay on the server, so that a post can name no folder.
		/// </summary>
		public string EncodedString
		{
			get
			{
				if (settingsKey == null)
					settingsKey = UploadContext.StoreSaveFolder(SaveFolder);
				return settingsKey;
			}
		}

		/// <summary>The files of the upload that UploadComplete reports.</summary>
		public PostedFile[] PostedFiles
		{
			get { return postedFiles; }
		}

		/// <summary>Raised when an upload's files have arrived; PostedFiles lists them.</summary>
		public event EventHandler UploadComplete;

		/// <summary>
		/// The client global that every Upload of the page is built with, registered ahead of the
		/// page's controls so that an Upload placed before the manager finds it.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientScriptHelper.RegisterClientScriptBlock(this, "pwUploadManager",
				"<script type=\"text/javascript\">var uploadManager = new pwUploadManager('" + UniqueID + "','" + EncodedString + "');</script>");
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (Page.Request[PostBackHelpers.EventTargetKey] == "Progress")
				AnswerProgress(Page.Request[PostBackHelpers.EventArgsKey]);
			if (Page.Request[PostBackHelpers.EventTargetKey] != "InternalUploadComplete")
				return;
			string uploadId = Page.Request[PostBackHelpers.EventSrcKey];
			UploadContext upload = UploadContext.Find(Page.Request[PostBackHelpers.PageKey], uploadId);
			ArrayList files = new ArrayList();
			if (upload != null)
				foreach (UploadContext.UploadFileInfo file in upload.Files)
					files.Add(UploadPageWriter.CreatePostedFile(upload, file));
			postedFiles = (PostedFile[])files.ToArray(typeof(PostedFile));
			if (UploadComplete != null)
				UploadComplete(this, EventArgs.Empty);

			// The frame's answer: its page tells the upload control that the upload is done.
			Page.Response.Clear();
			Page.Response.Write("<html><body><script type=\"text/javascript\">window.parent.pwUploadComplete('" + uploadId.Replace("'", "") + "');</script></body></html>");
			Page.Response.End();
		}

		/// <summary>
		/// A poll's answer, as script through the page's ProgressPanel: the argument is the upload's
		/// id, followed by "|cancel" when the user has cancelled it. Nothing is said of an upload
		/// whose files have not started yet, nor of the one before it, whose end was reported.
		/// </summary>
		private void AnswerProgress(string argument)
		{
			string[] parts = (argument == null ? "" : argument).Split('|');
			UploadContext upload = UploadContext.Find(Page.Request[PostBackHelpers.PageKey], parts[0]);
			ProgressPanel panel = FindProgressPanel(Page);
			if (upload == null || upload.EndReported || panel == null)
				return;
			if (parts.Length > 1 && parts[1] == "cancel")
				upload.Cancel = true;

			TimeSpan elapsed = DateTime.Now - upload.StartTime;
			long received = upload.BytesReceived;
			TimeSpan remaining = received == 0 ? TimeSpan.Zero : TimeSpan.FromTicks((long)(elapsed.Ticks * (double)(upload.TotalLength - received) / received));
			int pct = upload.TotalLength == 0 ? 0 : (int)(received * 100 / upload.TotalLength);
			panel.Show();
			panel.WriteProgressTimes(upload.Files.Count, upload.Files.Count, elapsed, remaining);
			panel.WriteProgressBytes(received, upload.TotalLength, elapsed);
			if (upload.Files.Count > 0)
				panel.WriteFileProgress("ProgFile_ProtoType", ((UploadContext.UploadFileInfo)upload.Files[upload.Files.Count - 1]).FileName, pct);

			if (upload.Status == UploadContext.UploadStatus.Uploading)
			{
				panel.StatusText = panel.StatusTextUploading;
				return;
			}
			if (upload.Status == UploadContext.UploadStatus.Complete)
			{
				panel.StatusText = panel.StatusTextComplete;
				if (panel.CloseBehavior == CloseBehavior.CloseOnComplete)
					panel.Hide();
				else if (panel.CloseBehavior == CloseBehavior.ManualCloseOnComplete)
					panel.BufferedScript.Write(PostBackHelpers.GetObjectStyleReference(panel.ClientID + "_CloseLink") + ".display='';");
			}
			else
			{
				// The frame still sending the rest of the post is reset, which stops it.
				panel.StatusText = upload.Status == UploadContext.UploadStatus.Cancelled ? panel.StatusTextCancelled : panel.StatusTextFailed;
				panel.BufferedScript.Write("pwUploadCleanup('" + PostBackHelpers.EscapeJsString(parts[0]) + "','',true);");
			}
			panel.BufferedScript.Write("uploadManager.isPolling = false;");
			upload.EndReported = true;
		}

		private static ProgressPanel FindProgressPanel(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				ProgressPanel found = child as ProgressPanel ?? FindProgressPanel(child);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
