/*
 * StyleFactory picks an IStyleWriter for a StyleType. Each writer wraps one matched code fragment
 * in HTML built from the CodeElement's settings.
 */
using System;

namespace CodeHtmler
{
	public sealed class StyleFactory
	{
		private StyleFactory()
		{
		}

		public static IStyleWriter Create(StyleType type)
		{
			switch(type)
			{
				case StyleType.GlobalStyles:
					return new GlobalStyleWriter();
				case StyleType.InlineStyles:
					return new InlineStyleWriter();
				case StyleType.InlineTags:
					return new InlineTagsWriter();
				default:
					// A StyleType without a case here throws ArgumentException.
					throw new ArgumentException("StyleType not defined", "StyleType");
			}
		}
	}

	public class GlobalStyleWriter : IStyleWriter
	{
		public string GetStyledElement(string match, CodeElement codeElement)
		{
			// The element's Name becomes the CSS class, so the page needs a style rule for each
			// element name.
			return string.Format ("<span class='{1}'>{0}</span>", match, codeElement.Name);
		}
	}

	public class InlineTagsWriter : IStyleWriter
	{
		public string GetStyledElement(string match, CodeElement codeElement)
		{
			string ret = match;
			// The tags nest with font innermost, then b, then i: "x" with Color red, Bold and
			// Italics gives <i><b><font color='red'>x</font></b></i>.
			if (codeElement.Color != string.Empty)
			{
				ret = String.Format("<font color='{1}'>{0}</font>", ret, codeElement.Color);
			}

			if (codeElement.Bold)
			{
				ret = String.Format("<b>{0}</b>", ret);
			}

			if (codeElement.Italics)
			{
				ret = String.Format("<i>{0}</i>", ret);
			}

			return ret;
		}
	}
}
