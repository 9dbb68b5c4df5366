namespace CodeHtmler
{
	/// <summary>
	/// Summary description for IStyleWriter.
	/// </summary>
	public interface IStyleWriter
	{
		/// <summary>
		/// Returns the matched text wrapped in the styling for its code element.
		/// </summary>
		string GetStyledElement(string match, CodeElement codeElement);
	}

	/// <summary>
	/// Chooses how styling is emitted: inline styles, inline tags or a global style sheet.
	/// </summary>
	public enum StyleType
	{
		InlineStyles, InlineTags, GlobalStyles
	}

}
