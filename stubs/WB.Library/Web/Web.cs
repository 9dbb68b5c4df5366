// Stand-in for the host SDK's web application framework: text helpers for pages.
using System.Net;
using System.Text.RegularExpressions;

namespace WB.Library.Web
{
	public static class Web
	{
		/// <summary>The text without its HTML tags; breakLines turns &lt;br&gt; and &lt;p&gt; into line breaks first.</summary>
		public static string RemoveHtmlTags(string html, bool breakLines)
		{
			if (breakLines) html = Regex.Replace(html, @"<(br|/p)\s*/?>", "\r\n", RegexOptions.IgnoreCase);
			return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
		}

		/// <summary>The text encoded for a URL (path piece or query value).</summary>
		public static string txtEncode(string text)
		{
			return System.Uri.EscapeDataString(text);
		}

		/// <summary>The text with its double quotes as &amp;quot;, to go into an attribute value.</summary>
		public static string quotEncode(string text)
		{
			return text == null ? null : text.Replace("\"", "&quot;");
		}
	}
}
