// Stand-in for the host SDK's Coder (WB.Library.Security): the transport encoding of the chat's
// log-in link (002 DoLogin), whose uid and pw parameters the chat client sends packed. The packing
// chosen here is Base64 of the UTF-8 text; the page reverses the unpacked text itself.
using System;
using System.Text;

namespace WB.Library.Security
{
	public static class Coder
	{
		/// <summary>The text a link parameter carries (Base64 of UTF-8).</summary>
		public static string _Unpack(string text)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(text));
		}
	}
}
