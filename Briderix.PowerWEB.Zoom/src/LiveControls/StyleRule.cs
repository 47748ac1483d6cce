/*
 * Holds one CSS rule as a selector string and the style text applied to it, and both can be
 * changed after construction.
 */
using System;
using System.Web.UI.WebControls;

namespace LiveControls
{
	/// <summary>
	/// Represents a single css selector with css properties.
	/// </summary>
	internal class StyleRule
	{
		/// <summary>
		/// The selector.
		/// </summary>
		private System.String fSelector="";

		/// <summary>
		/// The style.
		/// </summary>
		private System.String fStyle="";

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="selector">Selector name.</param>
		/// <param name="style">Style value.</param>
		internal StyleRule(System.String selector,System.String style)
		{
			// Both arguments are stored unchecked, so a null argument replaces the field's initial
			// value.
			fSelector=selector;
			fStyle=style;
		}

		/// <summary>
		/// The Style selector.
		/// </summary>
		internal System.String Selector
		{
			get
			{
				return fSelector;
			}
			set
			{
				// Like the constructor, the setters store values without checking, so a rule can
				// be rewritten at any time.
				fSelector=value;
			}
		}

		/// <summary>
		/// The style value.
		/// </summary>
		internal System.String Style
		{
			get
			{
				return fStyle;
			}
			set
			{
				fStyle=value;
			}
		}
	}
}
