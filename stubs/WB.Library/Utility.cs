// Stand-in for the host SDK's small helpers used by the SMTP policy: IP lists (IpRangeChecker),
// wildcard patterns (StringValidator) and e-mail addresses (EAddress).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace WB.Utility
{
	/// <summary>A list of IPs; an entry is an address, a range "from-to", or an address with '*' for whole parts.</summary>
	public class IpRangeChecker
	{
		public enum IPType { IP, HOST }

		private readonly List<uint[]> ranges = new List<uint[]>();

		/// <summary>The entries of the list that are IPs (digits, '.', '*' and '-'), or the others (host names).</summary>
		public static string[] Filter(string[] list, IPType type)
		{
			return (list ?? new string[0]).Where(s => IsIP(s) == (type == IPType.IP)).ToArray();
		}

		private static bool IsIP(string s)
		{
			return Regex.IsMatch(s.Trim(), @"^[0-9*][0-9.*]*(-[0-9.]+)?$") && s.Contains(".");
		}

		public void Add(string[] list)
		{
			foreach (string entry in Filter(list, IPType.IP))
			{
				string[] parts = entry.Trim().Split('-');
				uint from = ToNumber(parts[0].Replace("*", "0"));
				uint to = ToNumber(parts.Length > 1 ? parts[1] : parts[0].Replace("*", "255"));
				ranges.Add(new[] { from, to });
			}
		}

		public bool IsInList(string ip)
		{
			IPAddress address;
			if (!IPAddress.TryParse(ip, out address)) return false;
			uint n = ToNumber(address.ToString());
			return ranges.Any(r => r[0] <= n && n <= r[1]);
		}

		private static uint ToNumber(string ip)
		{
			uint n = 0;
			foreach (string part in ip.Split('.'))
				n = n * 256 + uint.Parse(part);
			return n;
		}
	}

	/// <summary>Matches a text against a pattern with '*' (any run) and '?' (any one character), ignoring case.</summary>
	public class StringValidator
	{
		public StringValidator(string text, string pattern)
		{
			string regex = "^" + Regex.Escape(pattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			Validated = Regex.IsMatch((text ?? "").Trim(), regex, RegexOptions.IgnoreCase);
		}

		public bool Validated { get; private set; }
	}
}

namespace WB.Library.Mime
{
	/// <summary>An address as written in a header ("Name &lt;user@domain&gt;" or "user@domain").</summary>
	public class EAddress
	{
		public EAddress(string text)
		{
			MimeKit.MailboxAddress mailbox;
			Email = MimeKit.MailboxAddress.TryParse(text ?? "", out mailbox) ? mailbox.Address : (text ?? "").Trim();
			int at = Email.LastIndexOf('@');
			Mailbox = at >= 0 ? Email.Substring(0, at) : Email;
			Domain = at >= 0 ? Email.Substring(at + 1) : "";
		}

		/// <summary>user@domain</summary>
		public string Email { get; private set; }

		public string Mailbox { get; private set; }

		public string Domain { get; private set; }
	}
}
