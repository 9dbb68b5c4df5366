// Stand-in for the host SDK's MIME classes. MimeParser reads a raw RFC 822 message; the parsing
// itself is done by MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace WB.Library.Mime
{
	/// <summary>What of a message a MimeParser is for; the whole message is parsed for each.</summary>
	public enum EMimeContent { Message, OnlyHtml }

	/// <summary>A part of a message; FileName is "" for a part that is not a file.</summary>
	public class MimeEntry
	{
		public string FileName = "";
	}

	public class MimeParser
	{
		private readonly MimeMessage message;

		public MimeParser(byte[] buffer) : this(buffer, false)
		{
		}

		public MimeParser(Stream stream, bool flag) : this(ReadAll(stream), flag)
		{
		}

		public MimeParser(byte[] buffer, EMimeContent content) : this(buffer, false)
		{
		}

		/// <summary>For reading the attachment of that name (GetAttachment).</summary>
		public MimeParser(byte[] buffer, string attachmentName) : this(buffer, false)
		{
		}

		/// <summary>
		/// The callers pass false for the flag; the whole message is parsed whatever its value.
		/// </summary>
		public MimeParser(byte[] buffer, bool flag)
		{
			Buffer = buffer;
			using (var stream = new MemoryStream(buffer))
				message = MimeMessage.Load(stream);
			From = string.Join("; ", Addresses(message.From));
			To = Addresses(message.To);
			Cc = Addresses(message.Cc);
			BCc = Addresses(message.Bcc);
			Subject = message.Subject ?? "";
			MessageDate = message.Date.DateTime;
		}

		/// <summary>The raw message as given.</summary>
		public byte[] Buffer { get; private set; }

		/// <summary>The bare addresses (local@domain) of the From mailboxes joined by "; ", or "".</summary>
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

		public string BodyHtml { get { return message.HtmlBody ?? ""; } }

		/// <summary>The plain-text body with CRLF line ends, as the message has them (MimeKit's text has bare LF).</summary>
		public string BodyText { get { return (message.TextBody ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n"); } }

		public bool IsBodyContentHTML { get { return BodyHtml.Length > 0; } }

		/// <summary>The parts of the message that are not multiparts.</summary>
		public MimeEntry[] MimeEntries
		{
			get { return message.BodyParts.OfType<MimePart>().Select(p => new MimeEntry { FileName = p.FileName ?? "" }).ToArray(); }
		}

		/// <summary>The decoded content of the part with that file name, or null.</summary>
		public byte[] GetAttachment(string name)
		{
			MimePart part = message.BodyParts.OfType<MimePart>().FirstOrDefault(p => p.FileName == name);
			if (part == null) return null;
			var data = new MemoryStream();
			part.Content.DecodeTo(data);
			return data.ToArray();
		}

		private static byte[] ReadAll(Stream stream)
		{
			var data = new MemoryStream();
			stream.CopyTo(data);
			return data.ToArray();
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

	/// <summary>A file to attach to a message.</summary>
	public class Attachment
	{
		public Attachment(string fileName, byte[] data)
		{
			FileName = fileName;
			Data = data;
		}

		public string FileName;
		public byte[] Data;
	}

	/// <summary>Builds a message (text and HTML body, attachments) with MimeKit.</summary>
	public class MimeConstructor
	{
		public string[] To = new string[0];
		public string[] Cc;
		public string[] BCc;
		/// <summary>One address, or several separated by ";".</summary>
		public string From = "";
		public string Subject = "";
		/// <summary>The plain text body.</summary>
		public string Body;
		public string BodyHtml;
		public List<Attachment> Attachments = new List<Attachment>();

		/// <summary>The message as RFC 822 text: 7-bit, lines ending in CRLF.</summary>
		public string ConstructMime()
		{
			var message = new MimeMessage();
			foreach (string from in From.Split(';', ',')) if (from.Trim().Length > 0) message.From.Add(MailboxAddress.Parse(from));
			foreach (string to in To ?? new string[0]) message.To.Add(MailboxAddress.Parse(to));
			foreach (string cc in Cc ?? new string[0]) message.Cc.Add(MailboxAddress.Parse(cc));
			foreach (string bcc in BCc ?? new string[0]) message.Bcc.Add(MailboxAddress.Parse(bcc));
			message.Subject = Subject;
			var builder = new BodyBuilder { TextBody = Body, HtmlBody = BodyHtml };
			foreach (Attachment a in Attachments)
			{
				// Base64 keeps the file's bytes as they are (line ends of text files too).
				MimePart part = builder.Attachments.Add(a.FileName, a.Data) as MimePart;
				if (part != null) part.ContentTransferEncoding = ContentEncoding.Base64;
			}
			message.Body = builder.ToMessageBody();
			message.Prepare(EncodingConstraint.SevenBit);
			var data = new MemoryStream();
			message.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Dos }, data);
			return System.Text.Encoding.ASCII.GetString(data.ToArray());
		}
	}
}
