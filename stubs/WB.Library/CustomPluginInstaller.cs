// Stand-in for the host SDK's custom plug-in installer: the install files that ship with the parts
// lie in the folder "installers" beside the host program (wbservice.exe). An install file is plain
// text, one "key=value" a line ("#" starts a comment):
//   name=<plug-in name>            description=<text>
//   mother=<plug-in DLL it runs in, e.g. webserver.dll>
//   dll=<web plug-in DLL in the domain's WebApp folder>   vdir=<main URL>   register=true|false
//   file=<source>|<target>         (repeated; source relative to the install file's folder,
//                                   target relative to the domain folder)
using System;
using System.Collections.Generic;
using System.IO;

namespace WB.Library
{
	public class SourceTarget
	{
		public string Source;
		public string Target;
	}

	public class CustomPluginInstallerInfo
	{
		public string PluginName = "";
		public string PluginDescription = "";
		/// <summary>The plug-in DLL the custom plug-in belongs to, e.g. "webserver.dll".</summary>
		public string Mother = "";
		/// <summary>The web plug-in DLL to register, and the main URL (VDir) to register it under.</summary>
		public string VDirDll = "";
		public string Name = "";
		public bool NeedToRegister;
		public SourceTarget[] SourceTarget = new SourceTarget[0];
		/// <summary>The install file it was read from.</summary>
		public string File = "";
	}

	public class CustomPluginInstaller
	{
		/// <summary>The folder of the install files, beside the host program.</summary>
		public static string InstallerFolder = Path.Combine(Path.GetDirectoryName(typeof(CustomPluginInstaller).Assembly.Location), "installers");

		public string[] GetAllInstallerFiles()
		{
			if (!Directory.Exists(InstallerFolder)) return new string[0];
			string[] files = Directory.GetFiles(InstallerFolder, "*.install");
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			return files;
		}

		public CustomPluginInstallerInfo ReadFile(string file)
		{
			var info = new CustomPluginInstallerInfo { File = Path.GetFullPath(file.Replace('\\', Path.DirectorySeparatorChar)) };
			var list = new List<SourceTarget>();
			foreach (string raw in System.IO.File.ReadAllLines(file))
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.StartsWith("#") || eq < 0) continue;
				string key = line.Substring(0, eq).Trim().ToLowerInvariant();
				string value = line.Substring(eq + 1).Trim();
				switch (key)
				{
					case "name": info.PluginName = value; break;
					case "description": info.PluginDescription = value; break;
					case "mother": info.Mother = value; break;
					case "dll": info.VDirDll = value; break;
					case "vdir": info.Name = value; break;
					case "register": info.NeedToRegister = value.ToLowerInvariant() == "true"; break;
					case "file":
						string[] parts = value.Split('|');
						list.Add(new SourceTarget { Source = parts[0].Trim(), Target = parts[1].Trim() });
						break;
				}
			}
			info.SourceTarget = list.ToArray();
			return info;
		}

		/// <summary>Copies the file at the index of the info's SourceTarget into the domain folder, replacing what is there.</summary>
		public void Install(int index, CustomPluginInstallerInfo info, string domain)
		{
			SourceTarget st = info.SourceTarget[index];
			// The install files name their paths with "\\"; the folder to create is taken from the path with the system's separator.
			string source = Path.Combine(Path.GetDirectoryName(info.File), st.Source.Replace('\\', Path.DirectorySeparatorChar));
			string target = (DomainUtility.GetDomainPath(domain) + "\\" + st.Target).Replace('\\', Path.DirectorySeparatorChar);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			System.IO.File.Copy(source, target, true);
		}
	}
}
