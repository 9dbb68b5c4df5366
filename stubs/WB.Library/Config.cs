// Stand-in for the host SDK's domain folders and .wbmsg config files. A config file is plain
// text: "[Section]" lines named after OptionType, then "key=value" lines; a list repeats its key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WB.Library
{
	public enum OptionType { Base, Service, Special, Server, Public, Private, Template, Triple, Account, System, Err, Exception, UserDefined }

	public static class DomainUtility
	{
		/// <summary>The host's data root; each domain has a folder of its name under it.</summary>
		public static string DataRoot = Path.GetFullPath("data");

		public static string GetDomainPath(string domain)
		{
			return DataRoot + "\\" + domain;
		}

		/// <summary>The domain's folder for temporary files, "Temp"; made when missing.</summary>
		public static string GetDomainTempPath(string domain)
		{
			string path = GetDomainPath(domain) + "\\Temp";
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>The aliases of a domain; the host stand-in keeps none, so null.</summary>
		public static string[] GetDomainAliasesList(string domain)
		{
			return null;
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

		/// <summary>A config file at a path of its own (XmlMessageFile).</summary>
		protected MessageFile(string path)
		{
			this.path = path;
		}

		public bool IsConfigFileExist() { return File.Exists(path); }

		/// <summary>The file's full path.</summary>
		public string FilePath { get { return path; } }

		/// <summary>All values of a key in a section, in file order.</summary>
		public string[] GetList(OptionType type, string key)
		{
			return Entries(type).Where(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase)).Select(e => e.Value).ToArray();
		}

		/// <summary>The "key=value" lines of a section, in file order.</summary>
		private IEnumerable<KeyValuePair<string, string>> Entries(OptionType type)
		{
			if (!File.Exists(path)) yield break;
			string section = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
				int eq = line.IndexOf('=');
				if (eq >= 0 && string.Equals(section, type.ToString(), StringComparison.OrdinalIgnoreCase))
					yield return new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
			}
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

		/// <summary>A text of several lines: each line is one value of the key, joined by CRLF.</summary>
		public string GetHTML(OptionType type, string key)
		{
			return string.Join("\r\n", GetList(type, key));
		}

		/// <summary>Replaces all values of a key in a section (none removes the key).</summary>
		public void SetList(OptionType type, string key, string[] values)
		{
			var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
			string section = null;
			int at = -1;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); if (string.Equals(section, type.ToString(), StringComparison.OrdinalIgnoreCase)) at = i + 1; continue; }
				int eq = line.IndexOf('=');
				if (eq < 0 || !string.Equals(section, type.ToString(), StringComparison.OrdinalIgnoreCase)) continue;
				if (string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) { at = i; lines.RemoveAt(i); i--; }
			}
			if (at < 0)
			{
				lines.Add("[" + type + "]");
				at = lines.Count;
			}
			lines.InsertRange(at, values.Select(v => key + "=" + v));
			Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', Path.DirectorySeparatorChar)));
			File.WriteAllLines(path, lines);
		}

		public void SetString(OptionType type, string key, string value)
		{
			SetList(type, key, new[] { value });
		}

		public bool Clear()
		{
			try { File.Delete(path); return true; } catch { return false; }
		}

		/// <summary>Writes a config file into the domain's folder; false without data.</summary>
		public static bool InstallConfig(string file, byte[] data, string domain)
		{
			if (data == null) return false;
			string folder = DomainUtility.GetDomainPath(domain);
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(folder + "\\" + file, data);
			return true;
		}

		/// <summary>A named dictionary of a section: its lines are "name:key=value".</summary>
		public Dictionary GetDictionary(OptionType type, string name)
		{
			var dic = new Dictionary();
			foreach (KeyValuePair<string, string> e in Entries(type))
				if (e.Key.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
					dic[e.Key.Substring(name.Length + 1)] = e.Value;
			return dic;
		}

		/// <summary>Replaces the named dictionary of a section with the given entries.</summary>
		public void SetDictionary(OptionType type, string name, Dictionary dic)
		{
			var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
			string section = null;
			int sectionEnd = -1;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); if (string.Equals(section, type.ToString(), StringComparison.OrdinalIgnoreCase)) sectionEnd = i + 1; continue; }
				if (!string.Equals(section, type.ToString(), StringComparison.OrdinalIgnoreCase)) continue;
				if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)) { lines.RemoveAt(i); i--; continue; }
				sectionEnd = i + 1;
			}
			if (sectionEnd < 0)
			{
				lines.Add("[" + type + "]");
				sectionEnd = lines.Count;
			}
			for (int i = 0; i < dic.Count; i++)
				lines.Insert(sectionEnd + i, name + ":" + dic.Keys[i] + "=" + dic.Values[i]);
			Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', Path.DirectorySeparatorChar)));
			File.WriteAllLines(path, lines);
		}
	}

	/// <summary>The global config: a file in the data root (such as WBMain.wbmsg), or at the given full path.</summary>
	public class XmlMessageFile : MessageFile
	{
		public XmlMessageFile(string file)
			: base(Path.IsPathRooted(file) ? file : DomainUtility.DataRoot + "\\" + file)
		{
		}
	}

	/// <summary>Keys and values in insertion order; keys are case-insensitive.</summary>
	public class Dictionary
	{
		public List<string> Keys { get; } = new List<string>();
		public List<string> Values { get; } = new List<string>();
		public int Count { get { return Keys.Count; } }

		private int IndexOf(string key)
		{
			return Keys.FindIndex(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
		}

		public bool ContainsKey(string key) { return IndexOf(key) >= 0; }

		/// <summary>The value of a key, or null.</summary>
		public string this[string key]
		{
			get { int i = IndexOf(key); return i < 0 ? null : Values[i]; }
			set
			{
				int i = IndexOf(key);
				if (i < 0) { Keys.Add(key); Values.Add(value); }
				else Values[i] = value;
			}
		}

		public void Remove(string key)
		{
			int i = IndexOf(key);
			if (i < 0) return;
			Keys.RemoveAt(i);
			Values.RemoveAt(i);
		}
	}
}

namespace WB.Utility
{
	using System.Reflection;

	public static class HelperUtility
	{
		public static bool IsEmaillAdress(string text)
		{
			return text != null && System.Text.RegularExpressions.Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		public static bool IsNumber(string text)
		{
			return text != null && System.Text.RegularExpressions.Regex.IsMatch(text, @"^\d+$");
		}

		public static void WriteFile(string path, byte[] data)
		{
			File.WriteAllBytes(path, data);
		}

		public static bool IsIP(string text)
		{
			return text != null && System.Text.RegularExpressions.Regex.IsMatch(text, @"^\d{1,3}(\.\d{1,3}){3}$");
		}

		/// <summary>Opens a domain's config file in an editor window (ConfigEditor); modal shows it as a dialog.</summary>
		public static void LoadWbCnf(string domain, string file, bool modal)
		{
			var editor = new ConfigEditor(new WB.Library.MessageFile(domain, file).FilePath);
			if (modal) editor.ShowDialog();
			else editor.Show();
		}

		public static string StringToBase64(string text)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		public static string ReverseString(string text)
		{
			char[] chars = text.ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}

		public static void FileDelete(string path)
		{
			File.Delete(path);
		}

		/// <summary>Deletes a file of the domain's folder (a missing one too).</summary>
		public static bool FileDelete(string domain, string file)
		{
			File.Delete(WB.Library.DomainUtility.GetDomainPath(domain) + "\\" + file);
			return true;
		}

		/// <summary>The bytes of a file, or null when it cannot be read.</summary>
		public static byte[] ReadFile(string path)
		{
			try { return File.ReadAllBytes(path); }
			catch (IOException) { return null; }
		}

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

		/// <summary>Writes an embedded resource to a file; false when there is no such resource.</summary>
		public static bool GetResource(Assembly asm, string name, string path)
		{
			byte[] data = GetResource(asm, name);
			if (data == null) return false;
			File.WriteAllBytes(path, data);
			return true;
		}
	}
}
