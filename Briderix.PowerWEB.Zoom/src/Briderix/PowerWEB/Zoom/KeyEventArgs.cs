/*
 * Carries the key code and the Alt, Ctrl and Shift states of a keyboard event to its handlers.
 * Either constructor fills the four fields, and each property reads or replaces one field without
 * checks, so a handler may change the values after the object is created.
 */
namespace Briderix.PowerWEB.Zoom
{
	#region References
	using System;
	#endregion

	/// <summary>
	/// Defines the Key Event Args object.
	/// </summary>
	public class KeyEventArgs : EventArgs
	{
		#region Member Variables
		private bool m_bAlt = false;
		private bool m_bControl = false;
		/// <summary>
		/// Starts at -1, so an instance made by the parameterless constructor reports key code -1
		/// and all three modifiers false until the setters are used.
		/// </summary>
		private int m_iKeyCode = -1;
		private bool m_bShift = false;
		#endregion

		#region Constructors

		/// <summary>
		/// Basic constructor
		/// </summary>
		public KeyEventArgs()
		{
			
		}

		/// <summary>
		/// Primary constructor.
		/// </summary>
		/// <param name="keyCode">The Key Code of the key event being fired.</param>
		/// <param name="alt">Whether the Alt key was shifted with this event.</param>
		/// <param name="control">Whether the Ctrl key was shifted with this event.</param>
		/// <param name="shift">Whether the Shift key was shifted with this event.</param>
		public KeyEventArgs(int keyCode, bool alt, bool control, bool shift)
		{
			// The arguments are stored exactly as given; the key code is not range-checked.
			this.m_iKeyCode = keyCode;
			this.m_bAlt = alt;
			this.m_bControl = control;
			this.m_bShift = shift;
		}
		#endregion
	
		#region Properties
		/// <summary>
		/// Whether the Alt key was shifted with this event.
		/// </summary>
		public bool Alt
		{
			get
			{
				return (m_bAlt);
			}
			set
			{
				m_bAlt = value;
			}
		}

		/// <summary>
		/// Whether the Ctrl key was shifted with this event.
		/// </summary>
		public bool Control
		{
			get
			{
				return (m_bControl);
			}
			set
			{
				m_bControl = value;
			}
		}

		/// <summary>
		/// The Key Code of the key event being fired.
		/// </summary>
		public int KeyCode
		{
			get
			{
				return (this.m_iKeyCode);
			}
			set
			{
				m_iKeyCode = value;
			}
		}

		/// <summary>
		/// Whether the Shift key was shifted with this event.
		/// </summary>
		public bool Shift
		{
			get
			{
				return (this.m_bShift);
			}
			set
			{
				m_bShift = value;
			}
		}
		#endregion
	}
}
