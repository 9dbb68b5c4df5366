// Stand-in for the host SDK's web application framework: the URL registrations of a domain's web
// plug-ins. They live in the domain's (or alias's) "webserver.webplugin.wbmsg", section Triple:
// dictionary "Installed VDirs" maps a main URL to its DLL file name, dictionary "Urls" maps each
// URL (main URL[/sub/path]) to "file.dll!Namespace.Type".
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WB.Library.Web
{
	public class WebPluginInfo
	{
		/// <summary>DLL file name in the domain's WebApp folder.</summary>
		public string File;
		/// <summary>Main URL (virtual directory), no leading "/".</summary>
		public string Url;
	}

	public class VDirConfigurationFile
	{
		public const string FileName = "webserver.webplugin.wbmsg";
		const string VDirs = "Installed VDirs";
		const string Urls = "Urls";

		private readonly MessageFile file;

		public VDirConfigurationFile(string domain)
		{
			file = new MessageFile(domain, FileName);
		}

		private static string MainOf(string url)
		{
			int slash = url.IndexOf('/');
			return slash < 0 ? url : url.Substring(0, slash);
		}

		/// <summary>Registers one URL of a plug-in under its main URL.</summary>
		public void Save(string mainUrl, string file, string url, string fullTypeName)
		{
			lock (typeof(VDirConfigurationFile))
			{
				Dictionary vdirs = this.file.GetDictionary(OptionType.Triple, VDirs);
				vdirs[mainUrl] = file.ToLower();
				this.file.SetDictionary(OptionType.Triple, VDirs, vdirs);
				Dictionary urls = this.file.GetDictionary(OptionType.Triple, Urls);
				urls[url.Trim('/')] = file.ToLower() + "!" + fullTypeName;
				this.file.SetDictionary(OptionType.Triple, Urls, urls);
			}
		}

		/// <summary>Removes a main URL with all its URLs.</summary>
		public void Remove(string mainUrl)
		{
			lock (typeof(VDirConfigurationFile))
			{
				Dictionary vdirs = file.GetDictionary(OptionType.Triple, VDirs);
				vdirs.Remove(mainUrl);
				file.SetDictionary(OptionType.Triple, VDirs, vdirs);
				Dictionary urls = file.GetDictionary(OptionType.Triple, Urls);
				foreach (string url in GetUrlsOfVDir(mainUrl))
					urls.Remove(url);
				file.SetDictionary(OptionType.Triple, Urls, urls);
			}
		}

		/// <summary>One entry per registered main URL, or null when there is none.</summary>
		public WebPluginInfo[] GetInstalledWebPlugins()
		{
			Dictionary vdirs = file.GetDictionary(OptionType.Triple, VDirs);
			if (vdirs.Count == 0) return null;
			var list = new List<WebPluginInfo>();
			for (int i = 0; i < vdirs.Count; i++)
				list.Add(new WebPluginInfo { Url = vdirs.Keys[i], File = vdirs.Values[i] });
			return list.ToArray();
		}

		/// <summary>The registration of a DLL file, or null.</summary>
		public WebPluginInfo GetInstalledWebPlugins(string file)
		{
			foreach (WebPluginInfo info in GetInstalledWebPlugins() ?? new WebPluginInfo[0])
				if (string.Equals(info.File, file, StringComparison.OrdinalIgnoreCase))
					return info;
			return null;
		}

		public string[] GetUrlsOfVDir(string mainUrl)
		{
			Dictionary urls = file.GetDictionary(OptionType.Triple, Urls);
			var list = new List<string>();
			foreach (string url in urls.Keys)
				if (string.Equals(MainOf(url), mainUrl, StringComparison.OrdinalIgnoreCase))
					list.Add(url);
			return list.ToArray();
		}

		/// <summary>
		/// "file.dll!Namespace.Type" registered for a URL path (no leading "/", no query), or null;
		/// mainUrl gets the main URL it is registered under. A URL below a main URL also answers for
		/// the paths under it (e.g. "email/viewatt/*/file.txt"), the longest one first.
		/// </summary>
		public string GetWebPlugin(string url, out string mainUrl)
		{
			url = url.Trim('/');
			Dictionary urls = file.GetDictionary(OptionType.Triple, Urls);
			mainUrl = null;
			int found = -1;
			for (int i = 0; i < urls.Count; i++)
				if (string.Equals(urls.Keys[i], url, StringComparison.OrdinalIgnoreCase)
					|| (urls.Keys[i].IndexOf('/') > 0 && url.StartsWith(urls.Keys[i] + "/", StringComparison.OrdinalIgnoreCase)
						&& (found < 0 || urls.Keys[i].Length > urls.Keys[found].Length)))
					found = i;
			if (found < 0) return null;
			Dictionary vdirs = file.GetDictionary(OptionType.Triple, VDirs);
			string main = MainOf(urls.Keys[found]);
			int at = vdirs.Keys.FindIndex(k => string.Equals(k, main, StringComparison.OrdinalIgnoreCase));
			mainUrl = at < 0 ? main : vdirs.Keys[at];
			return urls.Values[found];
		}

		/// <summary>
		/// URL and full type name of every direct WebApplication subclass of a DLL: the namespace
		/// lower-cased, "." as "/", "vdir" as the main URL.
		/// </summary>
		public static string[] GetUrlsFromDLL(string dllPath, string mainUrl, out string[] types)
		{
			var urls = new List<string>();
			var names = new List<string>();
			foreach (Type type in Assembly.LoadFile(Path.GetFullPath(dllPath.Replace('\\', Path.DirectorySeparatorChar))).GetTypes())
				if (type.BaseType == typeof(WebApplication))
				{
					urls.Add(type.Namespace.ToLower().Replace(".", "/").Replace("vdir", mainUrl.ToLower()));
					names.Add(type.Namespace + "." + type.Name);
				}
			types = names.ToArray();
			return urls.ToArray();
		}

		/// <summary>Registers every page of a DLL under the main URL vdirName.</summary>
		public bool RegisterDLL(string dllPath, string vdirName, out string[] urls)
		{
			urls = new string[0];
			try
			{
				string[] types;
				urls = GetUrlsFromDLL(dllPath, vdirName, out types);
				for (int i = 0; i < urls.Length; i++)
					Save(vdirName, Path.GetFileName(dllPath.Replace('\\', '/')), urls[i], types[i]);
				return urls.Length > 0;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>Re-scans a DLL and rewrites the URLs of its main URL: their number, or -1.</summary>
		public int UpdateDLL(string dllPath, string mainUrl)
		{
			try
			{
				string[] types;
				string[] urls = GetUrlsFromDLL(dllPath, mainUrl, out types);
				Remove(mainUrl);
				for (int i = 0; i < urls.Length; i++)
					Save(mainUrl, Path.GetFileName(dllPath.Replace('\\', '/')), urls[i], types[i]);
				return urls.Length;
			}
			catch
			{
				return -1;
			}
		}
	}
}
