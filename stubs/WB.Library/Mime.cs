// Stand-in for the host SDK's MIME classes. MimeParser reads a raw RFC 822 message; the parsing
// itself is done by MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace WB.Library.Mime
{
	public class MimeParser
	{
		public MimeParser(byte[] buffer) : this(buffer, false)
		{
		}

		/// <summary>
		/// The callers pass false for the flag; the whole message is parsed whatever its value.
		/// </summary>
		public MimeParser(byte[] buffer, bool flag)
		{
			Buffer = buffer;
			MimeMessage message;
			using (var stream = new MemoryStream(buffer))
				message = MimeMessage.Load(stream);
			string[] from = Addresses(message.From);
			From = from.Length > 0 ? from[0] : "";
			To = Addresses(message.To);
			Cc = Addresses(message.Cc);
			BCc = Addresses(message.Bcc);
			Subject = message.Subject ?? "";
			MessageDate = message.Date.DateTime;
		}

		/// <summary>The raw message as given.</summary>
		public byte[] Buffer { get; private set; }

		/// <summary>The bare address (local@domain) of the first From mailbox, or "".</summary>
		public string From { get; private set; }

		public string[] To { get; private set; }

		public string[] Cc { get; private set; }

		public string[] BCc { get; private set; }

		public string Subject { get; private set; }

		public DateTime MessageDate { get; private set; }

		/// <summary>The raw header block: the text before the first empty line.</summary>
		public string Headers
		{
			get
			{
				string text = System.Text.Encoding.UTF8.GetString(Buffer);
				int end = text.IndexOf("\r\n\r\n");
				return end < 0 ? text : text.Substring(0, end);
			}
		}

		/// <summary>To, Cc and BCc in that order, each address once.</summary>
		public string[] GetAllReceivers()
		{
			return To.Concat(Cc).Concat(BCc).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		}

		private static string[] Addresses(InternetAddressList list)
		{
			return list.Mailboxes.Select(m => m.Address).ToArray();
		}
	}
}
