using System;
using System.Web.UI;

namespace Briderix.PowerWEB.FileUpload
{
	///<summary>
	/// Handy exception wrapper that denotes an exception was thrown in a callback function.
	///</summary>
	public class CallbackException : Exception
	{
		///<exclude />		
		public CallbackException( Exception ex )
			: base( "Exception thrown in callback. Use InnerException property to evaluate the original exception.", ex )
		{
		}
	}
}
