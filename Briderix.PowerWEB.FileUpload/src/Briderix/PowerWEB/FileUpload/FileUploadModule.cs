/*
 * Receives the upload frame's multipart post before the page does: it streams the body part by
 * part, writes each file to a temporary path and then into the save folder that the server keeps
 * under the manager's EncodedString (the pwFileUploadData field, which comes before the file; a key
 * that the server never gave saves nothing), keeps the upload
 * record (UploadContext) under the page key and upload id, and gives the other fields back to the
 * page as a body without the files when it had to read the body from the host. A post without
 * pwFileUploadData is left to ASP.NET. The record is stored when the files start and updated as they
 * arrive, for the ProgressPanel's polls; a post over the site's maxRequestLength fails, and one that
 * a poll cancels stops, and both leave nothing behind and answer the frame with pwUploadCleanup.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Configuration;
using FileUploadHelpers;

namespace Briderix.PowerWEB.FileUpload
{
	public class FileUploadModule : BaseStreamingModule
	{
		protected override void context_BeginRequest(object sender, EventArgs args)
		{
			HttpApplication app = (HttpApplication)sender;
			string contentType = app.Request.ContentType;
			if (app.Request.HttpMethod != "POST" || contentType == null || !contentType.ToLower().StartsWith("multipart/form-data"))
				return;

			base.context_BeginRequest(sender, args);
			if (this.workerRequest == null)
				return;
			this.ProcessPreloadedData();
			// The upload form's data field precedes its file; any other multipart post stays ASP.NET's.
			while (this.IndexOfText(this.PendingData, "name=\"pwFileUploadData\"", 0) == -1 && this.IndexOfText(this.PendingData, "filename=\"", 0) == -1)
				if (this.ReadMoreBody() == 0)
					break;
			if (this.IndexOfText(this.PendingData, "name=\"pwFileUploadData\"", 0) == -1)
			{
				if (!this.workerRequest.IsEntireEntityBodyIsPreloaded())
				{
					this.CaptureWriter.Write(this.PendingData);
					while (this.ReadMoreBody() > 0)
					{
						this.CaptureWriter.Write(this.PendingData);
						this.PendingData = new byte[0];
					}
					this.CaptureWriter.Flush();
					this.InjectPreloadedContent();
				}
				return;
			}

			UploadContext upload = new UploadContext();
			upload.TotalLength = this.contentLength;
			Hashtable fields = new Hashtable();
			byte[] partEnd = this.Concatenate(this.LineBreak, this.Boundary);
			while (this.ReadUntil(this.Boundary) != null)
			{
				this.ConsumeBytes(this.Boundary.Length);
				while (this.PendingData.Length < 2 && this.ReadMoreBody() > 0) { }
				if (this.PendingData.Length < 2 || this.PendingData[0] == '-')
					break;
				this.ConsumeBytes(2);
				byte[] headers = this.ReadUntil(this.HeaderEnd);
				if (headers == null)
					break;
				this.ConsumeBytes(this.HeaderEnd.Length);
				string name = this.FindAttributeValue(headers, "name");
				string fileName = this.FindAttributeValue(headers, "filename");
				if (fileName == null)
				{
					byte[] value = this.ReadUntil(partEnd);
					if (value == null)
						break;
					this.ConsumeBytes(this.LineBreak.Length);
					fields[name] = Encoding.UTF8.GetString(value);
					this.CaptureWriter.Write(this.Boundary);
					this.CaptureWriter.Write(this.LineBreak);
					this.CaptureWriter.Write(headers);
					this.CaptureWriter.Write(this.HeaderEnd);
					this.CaptureWriter.Write(value);
					this.CaptureWriter.Write(this.LineBreak);
				}
				else
				{
					UploadContext.Store((string)fields[PostBackHelpers.PageKey], (string)fields[PostBackHelpers.EventSrcKey], upload);
					HttpRuntimeSection runtime = (HttpRuntimeSection)WebConfigurationManager.GetSection("system.web/httpRuntime");
					if (this.contentLength > runtime.MaxRequestLength * 1024L)
					{
						this.EndUpload(app, upload, UploadContext.UploadStatus.Failed, (string)fields[PostBackHelpers.EventSrcKey], ResourceHelper.GetLocalizedString("ProgressPanel_StatusTextFailed_Default"));
						return;
					}
					UploadContext.UploadFileInfo file = this.ReceiveFile(name, fileName, partEnd, (string)fields[PostBackHelpers.EventSrcKey], upload);
					if (upload.Cancel)
					{
						this.EndUpload(app, upload, UploadContext.UploadStatus.Cancelled, (string)fields[PostBackHelpers.EventSrcKey], "");
						return;
					}
					// A part with no file name is no file.
					if (file.FileName == "")
					{
						File.Delete(file.TempFullName);
						upload.Files.Remove(file);
					}
				}
			}
			this.CaptureWriter.Write(this.Boundary);
			this.CaptureWriter.Write(Encoding.ASCII.GetBytes("--"));
			this.CaptureWriter.Write(this.LineBreak);
			this.CaptureWriter.Flush();
			// What was read from the host goes back without the files; a body that the host
			// preloaded whole (Mono's FastCGI server) is still there for the page to read.
			if (!this.workerRequest.IsEntireEntityBodyIsPreloaded())
				this.InjectPreloadedContent();

			string saveFolder = UploadContext.FindSaveFolder((string)fields["pwFileUploadData"]);
			if (saveFolder == null)
				Discard(upload, UploadContext.UploadStatus.Failed);
			else
			{
				saveFolder = app.Server.MapPath(saveFolder);
				Directory.CreateDirectory(saveFolder);
				foreach (UploadContext.UploadFileInfo file in upload.Files)
				{
					file.SavedFullName = Path.Combine(saveFolder, file.FileName);
					File.Copy(file.TempFullName, file.SavedFullName, true);
					File.Delete(file.TempFullName);
				}
				upload.Status = UploadContext.UploadStatus.Complete;
			}
			UploadContext.Store((string)fields[PostBackHelpers.PageKey], (string)fields[PostBackHelpers.EventSrcKey], upload);
		}

		/// <summary>
		/// Ends an upload that failed or was cancelled: its temporary files go, the record says why,
		/// and the frame's answer tells the page that the upload is over.
		/// </summary>
		private void EndUpload(HttpApplication app, UploadContext upload, UploadContext.UploadStatus status, string uploadId, string message)
		{
			Discard(upload, status);
			app.Response.Write("<html><body><script type=\"text/javascript\">window.parent.pwUploadCleanup('" + PostBackHelpers.EscapeJsString(uploadId + "") + "','" + PostBackHelpers.EscapeJsString(message) + "',true);</script></body></html>");
			app.CompleteRequest();
		}

		/// <summary>An upload that saves nothing: its temporary files go and the record says why.</summary>
		private static void Discard(UploadContext upload, UploadContext.UploadStatus status)
		{
			foreach (UploadContext.UploadFileInfo file in upload.Files)
				File.Delete(file.TempFullName);
			upload.Files.Clear();
			upload.Status = status;
		}

		/// <summary>Writes one file part to a temporary file as its bytes arrive.</summary>
		private UploadContext.UploadFileInfo ReceiveFile(string fieldName, string fileName, byte[] partEnd, string uploadId, UploadContext upload)
		{
			UploadContext.UploadFileInfo file = new UploadContext.UploadFileInfo();
			upload.Files.Add(file);
			file.Id = Guid.NewGuid().ToString("N");
			// Some browsers send the whole client path; only the name is kept.
			file.FileName = Path.GetFileName(fileName.Replace('\\', '/'));
			file.TempFullName = Path.Combine(Path.GetTempPath(), "pwupload_" + file.Id);
			file.ControlID = uploadId;
			file.ControlClientID = uploadId;
			using (FileStream temp = new FileStream(file.TempFullName, FileMode.Create, FileAccess.Write))
			{
				while (true)
				{
					long end = this.IndexOfBytes(this.PendingData, partEnd, 0);
					if (end != -1)
					{
						temp.Write(this.PendingData, 0, (int)end);
						file.BytesUploaded += end;
						this.ConsumeBytes((int)end + this.LineBreak.Length);
						break;
					}
					// All but what could be the start of the part's end goes to the file.
					int safe = this.PendingData.Length - partEnd.Length;
					if (safe > 0)
					{
						temp.Write(this.PendingData, 0, safe);
						file.BytesUploaded += safe;
						this.ConsumeBytes(safe);
					}
					upload.BytesReceived = this.bytesReceived;
					if (upload.Cancel || this.ReadMoreBody() == 0)
						break;
				}
			}
			upload.BytesReceived = this.bytesReceived;
			file.FileSize = file.BytesUploaded;
			return file;
		}
	}
}
