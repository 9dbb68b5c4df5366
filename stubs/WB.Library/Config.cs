// Stand-in for the host SDK's domain folders and .wbmsg config files. A config file is plain
// text: "[Section]" lines named after OptionType, then "key=value" lines; a list repeats its key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WB.Library
{
	public enum OptionType { Base, Service, Special, Misc, Server, Public, Private, Template, Triple }

	public static class DomainUtility
	{
		/// <summary>The host's data root; each domain has a folder of its name under it.</summary>
		public static string DataRoot = Path.GetFullPath("data");

		public static string GetDomainPath(string domain)
		{
			return DataRoot + "\\" + domain;
		}
	}

	public class MessageFile
	{
		private readonly string path;

		public MessageFile(string domain, string file)
		{
			string folder = DomainUtility.GetDomainPath(domain);
			path = folder + "\\" + file;
			// The host's file names are case-insensitive: the code names one file in several spellings.
			if (!File.Exists(path) && Directory.Exists(folder))
				path = Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), file, StringComparison.OrdinalIgnoreCase)) ?? path;
		}

		public bool IsConfigFileExist() { return File.Exists(path); }

		/// <summary>All values of a key in a section, in file order.</summary>
		public string[] GetList(OptionType type, string key)
		{
			var values = new List<string>();
			if (!File.Exists(path)) return values.ToArray();
			string section = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
				int eq = line.IndexOf('=');
				if (eq < 0 || !string.Equals(section, type.ToString(), StringComparison.OrdinalIgnoreCase)) continue;
				if (string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
					values.Add(line.Substring(eq + 1).Trim());
			}
			return values.ToArray();
		}

		public string GetString(OptionType type, string key)
		{
			string[] list = GetList(type, key);
			return list.Length == 0 ? "" : list[0];
		}

		public int GetInteger(OptionType type, string key)
		{
			int value;
			return int.TryParse(GetString(type, key), out value) ? value : 0;
		}

		public bool GetBoolean(OptionType type, string key)
		{
			string value = GetString(type, key).ToLowerInvariant();
			return value == "true" || value == "1" || value == "yes";
		}

		public bool Clear()
		{
			try { File.Delete(path); return true; } catch { return false; }
		}
	}
}

namespace WB.Utility
{
	using System.Reflection;

	public static class HelperUtility
	{
		public static byte[] GetResource(Assembly asm, string name)
		{
			using (Stream s = asm.GetManifestResourceStream(name))
			{
				if (s == null) return null;
				var ms = new MemoryStream();
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
