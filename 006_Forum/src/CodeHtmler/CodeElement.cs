using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CodeHtmler
{
	/// <summary>
	/// One highlighting rule: a regex pattern plus the color and font style applied to the text it
	/// matches.
	/// </summary>
	[Serializable]
	public class CodeElement
	{
		private string name = string.Empty;		
		private string pattern = string.Empty;
		private string color = string.Empty;
		private string backColor = string.Empty;
		private bool bold;
		private bool italics;
		/// <summary>
		/// Built from Pattern on the first TryMatch and then kept, so changing Pattern later does
		/// not rebuild it.
		/// </summary>
		private Regex regex;
		public CodeElement()
		{
		}

		[XmlAttribute]
		public string Name
		{
			get
			{ return name; }
			set
			{ name = value; }
		}

		public string Pattern
		{
			get
			{ return pattern; }
			set
			{ pattern = value; }
		}

		[XmlAttribute]
		[Editor(typeof(HtmlColorEditor), typeof(UITypeEditor))]
		public string Color
		{
			get
			{ return color; }
			set
			{ color = value; }
		}
		[XmlAttribute]
		[Editor(typeof(HtmlColorEditor), typeof(UITypeEditor))]
		public string BackColor
		{
			get
			{ return backColor; }
			set
			{ backColor = value; }
		}

		[XmlAttribute]
		public bool Bold
		{
			get
			{ return bold; }
			set
			{ bold = value; }
		}

		[XmlAttribute]
		public bool Italics
		{
			get
			{ return italics; }
			set
			{ italics = value; }
		}
		/// <summary>
		/// Matches the pattern of this element at the start index of a string
		/// </summary>
		/// <param name="code">code to match against</param>
		/// <param name="start">start index</param>
		/// <returns>the match found at the start index</returns>
		public Match TryMatch (string code, int start)
		{
			if (regex == null)
			{
				// \G pins the match to the start index, so text further along is never matched.
				// Spaces in Pattern are ignored unless escaped, and ^ and $ also match at line
				// breaks.
				regex = new Regex (@"\G" + pattern, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
			}

            // match starting from index start
			return regex.Match(code, start);
		}
	}
}
