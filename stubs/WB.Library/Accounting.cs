// Stand-in for the host SDK's account store: one XML file of accounts per domain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace WB.Library
{
	public class UserAccount
	{
		public string UserID { get; set; }
		public string Password { get; set; }
		/// <summary>The account keys (rights) the user holds.</summary>
		public string[] Keys { get; set; } = new string[0];
		/// <summary>The mailbox quota in KB.</summary>
		public long MailboxSize { get; set; } = 10240;
	}

	public class Accounting
	{
		private static readonly object sync = new object();
		private readonly string file;

		public Accounting(string domain)
		{
			file = DomainUtility.GetDomainPath(domain) + "\\accounts.xml";
		}

		private List<UserAccount> Load()
		{
			if (!File.Exists(file)) return new List<UserAccount>();
			using (var s = File.OpenRead(file))
				return (List<UserAccount>)new XmlSerializer(typeof(List<UserAccount>)).Deserialize(s);
		}

		private void Save(List<UserAccount> list)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', Path.DirectorySeparatorChar)));
			using (var s = File.Create(file))
				new XmlSerializer(typeof(List<UserAccount>)).Serialize(s, list);
		}

		public UserAccount GetUser(string userId)
		{
			lock (sync) return Load().FirstOrDefault(a => string.Equals(a.UserID, userId, StringComparison.OrdinalIgnoreCase));
		}

		public bool IsUserExist(string userId) { return GetUser(userId) != null; }

		/// <summary>Whether the user holds the key; keys are case-insensitive.</summary>
		public bool HasKey(string key, string userId)
		{
			UserAccount account = GetUser(userId);
			return account != null && account.Keys != null && account.Keys.Any(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
		}

		public string[] GetUserList()
		{
			lock (sync) return Load().Select(a => a.UserID).ToArray();
		}

		/// <summary>Adds the account; false when the user id is empty or taken.</summary>
		public bool AddUser(UserAccount account)
		{
			lock (sync)
			{
				var list = Load();
				if (string.IsNullOrEmpty(account.UserID) || list.Any(a => string.Equals(a.UserID, account.UserID, StringComparison.OrdinalIgnoreCase)))
					return false;
				list.Add(account);
				Save(list);
				return true;
			}
		}
	}
}
