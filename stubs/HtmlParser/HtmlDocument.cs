/*
 * Stand-in for the outside HTML parser that the libraries' PostBackHelpers.ExtractElementHtml calls
 * (not in this commit, and no package serves its API): a small working replacement with the
 * members called. Parse builds a tree of elements from markup; Nodes.Search finds elements by an
 * attribute's value (names match without regard to case), and a node's HTML is its markup as written,
 * from its start tag to its end tag. Unclosed elements end where their parent ends.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

internal class HtmlDocument
{
	private static readonly Regex Tag = new Regex(@"<(/?)([A-Za-z][A-Za-z0-9:_-]*)((?:[^>""']|""[^""]*""|'[^']*')*?)(/?)>|<!--.*?-->", RegexOptions.Singleline);
	private static readonly Regex Attribute = new Regex(@"([^\s=/]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");
	private static readonly string[] VoidElements = { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source" };

	private readonly NodeCollection nodes = new NodeCollection();

	internal NodeCollection Nodes { get { return nodes; } }

	/// <summary>The second argument is taken as the callers pass it; it changes nothing here.</summary>
	internal static HtmlDocument Parse(string html, bool wantSpaces)
	{
		HtmlDocument document = new HtmlDocument();
		ArrayList open = new ArrayList();
		foreach (Match m in Tag.Matches(html))
		{
			if (m.Groups[2].Length == 0)
				continue;
			string name = m.Groups[2].Value.ToLower();
			if (m.Groups[1].Length > 0)
			{
				// An end tag closes the nearest open element of its name and all opened after it.
				for (int i = open.Count - 1; i >= 0; i--)
				{
					if (((HtmlNode)open[i]).Name != name) continue;
					for (int j = open.Count - 1; j >= i; j--)
						((HtmlNode)open[j]).Close(html, j == i ? m.Index + m.Length : m.Index);
					open.RemoveRange(i, open.Count - i);
					break;
				}
				continue;
			}
			HtmlNode node = new HtmlNode(name, m.Index);
			foreach (Match a in Attribute.Matches(m.Groups[3].Value))
				node.Attributes[a.Groups[1].Value.ToLower()] = a.Groups[2].Value + a.Groups[3].Value + a.Groups[4].Value;
			(open.Count == 0 ? document.nodes : ((HtmlNode)open[open.Count - 1]).Nodes).Add(node);
			if (m.Groups[4].Length > 0 || Array.IndexOf(VoidElements, name) >= 0)
				node.Close(html, m.Index + m.Length);
			else
				open.Add(node);
		}
		for (int j = open.Count - 1; j >= 0; j--)
			((HtmlNode)open[j]).Close(html, html.Length);
		return document;
	}
}

internal class HtmlNode
{
	internal readonly string Name;
	internal readonly Hashtable Attributes = new Hashtable();
	internal readonly NodeCollection Nodes = new NodeCollection();
	private readonly int start;
	private string html = "";

	internal HtmlNode(string name, int start)
	{
		Name = name;
		this.start = start;
	}

	internal void Close(string source, int end)
	{
		html = source.Substring(start, end - start);
	}

	/// <summary>The element's markup as written in the parsed text.</summary>
	internal string HTML { get { return html; } }
}

internal class NodeCollection
{
	private readonly ArrayList list = new ArrayList();

	internal void Add(HtmlNode node) { list.Add(node); }

	internal int Count { get { return list.Count; } }

	internal HtmlNode this[int index] { get { return (HtmlNode)list[index]; } }

	/// <summary>The elements whose attribute has this value, in document order; recursive looks into children too.</summary>
	internal NodeCollection Search(string attributeName, string value, bool recursive)
	{
		NodeCollection found = new NodeCollection();
		Search(attributeName.ToLower(), value, recursive, found);
		return found;
	}

	private void Search(string attributeName, string value, bool recursive, NodeCollection found)
	{
		foreach (HtmlNode node in list)
		{
			if (value.Equals(node.Attributes[attributeName]))
				found.Add(node);
			if (recursive)
				node.Nodes.Search(attributeName, value, true, found);
		}
	}
}
