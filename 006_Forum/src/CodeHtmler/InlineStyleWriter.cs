using System;

namespace CodeHtmler
{
	/// <summary>
	/// Writes the element's color, back color, bold and italics as a style attribute of a span.
	/// </summary>
	public class InlineStyleWriter : IStyleWriter
	{
		public string GetStyledElement(string match, CodeElement codeElement)
		{
			string style = string.Empty;
			if (codeElement.Color != string.Empty)
			{
				style += "color:" + codeElement.Color + ";";
			}

			if (codeElement.BackColor != string.Empty)
			{
				style += "background-color:" + codeElement.BackColor + ";";
			}

			if (codeElement.Bold)
			{
				style += "font-weight:bold;";
			}

			if (codeElement.Italics)
			{
				style += "font-style:italic;";
			}

			return String.Format("<span style='{1}'>{0}</span>", match, style);
		}
	}
}
