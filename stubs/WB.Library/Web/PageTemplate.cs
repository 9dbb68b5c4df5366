// Stand-in for the host SDK's web application framework: page templates. A template is an HTML
// file under "<domain folder>\WebPluginTemplate". "[NAME]" is replaced by the variable NAME when
// it is set (otherwise left as it is). A loop is the text between "<!--LOOP NAME-->" and
// "<!--END LOOP-->"; the page drives it through Process(), LoopIndex, ContinueCount and EndTable().
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WB.Library.Web
{
	public enum PageTemplateState
	{
		/// <summary>A loop row is next: fill the variables of row ContinueCount of loop LoopIndex, or EndTable().</summary>
		Continue,
		/// <summary>The whole template was written.</summary>
		Complete,
		/// <summary>The template could not be read.</summary>
		Error
	}

	public class TextVariables
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, bool> encode = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
		private readonly List<string> loops = new List<string>();

		public TextVariables() { }

		public TextVariables(bool autoEncodeDecode) { AutoEncodeDecode = autoEncodeDecode; }

		/// <summary>HTML-encode values when they replace their variable.</summary>
		public bool AutoEncodeDecode { get; set; }

		public object this[string name]
		{
			get { string v; return values.TryGetValue(name, out v) ? v : null; }
			set { values[name] = value == null ? "" : value.ToString(); encode.Remove(name); }
		}

		/// <summary>Sets a value, saying whether it is HTML-encoded.</summary>
		public object this[string name, bool encode]
		{
			get { return this[name]; }
			set { this[name] = value; this.encode[name] = encode; }
		}

		/// <summary>Names the template's loops.</summary>
		public void Register(params string[] names) { loops.AddRange(names); }

		public string Resolve(string text)
		{
			return Regex.Replace(text, @"\[([A-Za-z0-9_]+)\]", m =>
			{
				string name = m.Groups[1].Value, v;
				if (!values.TryGetValue(name, out v)) return m.Value;
				bool enc;
				if (!encode.TryGetValue(name, out enc)) enc = AutoEncodeDecode;
				return enc ? WebUtility.HtmlEncode(v) : v;
			});
		}
	}

	public class PageTemplate
	{
		private class Segment
		{
			public string Text;
			/// <summary>The loop's index, or -1 for plain text.</summary>
			public int Loop = -1;
		}

		private readonly WebApplication app;
		private readonly List<Segment> segments = new List<Segment>();
		private readonly bool loaded;
		private int next;
		private bool inLoop, endTable, ignoreRow;

		public PageTemplate(string relPath, WebApplication app) : this(relPath, new TextVariables(), app) { }

		public PageTemplate(string relPath, TextVariables variables, WebApplication app)
		{
			this.app = app;
			TextVariables = variables;
			string domain = app.WebDomain ?? app.Domain;
			string path = DomainUtility.GetDomainPath(domain) + "\\WebPluginTemplate\\" + relPath;
			if (!File.Exists(path))
			{
				segments.Add(new Segment { Text = "Template not found: " + relPath });
				return;
			}
			loaded = true;
			string text = File.ReadAllText(path);
			int at = 0, loop = 0;
			foreach (Match m in Regex.Matches(text, @"<!--LOOP\s+\w*\s*-->(.*?)<!--END LOOP-->", RegexOptions.Singleline))
			{
				segments.Add(new Segment { Text = text.Substring(at, m.Index - at) });
				segments.Add(new Segment { Text = m.Groups[1].Value, Loop = loop++ });
				at = m.Index + m.Length;
			}
			segments.Add(new Segment { Text = text.Substring(at) });
		}

		public TextVariables TextVariables { get; set; }

		/// <summary>The loop whose row is next.</summary>
		public int LoopIndex { get; private set; }

		/// <summary>The number of rows of the current loop written so far.</summary>
		public int ContinueCount { get; private set; }

		/// <summary>Ends the current loop; the next Process() goes on after it.</summary>
		public void EndTable() { endTable = true; }

		/// <summary>Skips the current row; a page's Process() returns this.</summary>
		public int IgnoreRow() { ignoreRow = true; return 1; }

		public void Reset()
		{
			next = 0;
			inLoop = endTable = ignoreRow = false;
			LoopIndex = ContinueCount = 0;
		}

		private void Write(string text)
		{
			app.WebResponse.Write(Encoding.UTF8.GetBytes(TextVariables.Resolve(text)));
		}

		/// <summary>Writes the template to the response up to the next loop row.</summary>
		public PageTemplateState Process()
		{
			if (!loaded) return PageTemplateState.Error;
			if (inLoop)
			{
				if (endTable)
				{
					inLoop = endTable = ignoreRow = false;
					next++;
				}
				else
				{
					if (!ignoreRow) Write(segments[next].Text);
					ignoreRow = false;
					ContinueCount++;
					return PageTemplateState.Continue;
				}
			}
			while (next < segments.Count)
			{
				Segment s = segments[next];
				if (s.Loop >= 0)
				{
					inLoop = true;
					LoopIndex = s.Loop;
					ContinueCount = 0;
					return PageTemplateState.Continue;
				}
				Write(s.Text);
				next++;
			}
			return PageTemplateState.Complete;
		}

		/// <summary>The whole page with its variables; loops are left out.</summary>
		public byte[] ResolvePage()
		{
			var sb = new StringBuilder();
			foreach (Segment s in segments)
				if (s.Loop < 0) sb.Append(TextVariables.Resolve(s.Text));
			return Encoding.UTF8.GetBytes(sb.ToString());
		}
	}
}
