/*
 * Carries an on-page position to event handlers as two Unit values, X for left and Y for top, each
 * readable and replaceable through its property.
 */
namespace Briderix.PowerWEB.Zoom
{
	#region References
	using System;
	using System.Web.UI.WebControls;
	#endregion

	/// <summary>
	/// Event data carrying a location.
	/// </summary>
	public class LocationEventArgs : EventArgs
	{
		#region Member Variables
		/// <summary>
		/// Both coordinates default to Unit.Empty, which is what a handler sees when no position
		/// was supplied.
		/// </summary>
		Unit m_X = Unit.Empty;
		Unit m_Y = Unit.Empty;
		#endregion

		#region Constructors

		/// <summary>
		/// Basic constructor
		/// </summary>
		public LocationEventArgs()
		{
			this.m_X = Unit.Empty ;
			this.m_Y = Unit.Empty ;
		}

		/// <summary>
		/// Primary constructor.
		/// </summary>
		/// <param name="x">The X (left) location of the event.</param>
		/// <param name="y">The Y (top) location of the event</param>
		public LocationEventArgs(Unit x, Unit y)
		{
			// The values are kept as passed, in their own unit type, and are neither converted nor
			// checked.
			this.m_X = x;
			this.m_Y = y;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The X (left) location of the event.
		/// </summary>
		public Unit X
		{
			get
			{
				return this.m_X;
			}
			set
			{
				this.m_X = value;
			}
		}

		/// <summary>
		/// The Y (top) location of the event.
		/// </summary>
		public Unit Y
		{
			get
			{
				return this.m_Y;
			}
			set
			{
				this.m_Y = value;
			}
		}
		#endregion

	}
}
