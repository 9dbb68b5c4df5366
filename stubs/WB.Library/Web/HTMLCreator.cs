// Stand-in for the host SDK's web application framework: HTML pieces built for templates.
using System.Net;
using System.Text;

namespace WB.Library.Web
{
	public static class HTMLCreator
	{
		/// <summary>The &lt;option&gt; elements of a combo box, each text its own value; selected is an index, or -1.</summary>
		public static string CreateComboOptions(string[] texts, int selected)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < texts.Length; i++)
			{
				string text = WebUtility.HtmlEncode(texts[i]);
				sb.Append("<option value=\"" + text + "\"" + (i == selected ? " selected" : "") + ">" + text + "</option>");
			}
			return sb.ToString();
		}

		/// <summary>The &lt;option&gt; elements of a combo box with their values; selected is an index, or -1.</summary>
		public static string CreateComboOptions(string[] texts, string[] values, int selected)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < texts.Length; i++)
				sb.Append("<option value=\"" + WebUtility.HtmlEncode(values[i]) + "\"" + (i == selected ? " selected" : "") + ">" +
					WebUtility.HtmlEncode(texts[i]) + "</option>");
			return sb.ToString();
		}

		/// <summary>A combo box (&lt;select&gt;) with its options; selected is an index, or -1.</summary>
		public static string CreateCombo(string name, string id, string cssClass, string[] texts, string[] values, int selected)
		{
			return "<select name=\"" + name + "\" id=\"" + id + "\" class=\"" + cssClass + "\">" +
				CreateComboOptions(texts, values, selected) + "</select>";
		}

		public static string CreateCombo(string name, string id, string cssClass, string[] texts, string[] values)
		{
			return CreateCombo(name, id, cssClass, texts, values, -1);
		}
	}
}
