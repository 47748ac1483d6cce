/*
 * Converts an ASP.NET control's style settings into client script assignments, so a page can
 * restyle elements in place after a callback. BuildStyleScript picks the element id, gets a quoted
 * string of property assignments from BuildInlineStyleAuto, and wraps it in a call to a client
 * style function. It then appends a className assignment and, for hyperlinks, a copy aimed at a
 * second element. Which properties are emitted depends on a bit mask read by reflection from a
 * private field of the Style object: setBits on runtime 1.0 and markedBits otherwise.
 * BuildStyleString tests each bit constant and appends one assignment per set bit.
 */
using System;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Drawing;
using System.Web;
using System.Web.UI;

namespace LiveControls
{
	internal class StyleScriptBuilder
	{
		private const int BackColorBit = 8;
		private const int BorderColorBit = 16;
		private const int BorderStyleBit = 0x40;
		private const int BorderWidthBit = 0x20;
		
		private const int CssClassBit = 2;
		private const int FontBoldBit = 0x800;
		private const int FontItalicBit = 0x1000;
		private const int FontNamesBit = 0x200;
		private const int FontOverlineBit = 0x4000;
		private const int FontSizeBit = 0x400;

		private const int FontStrikeoutBit = 0x8000;
		private const int HeightBit = 0x80;
		private const int FontUnderlineBit = 0x2000;
		private const int WidthBit = 0x100;
		private const int ForeColorBit = 0x04;
		/// <summary>
		/// From here on, values repeat. BackImageUrlBit equals ItemHorizontalAlignBit, and
		/// CellPaddingBit, VerticalAlignBit and DirectionBit all equal 0x00020000. Which meaning
		/// applies depends on the branch that reads the bit, and the table branches test the
		/// style's type first.
		/// </summary>
		private const int BackImageUrlBit = 0x00010000;
		private const int CellPaddingBit = 0x00020000;
		private const int CellSpacingBit = 0x00040000;
		private const int GridLinesBit = 0x00080000;
		private const int TableHorizontalAlignBit = 0x00100000;
		private const int ItemHorizontalAlignBit = 0x00010000;
		private const int VerticalAlignBit = 0x00020000;
		private const int WrapBit = 0x00040000;
		private const int ReservedBit19A = 0x00080000;
		private const int ReservedBit20A = 0x00100000;
		private const int ReservedBit22 = 0x00400000;
		private const int ReservedBit23 = 0x00800000;
		private const int ReservedBit21 = 0x200000;
		private const int ReservedBit24 = 0x01000000;
		private const int DirectionBit = 0x00020000;
		private const int ReservedBit18 = 0x00040000;
		private const int ScrollBarsBit = 0x00080000;
		private const int ReservedBit20B = 0x00100000;

		/// <summary>
		/// Example: a LiveCheckBox with ClientID 'cb1' and only Width 100px set targets 'cb1_Span'.
		/// It yields pwSetStyleString("cb1_Span","style.width='100px'"); with no class assignment,
		/// because only the width bit is set.
		/// </summary>
		internal static String BuildStyleScript(WebControl control) 
		{
			String clientId = control.ClientID;
			String script = "";
			if(!ControlReflection.TypeNameMatches(control,"LiveCheckBoxList"))
			{
				// Check boxes and radio buttons are addressed through their id plus '_Span'. Check
				// box lists keep their own id.
				if(ControlReflection.TypeNameMatches(control,"LiveCheckBox")||ControlReflection.TypeNameMatches(control,"LiveRadioButton"))
				{
					clientId+="_Span";
				}
			}
			String style = BuildInlineStyleAuto(control,control.ControlStyle);
			if(style!="") 
			{
				script = @"pwSetStyleString(""" + clientId + @""","+style+");";
			}
			
			// The literal 2 equals CssClassBit. The cast throws InvalidCastException for a control
			// that does not implement ILiveControl.
			if((2 & GetMarkedBits(control.ControlStyle)) != 0)
			{
				
				script+=((Briderix.PowerWEB.Zoom.ILiveControl)control).GetScriptObjectReference()+".className='"+PostBackHelpers.EncodeScriptString(control.ControlStyle.CssClass,false)+"';";
			}
			if(control is HyperLink)
			{
				// The whole script so far is appended a second time with every quoted reference to
				// the id replaced by 'pwHL_Span_' plus the id. For 'a1', the assignments for 'a1' are
				// followed by the same ones for 'pwHL_Span_a1'.
				script+=script.Replace("\""+clientId+"\"","\"pwHL_Span_"+clientId+"\"").Replace("'"+clientId+"'","'pwHL_Span_"+clientId+"'");
			}
			
			return script;
		}
		
		internal static bool HasSetStyleBits(Style style) 
		{ 
			// Uses the same mask choice as BuildInlineStyleAuto. A nonzero mask means at least one
			// style bit is set, even if no branch of BuildStyleString handles it.
			if(IsLegacyRuntime()) return GetSetBits(style)!=0;
			else return GetMarkedBits(style)!=0;
		}
		
		internal static bool IsLegacyRuntime()
		{
			// True only on runtime version 1.0. Version 1.1 and later take the markedBits path.
			return Environment.Version.Major==1 && Environment.Version.Minor==0;
		}

        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class. It returns 0 when no type in the chain has the field, so every
        /// caller then treats the style as having nothing set.
        /// </summary>
        private static int GetMarkedBits(Style style)
        {
            Type type = style.GetType();
            while(type!=null)
            {
                FieldInfo fi = type.GetField("markedBits", BindingFlags.NonPublic | BindingFlags.Instance);
                if(fi!=null) return (int)fi.GetValue(style);
                type = type.BaseType;
            }
            return 0;
        }

        private static int GetSetBits(Style style)
        {
            Type t = style.GetType();
            while(t!=null)
            {
                FieldInfo fi = t.GetField("setBits", BindingFlags.NonPublic | BindingFlags.Instance);
                if(fi!=null) return (int)fi.GetValue(style);
                t = t.BaseType;
            }
            return 0;
        }
        


		internal static String BuildInlineStyle(Control control,Style style)
		{
			// Always reads setBits, whatever the runtime version, unlike BuildInlineStyleAuto.
			int owner = GetSetBits(style);
			return BuildStyleString(control,owner,style);
		}

		internal static String BuildInlineStyleAuto(Control control,Style style)
		{
			int owner = 0;
			if(IsLegacyRuntime())
			{
				owner = GetSetBits(style);
			}
			else
			{
				owner = GetMarkedBits(style);
			}
			return BuildStyleString(control,owner,style);
		}

		/// <summary>
		/// Produces one double-quoted string of semicolon-separated assignments with the final
		/// semicolon dropped. Returns empty when owner is 0 or when no branch appends anything.
		/// </summary>
		private static String BuildStyleString(Control control,int owner, Style style)
		{
			if (owner == 0) return string.Empty;
			String text = "\"";
			/// BackColor => backgroundColor
			if((owner & StyleScriptBuilder.BackColorBit)!=0)
				text += "style.backgroundColor='" + ColorTranslator.ToHtml(style.BackColor) + "';";
			/// BorderColor => borderColor
			if((owner & StyleScriptBuilder.BorderColorBit)!=0)
				text += "style.borderColor='" + ColorTranslator.ToHtml(style.BorderColor) + "';";


			// With BorderStyle NotSet, width and style are written together, and the fore color
			// stands in as border color unless borderColor was already written. Example:
			// BorderWidth 2px and no border color give
			// style.borderWidth='2px';style.borderStyle='solid'; plus the fore color as
			// borderColor. An empty width gives an empty borderStyle.
			if((owner & StyleScriptBuilder.BorderStyleBit)!=0)/// BorderStyle => borderStyle
			{
				String borderStyle = style.BorderStyle.ToString();
				if(borderStyle=="NotSet")
				{
					Unit w = style.BorderWidth;
					String str = w.ToString()=="" ? "" : "solid";

					text=text + "style.borderWidth='" + style.BorderWidth.ToString() + "';" + 
						"style.borderStyle='"+str+"';";
					if(text.IndexOf("borderColor")==-1)
						text+="style.borderColor='" + ColorTranslator.ToHtml(style.ForeColor) + "';";
				}
				else
				{
					text+= "style.borderStyle='"+borderStyle.ToLower()+"';";
				}
			}
			else
			{
				// Without the style bit, a border style is still written when the color or width
				// bit is set. NotSet becomes 'solid', and an empty width turns it into an empty
				// string.
				String str = style.BorderStyle.ToString();
				if(str=="NotSet") str="solid";
				Unit w = style.BorderWidth;
				if(w.ToString()=="") str="";
				if((owner & StyleScriptBuilder.BorderColorBit)!=0 || (owner & StyleScriptBuilder.BorderWidthBit)!=0)
					text+= "style.borderStyle='"+str.ToLower()+"';";
			}

			if((owner & StyleScriptBuilder.BorderWidthBit)!=0)/// BorderWidth => borderWidth
            {
                // A DataGrid table also gets the numeric border attribute. For example, 3px writes
                // border='3' before style.borderWidth='3px'.
                if(style is TableStyle && control is DataGrid)
                {
                    text+= "border='"+style.BorderWidth.Value+"';";
                }
                
                text+= "style.borderWidth='" + style.BorderWidth.ToString() + "';";
            }
			if((owner & StyleScriptBuilder.ForeColorBit)!=0)/// ForeColor => color
				text += "style.color='" + ColorTranslator.ToHtml(style.ForeColor) + "';";
			if((owner & StyleScriptBuilder.HeightBit)!=0)/// Height => height
				text += "style.height='" + style.Height + "';";
			if((owner & StyleScriptBuilder.WidthBit)!=0)/// Width => width
				text += "style.width='" + style.Width + "';";


			// An explicit 'normal' is written when the bit is set but Bold is false, so an earlier
			// bold setting on the element is replaced.
			if((owner & StyleScriptBuilder.FontBoldBit)!=0)
			{
				if(style.Font.Bold) text+="style.fontWeight='bold';";
				else text+="style.fontWeight='normal';";
			}
				
			if((owner & StyleScriptBuilder.FontItalicBit)!=0)
			{
				if(style.Font.Italic) text+="style.fontStyle='italic';";
				else text+="style.fontStyle='normal';";
			}

			if((owner & StyleScriptBuilder.FontNamesBit)!=0)
			    text += "style.fontFamily='" + string.Join(",", style.Font.Names) + "';";
			if((owner & StyleScriptBuilder.FontSizeBit)!=0)
					text+="style.fontSize='" + style.Font.Size + "';";

			// Any one of the three decoration bits rebuilds the whole value from all three flags.
			// Strikeout plus Underline gives 'line-through underline ' with a trailing space, and
			// no flag gives 'none'.
			if((owner & (StyleScriptBuilder.FontStrikeoutBit | StyleScriptBuilder.FontOverlineBit | StyleScriptBuilder.FontUnderlineBit))!=0)
			{
				String decoration = "";
				if (style.Font.Strikeout) decoration = "line-through ";
				if (style.Font.Underline) decoration += "underline ";
				if (style.Font.Overline) decoration += "overline";
				if(decoration=="")decoration="none";
				text+="style.textDecoration='"+decoration+"';";
			}

			if(style is TableStyle)
			{
				TableStyle tableStyle = style as TableStyle;
				if((owner & StyleScriptBuilder.BackImageUrlBit)!=0)
					text += "style.backgroundImage='url(" + tableStyle.BackImageUrl + ")';";
				if((owner & StyleScriptBuilder.CellPaddingBit)!=0)
				{
					// A negative padding is clamped on the style object itself, so the control's
					// stored value changes too, not just the script.
					if(tableStyle.CellPadding<0) tableStyle.CellPadding=0;
					text+="cellPadding='" + tableStyle.CellPadding + "';";
				}
				if((owner & StyleScriptBuilder.CellSpacingBit)!=0)
				{
					if(tableStyle.CellSpacing<0) tableStyle.CellSpacing=0;
					text+="cellSpacing='" + tableStyle.CellSpacing + "';";
				}
				if((owner & StyleScriptBuilder.GridLinesBit)!=0)
				{
					text += "rules='";
					switch(tableStyle.GridLines)
					{
						case GridLines.Both:
							text+="all";
							break;
						case GridLines.Horizontal:
							text+="rows";
							break;
						case GridLines.None:
							text+="none";
							break;
						case GridLines.Vertical:
							text+="cols";
							break;
					}
					text+="';";
				}
				if((owner & StyleScriptBuilder.TableHorizontalAlignBit)!=0)
				{
					text+="align='";
					// NotSet and Justify both give an empty align. Other values keep the enum
					// name's casing, e.g. 'Center', unlike the item branch below, which lowercases
					// and maps NotSet to 'none'.
					if(tableStyle.HorizontalAlign==System.Web.UI.WebControls.HorizontalAlign.NotSet || tableStyle.HorizontalAlign==System.Web.UI.WebControls.HorizontalAlign.Justify)
						text+="';";
					else
						text+=tableStyle.HorizontalAlign.ToString()+"';";
				}
			}
			if(style is TableItemStyle)
			{
				TableItemStyle itemStyle = style as TableItemStyle;
				if((owner & StyleScriptBuilder.ItemHorizontalAlignBit)!=0)
				{
					text+="align='";
					if(itemStyle.HorizontalAlign==System.Web.UI.WebControls.HorizontalAlign.NotSet)
						text+="none';";
					else
						text+=itemStyle.HorizontalAlign.ToString().ToLower()+"';";
				}
				if((owner & StyleScriptBuilder.VerticalAlignBit)!=0)
				{
					text+="vAlign='";
					if(itemStyle.VerticalAlign==System.Web.UI.WebControls.VerticalAlign.NotSet)
						text+="none';";
					else
						text+=itemStyle.VerticalAlign.ToString().ToLower()+"';";
				}
				if((owner & StyleScriptBuilder.WrapBit)!=0)
				{
					// Wrap is inverted into the client noWrap property.
					if(itemStyle.Wrap) text+="noWrap='false';";
					else text+="noWrap='true';";
				}
			}

			// Direction and scroll-bar assignments are made only for a panel's style, whose type
			// System.Web holds. The property values are read by reflection and compared as
			// integers with the enum values.
			Type panelStyleType = typeof(Style).Assembly.GetType("System.Web.UI.WebControls.PanelStyle");
            if(panelStyleType!=null && panelStyleType.IsInstanceOfType(style))
            {
                if((owner & StyleScriptBuilder.DirectionBit)!=0)/// Direction => direction
                {
                    PropertyInfo pi = panelStyleType.GetProperty("Direction");
                    int val = (int)pi.GetValue(style,null);
                    switch(val)
                    {
                        case(int)ContentDirection.NotSet:
                            text +="direction='inherit';";
                            break;
                        case(int)ContentDirection.LeftToRight:
                            text +="direction='ltr';";
                            break;
                        case(int)ContentDirection.RightToLeft:
                            text +="direction='rtl';";
                            break;
                   }
                }
    			if((owner & StyleScriptBuilder.ScrollBarsBit)!=0)/// ScrollBars => scrollBars
				{
					PropertyInfo pi = panelStyleType.GetProperty("ScrollBars");
					int val = (int)pi.GetValue(style,null);
					switch(val)
					{
						case(int)ScrollBars.None:
							text +="scrollBars='none';";
							break;
						case(int)ScrollBars.Horizontal:
							text +="scrollBars='horizontal';";
							break;
						case(int)ScrollBars.Vertical:
							text +="scrollBars='vertical';";
							break;
						case(int)ScrollBars.Both:
							text +="scrollBars='both';";
							break;
						case(int)ScrollBars.Auto:
							text +="scrollBars='auto';";
							break;
					}
				}
    		}
			// A length of 1 means only the opening quote was written. Otherwise the last semicolon
			// is replaced by the closing quote.
			if(text.Length>1)
				return text.Substring(0,text.Length-1)+@"""";
			else
				return string.Empty;
		}
	}
}
