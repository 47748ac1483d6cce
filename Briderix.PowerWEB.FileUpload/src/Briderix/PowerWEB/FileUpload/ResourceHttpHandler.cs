/*
 * Answers every request with an empty response: it clears any buffered output and then ends the
 * request.
 */
using System.Web;
using Briderix.PowerWEB.FileUpload;

namespace Briderix.PowerWEB.FileUpload { 
	public class ResourceHttpHandler : IHttpHandler {
		public bool IsReusable { get { return true; } }

		public void ProcessRequest(HttpContext hc)
		{
			hc.Response.Clear();
			hc.Response.End();  
		}
	} // class ResourceHttpHandler
} // namespace Briderix.PowerWEB.FileUpload
