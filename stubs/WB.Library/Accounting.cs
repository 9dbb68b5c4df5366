// Stand-in for the host SDK's account store: per domain, the accounts in "accounts.xml" and the
// user classes in "classes.xml" (both XmlSerializer lists). A user holds his own keys and the keys
// of his current class; the master key is the key named MASTER. A domain without "classes.xml"
// has one class, USERS, holding the key ACCOUNT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace WB.Library.Managers
{
	public enum UserIDField { User_ID, FullName }
}

namespace WB.Library
{
	using WB.Library.Managers;

	public class UserAccount
	{
		public string UserID { get; set; }
		public string Password { get; set; }
		/// <summary>The account keys (rights) the user holds.</summary>
		public string[] Keys { get; set; } = new string[0];
		/// <summary>The mailbox quota in KB.</summary>
		public long MailboxSize { get; set; } = 10240;
		public string FirstName { get; set; } = "";
		public string LastName { get; set; } = "";
		/// <summary>True for female.</summary>
		public bool Sex { get; set; }
		public DateTime Birthday { get; set; }
		public string Company { get; set; } = "";
		public string Adrress { get; set; } = "";
		public string Country { get; set; } = "";
		public string ZipCode { get; set; } = "";
		public string Phone { get; set; } = "";
		public string Email { get; set; } = "";
		public string HintQuestion { get; set; } = "";
		public string HintAnswer { get; set; } = "";
		/// <summary>The name of the user's class.</summary>
		public string CurrentClass { get; set; } = "";
		/// <summary>The class the user goes back to when his days run out.</summary>
		public string ReturnClass { get; set; } = "";
		public string EmailFolder { get; set; } = "";
		/// <summary>The domain the account was read from.</summary>
		[XmlIgnore]
		public string Domain { get; set; }
		public int Age { get; set; }
		public int Credits { get; set; }
		public int Paid { get; set; }
		public int Flags { get; set; }
		public int Total { get; set; }
		public long UsedSeconds { get; set; }
		public int DaysLeft { get; set; }
		public DateTime CreateDate { get; set; }
		public DateTime LastUsedDate { get; set; }

		/// <summary>A user id is letters, digits, '.', '_' and '-'.</summary>
		public static bool IsValidUserObject(string userId)
		{
			return userId != null && Regex.IsMatch(userId, "^[A-Za-z0-9._-]+$");
		}
	}

	public class UserClass
	{
		public string Name { get; set; }
		/// <summary>The keys every user of the class holds.</summary>
		public string[] Keys { get; set; } = new string[0];
		/// <summary>The days a user stays in the class (0: no limit).</summary>
		public int DaysPass { get; set; }
		public string ReturnClass { get; set; } = "";
	}

	public class Accounting
	{
		public const string MasterKey = "MASTER";

		private static readonly object sync = new object();
		private readonly string domain;
		private readonly string file;
		private readonly string classFile;

		public Accounting(string domain)
		{
			this.domain = domain;
			file = DomainUtility.GetDomainPath(domain) + "\\accounts.xml";
			classFile = DomainUtility.GetDomainPath(domain) + "\\classes.xml";
		}

		private static List<T> Read<T>(string path)
		{
			using (var s = File.OpenRead(path))
				return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(s);
		}

		private List<UserAccount> Load()
		{
			if (!File.Exists(file)) return new List<UserAccount>();
			List<UserAccount> list = Read<UserAccount>(file);
			foreach (UserAccount a in list) a.Domain = domain;
			return list;
		}

		private void Save(List<UserAccount> list)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', Path.DirectorySeparatorChar)));
			using (var s = File.Create(file))
				new XmlSerializer(typeof(List<UserAccount>)).Serialize(s, list);
		}

		private static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		public UserAccount GetUser(string userId)
		{
			lock (sync) return Load().FirstOrDefault(a => Same(a.UserID, userId));
		}

		public bool IsUserExist(string userId) { return GetUser(userId) != null; }

		/// <summary>Replaces the stored account of the same user id; false when there is none.</summary>
		public bool UpdateUser(UserAccount account)
		{
			lock (sync)
			{
				var list = Load();
				int at = list.FindIndex(a => Same(a.UserID, account.UserID));
				if (at < 0) return false;
				list[at] = account;
				Save(list);
				return true;
			}
		}

		/// <summary>The user's own keys and his class's keys, or null for an unknown user.</summary>
		public string[] GetUserAllKeys(string userId)
		{
			UserAccount account = GetUser(userId);
			if (account == null) return null;
			UserClass cls = GetClass(account.CurrentClass);
			return (account.Keys ?? new string[0]).Concat(cls == null ? new string[0] : cls.Keys ?? new string[0])
				.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
		}

		/// <summary>Whether the user holds the key; keys are case-insensitive.</summary>
		public bool HasKey(string key, string userId)
		{
			string[] keys = GetUserAllKeys(userId);
			return !string.IsNullOrEmpty(key) && keys != null && keys.Any(k => Same(k, key));
		}

		public bool HasMasterKey(string userId) { return HasKey(MasterKey, userId); }

		/// <summary>Adds the keys the user does not hold yet.</summary>
		public bool AddKey(string userId, string[] keys)
		{
			UserAccount account = GetUser(userId);
			if (account == null) return false;
			account.Keys = (account.Keys ?? new string[0]).Concat(keys).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
			return UpdateUser(account);
		}

		/// <summary>A field of the account: the user id as stored, or "first last"; null for an unknown user.</summary>
		public string GetUserIDField(string userId, UserIDField field)
		{
			UserAccount account = GetUser(userId);
			if (account == null) return null;
			return field == UserIDField.User_ID ? account.UserID : account.FirstName + " " + account.LastName;
		}

		public string[] GetUserList()
		{
			lock (sync) return Load().Select(a => a.UserID).ToArray();
		}

		public int UsersCount()
		{
			lock (sync) return Load().Count;
		}

		/// <summary>The domain's classes: "classes.xml", or the one class USERS with the key ACCOUNT.</summary>
		public UserClass[] GetClasses()
		{
			if (!File.Exists(classFile))
				return new[] { new UserClass { Name = "USERS", Keys = new[] { "ACCOUNT" } } };
			return Read<UserClass>(classFile).ToArray();
		}

		/// <summary>A class by name (case-insensitive), or null.</summary>
		public UserClass GetClass(string className)
		{
			return GetClasses().FirstOrDefault(c => Same(c.Name, className));
		}

		/// <summary>
		/// Moves the user into a class and adds credits, free ones (Credits) or paid ones (Paid);
		/// resetDays gives him the class's days.
		/// </summary>
		public bool SwitchUser(string userId, string className, int credits, bool free, bool resetDays)
		{
			UserAccount account = GetUser(userId);
			UserClass cls = GetClass(className);
			if (account == null || cls == null) return false;
			account.CurrentClass = cls.Name.ToUpper();
			account.ReturnClass = cls.ReturnClass;
			if (free) account.Credits += credits;
			else account.Paid += credits;
			if (resetDays) account.DaysLeft = cls.DaysPass;
			return UpdateUser(account);
		}

		/// <summary>Adds the account; false when the user id is empty or taken.</summary>
		public bool AddUser(UserAccount account)
		{
			lock (sync)
			{
				var list = Load();
				if (string.IsNullOrEmpty(account.UserID) || list.Any(a => Same(a.UserID, account.UserID)))
					return false;
				list.Add(account);
				Save(list);
				return true;
			}
		}
	}
}
