// Stand-in for the host SDK's network classes: DNS queries (DnsEx and its records) handed on to
// DnsClient, and the outgoing SMTP client (SMTP_Client) that delivers a message to the MX of each
// recipient's domain, handed on to MailKit. A DNS server is written "ip" or "ip:port"; the port the
// client connects to is "smtp port" in the Server section of WBMain.wbmsg (25 when not set).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DnsClient;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace WB.Library.Net
{
	public enum QTYPE { A, MX }

	/// <summary>The DNS response codes of RFC 1035.</summary>
	public enum RCODE { SUCCESS, FORMAT_ERROR, SERVER_FAILURE, NAME_ERROR, NOT_IMPLEMENTED, REFUSED }

	public class MX_Record
	{
		public string Host;
	}

	public class DnsServerResponse
	{
		internal MX_Record[] MX;
		internal IPAddress[] A;

		public RCODE ResponseCode { get; internal set; }

		/// <summary>The MX records by preference, or null when there are none.</summary>
		public MX_Record[] GetMXRecords()
		{
			return MX == null || MX.Length == 0 ? null : MX;
		}
	}

	public class DnsEx
	{
		/// <summary>The servers the next queries go to; empty entries are skipped, none at all means the system's.</summary>
		public static string[] DnsServers;

		private readonly string[] servers;

		public DnsEx() : this(DnsServers) { }

		internal DnsEx(string[] servers)
		{
			this.servers = servers;
		}

		public DnsServerResponse Query(string name, QTYPE type)
		{
			DnsServerResponse response = new DnsServerResponse();
			List<IPEndPoint> endPoints = new List<IPEndPoint>();
			foreach (string server in servers ?? new string[0])
			{
				if (string.IsNullOrEmpty(server) || server.Trim().Length == 0) continue;
				string[] parts = server.Trim().Split(':');
				endPoints.Add(new IPEndPoint(IPAddress.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 53));
			}
			LookupClient client = endPoints.Count > 0
				? new LookupClient(new LookupClientOptions(endPoints.ToArray()) { UseCache = false })
				: new LookupClient();
			try
			{
				IDnsQueryResponse r = client.Query(name, type == QTYPE.MX ? QueryType.MX : QueryType.A);
				int code = (int)r.Header.ResponseCode;
				response.ResponseCode = code <= (int)RCODE.REFUSED ? (RCODE)code : RCODE.SERVER_FAILURE;
				response.MX = r.Answers.MxRecords().OrderBy(m => m.Preference)
					.Select(m => new MX_Record { Host = m.Exchange.Value.TrimEnd('.') }).ToArray();
				response.A = r.Answers.ARecords().Select(a => a.Address).ToArray();
			}
			catch (DnsResponseException)
			{
				response.ResponseCode = RCODE.SERVER_FAILURE;
			}
			return response;
		}
	}

	public enum SMTP_ErrorType { DnsError, ConnectionError, Refused }

	/// <summary>One failure of a delivery and the recipients it hit.</summary>
	public class SMTP_Error
	{
		public SMTP_ErrorType ErrorType;
		public string ErrorText;
		public string[] AffectedEmails;
	}

	public class SMTP_Client
	{
		private readonly IWBServer wb;

		public SMTP_Client(IWBServer wb)
		{
			this.wb = wb;
		}

		public string[] DnsServers { get; set; }

		/// <summary>The failures of the last Send: empty when every recipient got the mail, null before a Send ended.</summary>
		public SMTP_Error[] Errors { get; private set; }

		/// <summary>Sends the raw message to every recipient, one connection to the MX of each recipient's domain.</summary>
		public void Send(string[] to, string from, Stream message)
		{
			Errors = null;
			List<SMTP_Error> errors = new List<SMTP_Error>();
			MimeMessage mime;
			try
			{
				mime = MimeMessage.Load(message);
			}
			catch (Exception e)
			{
				errors.Add(new SMTP_Error { ErrorType = SMTP_ErrorType.Refused, ErrorText = "The message cannot be read: " + e.Message, AffectedEmails = to });
				Errors = errors.ToArray();
				return;
			}
			int port = new XmlMessageFile("WBMain.wbmsg").GetInteger(OptionType.Server, "smtp port");
			if (port <= 0) port = 25;
			foreach (IGrouping<string, string> group in to.GroupBy(a => a.Substring(a.LastIndexOf('@') + 1).ToLowerInvariant()))
			{
				try
				{
					SendToDomain(group.Key, group.ToArray(), from, mime, port, errors);
				}
				catch (Exception e)
				{
					errors.Add(new SMTP_Error { ErrorType = SMTP_ErrorType.ConnectionError, ErrorText = e.Message, AffectedEmails = group.ToArray() });
				}
			}
			Errors = errors.ToArray();
		}

		private void SendToDomain(string domain, string[] to, string from, MimeMessage mime, int port, List<SMTP_Error> errors)
		{
			DnsEx dns = new DnsEx(DnsServers);
			DnsServerResponse response = dns.Query(domain, QTYPE.MX);
			MX_Record[] mx = response.GetMXRecords();
			if (response.ResponseCode != RCODE.SUCCESS || mx == null)
			{
				errors.Add(new SMTP_Error { ErrorType = SMTP_ErrorType.DnsError, ErrorText = "No mail server found for " + domain + " (" + response.ResponseCode + ")", AffectedEmails = to });
				return;
			}
			string connectError = "";
			foreach (MX_Record record in mx)
			{
				IPAddress ip;
				IPAddress[] addresses = IPAddress.TryParse(record.Host, out ip) ? new[] { ip } : dns.Query(record.Host, QTYPE.A).A ?? new IPAddress[0];
				foreach (IPAddress address in addresses)
				{
					using (RelayClient client = new RelayClient())
					{
						try
						{
							client.Connect(address.ToString(), port, SecureSocketOptions.None);
						}
						catch (Exception e)
						{
							connectError = record.Host + " (" + address + ":" + port + "): " + e.Message;
							continue;
						}
						try
						{
							client.Send(mime, MailboxAddress.Parse(from), to.Select(a => MailboxAddress.Parse(a)));
						}
						catch (Exception e)
						{
							string[] left = to.Where(a => !client.Refused.Any(r => string.Equals(r.AffectedEmails[0], a, StringComparison.OrdinalIgnoreCase))).ToArray();
							if (left.Length > 0)
								errors.Add(new SMTP_Error { ErrorType = SMTP_ErrorType.Refused, ErrorText = record.Host + ": " + e.Message, AffectedEmails = left });
						}
						errors.AddRange(client.Refused);
						try { client.Disconnect(true); } catch { }
						return;
					}
				}
			}
			errors.Add(new SMTP_Error { ErrorType = SMTP_ErrorType.ConnectionError, ErrorText = "Could not connect to a mail server of " + domain + ": " + connectError, AffectedEmails = to });
		}

		/// <summary>MailKit's client, keeping a refused recipient as an error instead of ending the mail.</summary>
		private class RelayClient : SmtpClient
		{
			public readonly List<SMTP_Error> Refused = new List<SMTP_Error>();

			protected override void OnRecipientNotAccepted(MimeMessage message, MailboxAddress mailbox, SmtpResponse response)
			{
				Refused.Add(new SMTP_Error { ErrorType = SMTP_ErrorType.Refused, ErrorText = (int)response.StatusCode + " " + response.Response, AffectedEmails = new[] { mailbox.Address } });
			}
		}
	}
}
