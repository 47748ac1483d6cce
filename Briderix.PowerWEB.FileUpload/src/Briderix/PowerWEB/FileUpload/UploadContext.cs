/*
 * The record of one upload, as the upload module keeps it; UploadPageWriter turns each of its file
 * entries into the PostedFile that the page's code receives. Records are kept in the application's
 * cache under the page key and the upload id, so another request of the page finds them: the module
 * stores the record when it starts reading the files and updates it as the bytes arrive, and the
 * manager answers the ProgressPanel's polls from it and sets its cancel flag. A record whose end a
 * poll has reported is over: an upload through the same Upload on the same page key replaces it.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Caching;

namespace Briderix.PowerWEB.FileUpload
{
	internal class UploadContext
	{
		/// <summary>One file of the upload: its names, where it was written, and its byte counts.</summary>
		internal class UploadFileInfo
		{
			internal string Id;
			internal string FileName;
			internal string TempFullName;
			internal string SavedFullName;
			internal long FileSize;
			internal long BytesUploaded;
			internal string ControlID;
			internal string ControlClientID;
		}

		internal enum UploadStatus { Uploading, Complete, Cancelled, Failed }

		/// <summary>The upload's files, in the order they were received; the last is the one arriving.</summary>
		internal readonly ArrayList Files = new ArrayList();
		/// <summary>The length of the whole post and how much of it has arrived.</summary>
		internal long TotalLength;
		internal long BytesReceived;
		internal DateTime StartTime = DateTime.Now;
		internal UploadStatus Status = UploadStatus.Uploading;
		/// <summary>Set by a poll when the user cancels; the module then stops reading.</summary>
		internal volatile bool Cancel;
		/// <summary>Set when a poll has reported the upload's end; the next upload's polls then find no record until its own.</summary>
		internal bool EndReported;

		internal static void Store(string pageKey, string uploadId, UploadContext upload)
		{
			HttpRuntime.Cache.Insert(Key(pageKey, uploadId), upload, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20));
		}

		/// <summary>Keeps an upload manager's save folder on the server under a new key, which it returns.</summary>
		internal static string StoreSaveFolder(string saveFolder)
		{
			string key = Guid.NewGuid().ToString("N");
			HttpRuntime.Cache.Insert("pwuploadsettings_" + key, saveFolder, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20));
			return key;
		}

		/// <summary>The save folder kept under the key, or null for a key that the server never gave.</summary>
		internal static string FindSaveFolder(string key)
		{
			return (string)HttpRuntime.Cache["pwuploadsettings_" + key];
		}

		internal static UploadContext Find(string pageKey, string uploadId)
		{
			return (UploadContext)HttpRuntime.Cache[Key(pageKey, uploadId)];
		}

		private static string Key(string pageKey, string uploadId)
		{
			return "pwupload_" + pageKey + "_" + uploadId;
		}
	}
}
