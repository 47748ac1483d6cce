namespace Briderix.PowerWEB.Zoom
{
	using System;

	/// <summary>
	/// If a callback has been specified in PowerWEB Zoom's parameters and a method call to the callback throws an exception
	/// PowerWEB Zoom catches such exceptions and throws a CallbackException containing the original exception 
	/// in order to be able to distinguish an exception thrown in a PowerWEB Zoom method from an exception thrown in a callback.
	/// </summary>
	public class CallbackException:Exception
{
		/// <summary>
		/// Constructor for the CallbackException.
		/// </summary>
		/// <param name="ex">The original exception thrown in the callback method.</param>
		public CallbackException(Exception ex):base("Exception thrown in callback. Use InnerException property to evaluate the original exception.",ex)
		{
		}

	}
}
