/*
 * Builds client script from a page's markup so a callback can recreate style rules and script
 * elements. The constructor stores the page and the document built by HtmlDocument.Parse from
 * PostBackHelpers.RenderControlHtml's result. ParseStyleSheetRules reads that document's style
 * nodes, strips tags and whitespace, and splits the text into selector and body pairs.
 * BuildStyleSheetScript then turns those pairs into rule-adding calls. Other helpers remove script
 * and style blocks from a control's markup and gather event-handler attributes.
 */
using System;
using System.Web.UI;
using System.Text.RegularExpressions;

namespace LiveControls
{
	internal partial class PageScriptRenderer
	{
		string html="";
		private HtmlDocument document = null;
		private Page page=null;
		
		internal PageScriptRenderer(Page owner)
		{
			page = owner;html = PostBackHelpers.RenderControlHtml(owner);
			document = HtmlDocument.Parse(html,true);
		}

		/// <summary>
		/// Matching ignores case and lets '.' cross line breaks, so multi-line blocks are removed.
		/// Script blocks go first, then style blocks.
		/// </summary>
		internal String StripScriptsAndStyles(Control control)
		{
			String markup = PostBackHelpers.RenderControlHtml(control);
			
			String pattern ="<script.*?</script>";
			Regex regex = new Regex(pattern,(RegexOptions.IgnoreCase | RegexOptions.Singleline));
			markup = regex.Replace(markup,"");
			pattern ="<style.*?</style>";
			regex = new Regex(pattern,(RegexOptions.IgnoreCase | RegexOptions.Singleline));
			markup = regex.Replace(markup,"");
			return markup;
		}



		internal String GetEventHandlerAttributes()
		{
			String attributes ="";
			attributes+=Attribute("onblur");
			attributes+=Attribute("onclick");
			attributes+=Attribute("ondblclick");
			attributes+=Attribute("onfocus");
			attributes+=Attribute("onkeydown");
			attributes+=Attribute("onkeypress");
			attributes+=Attribute("onkeyup");
			attributes+=Attribute("onmousedown");
			attributes+=Attribute("onmousemove");
			attributes+=Attribute("onmouseout");
			attributes+=Attribute("onmouseover");
			attributes+=Attribute("onmouseup");
			attributes+=Attribute("onresize");
			return attributes;
		}

		

		/// <summary>
		/// Removes the bare opening tag and the one-attribute opening tag in each spacing form
		/// around '=' with unquoted, single-quoted or double-quoted value, then the closing tag.
		/// Only exact text matches are removed. It also strips comment markers and turns the
		/// literal two-character sequences \r\n and \n into real line breaks.
		/// </summary>
		internal String RemoveTagAttribute(String text,String tag,String name,String value)
		{
			text = text.Replace("<"+tag+">","");
			text = text.Replace("<"+tag+" "+name+"="+value+">","");
			text = text.Replace("<"+tag+" "+name+"='"+value+"'>","");
			text = text.Replace(@"<"+tag+" "+name+"="+'"'+value+'"'+">","");
			text = text.Replace("<"+tag+" "+name+" = "+value+">","");
			text = text.Replace("<"+tag+" "+name+" = '"+value+"'>","");
			text = text.Replace(@"<"+tag+" "+name+" = "+'"'+value+'"'+">","");

			text = text.Replace("<"+tag+" "+name+"= "+value+">","");
			text = text.Replace("<"+tag+" "+name+"= '"+value+"'>","");
			text = text.Replace(@"<"+tag+" "+name+"= "+'"'+value+'"'+">","");
			
			text = text.Replace("<"+tag+" "+name+" ="+value+">","");
			text = text.Replace("<"+tag+" "+name+" ='"+value+"'>","");
			text = text.Replace(@"<"+tag+" "+name+" ="+'"'+value+'"'+">","");


			text = text.Replace("</"+tag+">","");
			text = text.Replace("<!--//","");
			text = text.Replace("<!--","");
			text = text.Replace("-->","");
			text = text.Replace(@"\r\n","\r\n");
			text = text.Replace(@"\n","\n");
			return text;
		}


		internal StyleRule[] ParseStyleSheetRules()
		{
			
			String text = "";
			HtmlNodeCollection namedAll = document.Nodes.FindByName("style",true);
			foreach(HtmlNode node in namedAll)
			{
				String nodeHtml = node.HTML;
				// Markup is lowercased before tag removal, so the tag patterns match any case, and
				// selectors and bodies come out lowercase.
				text+=RemoveTagAttribute(nodeHtml.ToLower(),"style","type","text/css");
			}
			// Runs of white space become one space, so values and selectors keep their words.
			text = Regex.Replace(text,"\\s+"," ");
			// Splitting on '}' then '{' turns each rule into a pair. A section without exactly one
			// '{', such as the empty text after the last '}', becomes an empty rule.
			String[] sections = text.Split('}');
			StyleRule[] rules = new StyleRule[sections.Length];
			for(int i=0;i<rules.Length;i++)
			{
				String[] parts = sections[i].Split('{');
				if(parts.Length==2)
					rules[i] = new StyleRule(parts[0].Trim(),parts[1].Trim());
				else
					rules[i] = new StyleRule("","");
			}
			return rules;
		}

		internal String BuildStyleSheetScript()
		{
			String text = "";
			StyleRule[] rules = ParseStyleSheetRules();
			if(rules.Length>0)
			{
				text += "document.createStyleSheet();";
				foreach(StyleRule rule in rules)
				{
					// Empty rules from the parse are skipped.
					if(rule.Selector!="" && rule.Style!="")
						text+="document.styleSheets[0].addRule('"+rule.Selector.Replace("'","\\'")+"','"+rule.Style.Replace("'","\\'")+"');";
				}
			}
			// A script that only creates the sheet is discarded, so an empty result means there
			// were no rules.
			if(text=="document.createStyleSheet();") text="";
			return text;
		}

		internal String BuildScriptIncludes()
		{
			String[] sources = GetScriptSources();
			String text = "";
			int index = 0;
			foreach(String source in sources)
			{
				// Each source gets its own numbered variable, pwScript0, pwScript1 and so on, so
				// the declarations do not collide within one script string.
				String variable = "pwScript"+ index;
				text += "var " + variable + " = document.createElement('script');";
				text+=variable+".src = '"+source+@"';";
				text+="document.getElementsByTagName('head')[0].appendChild("+variable+");";
				index++;
			}
			return text;
		}
	}
}
