// Stand-in for the host service (wbservice.exe): reads the settings file, loads the plug-ins of
// each domain, drives their life cycle, serves their TCP channels and the Management and Audit
// calls, and runs the console commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using WB.Library;
using WB.Library.Service;

namespace WBService
{
	public class Host
	{
		public const int ChannelNumber = 64;

		private readonly string settingsFile;
		private readonly object sync = new object();
		private readonly List<string> domains = new List<string>();
		private readonly List<PluginServer> running = new List<PluginServer>();
		private readonly List<WBPluginBase> registered = new List<WBPluginBase>();
		/// <summary>The handlers of Management.User.UserAccountCreated of all plug-ins.</summary>
		internal UserAccountCreatedEventHandler AccountCreated;
		private static readonly object auditSync = new object();
		private bool stopped;
		// One window thread for the whole process, whichever host opens the window.
		private static readonly BlockingCollection<Action> windows = new BlockingCollection<Action>();
		private static Thread windowThread;
		// Set while an install script runs: the settings it builds and the plug-ins it installed.
		private ModuleSettings scriptSettings;
		private List<PluginServer> scriptInstalled;

		public Host(string settingsFile)
		{
			this.settingsFile = Path.GetFullPath(settingsFile);
		}

		public IEnumerable<WBPluginBase> Plugins
		{
			get { lock (sync) return running.Select(s => s.Plugin).ToList(); }
		}

		public IEnumerable<string> Domains
		{
			get { lock (sync) return domains.ToList(); }
		}

		/// <summary>Reads the settings file and installs (once), initializes, registers and starts every plug-in.</summary>
		public void Start()
		{
			string root = "data";
			var plugins = new List<string[]>();
			string section = null;
			foreach (string raw in File.ReadAllLines(settingsFile))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line.StartsWith("[domain ") && line.EndsWith("]"))
				{
					section = line.Substring(8, line.Length - 9).Trim();
					domains.Add(section);
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq < 0) continue;
				string key = line.Substring(0, eq).Trim().ToLowerInvariant();
				string value = line.Substring(eq + 1).Trim();
				if (key == "root") root = value;
				else if (key == "plugin" && section != null) plugins.Add(new[] { section, value });
			}
			DomainUtility.DataRoot = Path.GetFullPath(root);
			Directory.CreateDirectory(DomainUtility.DataRoot);
			foreach (string domain in domains)
				Directory.CreateDirectory(DomainUtility.GetDomainPath(domain));

			foreach (string[] p in plugins)
			{
				string[] words = p[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				string[] dll = words[0].Split('!');
				// After the DLL: "ip port" pairs, then what an install script set (key=KEY..., connections=N).
				var ms = new ModuleSettings();
				var ipPort = new List<string>();
				foreach (string word in words.Skip(1))
				{
					if (word.StartsWith("key=")) ms.SettingsManager.AddKey(word.Substring(4));
					else if (word.StartsWith("connections=")) ms.Connections = int.Parse(word.Substring(12));
					else ipPort.Add(word);
				}
				for (int i = 0; i + 1 < ipPort.Count; i += 2)
					ms.SettingsManager.AddIP(ipPort[i] + ":" + ipPort[i + 1]);
				try
				{
					PluginServer s = Load(p[0], Path.GetFullPath(dll[0]), dll.Length > 1 ? dll[1] : null, p[1]);
					s.Plugin.Settings = ms;
					Prepare(s);
					Run(s, ms.SettingsManager.IPs);
				}
				catch (Exception e)
				{
					Console.WriteLine(p[0] + ": cannot load " + words[0] + ": " + e.Message);
					WriteAudit("Error", null, 0, "wbservice.exe", "Cannot load " + words[0], e.ToString());
				}
			}
			foreach (PluginServer s in running.ToList())
				s.RaiseDomainLoaded();
		}

		/// <summary>Calls OnStop of every plug-in and closes what they left open.</summary>
		public void Stop()
		{
			List<PluginServer> list;
			lock (sync)
			{
				if (stopped) return;
				stopped = true;
				list = running.ToList();
			}
			for (int i = list.Count - 1; i >= 0; i--)
			{
				PluginServer s = list[i];
				Call(s, "OnStop", () => s.Plugin.OnStop());
				s.Close();
			}
			lock (sync)
			{
				running.Clear();
				registered.Clear();
			}
		}

		/// <summary>Runs one console command and returns its result text.</summary>
		public string Execute(string commandLine)
		{
			string[] words = commandLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return "";
			string command = words[0].ToLowerInvariant();
			try
			{
				switch (command)
				{
					case "quit":
						Stop();
						return "stopped";
					case "script":
						if (words.Length != 3) return "usage: script FILE DOMAIN";
						return RunScript(words[1], words[2]);
					case "webcopy":
						if (words.Length != 3) return "usage: webcopy FILE DOMAIN";
						return WebCopy(words[1], words[2]);
					case "webregister":
						if (words.Length != 4) return "usage: webregister DLL MAINURL DOMAIN";
						return WebRegister(words[1], words[2], words[3]);
					case "webunregister":
						if (words.Length != 3) return "usage: webunregister MAINURL DOMAIN";
						return WebUnregister(words[1], words[2]);
					case "about":
					case "setting":
					case "uninstall":
					case "restart":
						if (words.Length < 2) return "usage: " + command + " PLUGIN [DOMAIN]";
						string domain = Domains.FirstOrDefault();
						int end = words.Length;
						if (words.Length > 2 && Serves(words[words.Length - 1]))
						{
							domain = words[words.Length - 1];
							end--;
						}
						string name = string.Join(" ", words, 1, end - 1);
						PluginServer s = Find(name, domain);
						if (s == null) return "no plug-in '" + name + "' in " + domain;
						if (command == "uninstall") return Uninstall(s);
						if (command == "restart") return Call(s, "OnRestart", () => s.Plugin.OnRestart()) ? "restarted " + s.Name + " (" + s.Domain + ")" : "restart failed";
						WB.Service.Session.Domain = s.Domain;
						if (command == "about") windows.Add(() => Call(s, "OnAbout", () => s.Plugin.OnAbout()));
						else windows.Add(() => Call(s, "OnSetting", () => s.Plugin.OnSetting()));
						StartWindowThread();
						return "showing the " + command + " window of " + s.Name + " (" + s.Domain + ")";
				}
			}
			catch (Exception e)
			{
				return "error: " + e.Message;
			}
			return "commands: about PLUGIN [DOMAIN], setting PLUGIN [DOMAIN], uninstall PLUGIN [DOMAIN], restart PLUGIN [DOMAIN], script FILE DOMAIN, webcopy FILE DOMAIN, webregister DLL MAINURL DOMAIN, webunregister MAINURL DOMAIN, quit";
		}

		// The windows of the about and setting commands are shown one after another on one STA
		// thread: a window shown with ShowDialog runs its own message loop there, so the console
		// keeps reading commands, and Mono's drawing libraries are not used from two threads at once.
		private static void StartWindowThread()
		{
			lock (windows)
			{
				if (windowThread != null) return;
				windowThread = new Thread(PumpWindows);
				windowThread.SetApartmentState(ApartmentState.STA);
				windowThread.IsBackground = true;
				windowThread.Start();
			}
		}

		// The window thread: shows the queued windows and keeps the messages going between them, both
		// for a window shown with Show (the web server's settings window) and for taking a closed one off the screen.
		private static void PumpWindows()
		{
			bool display = true;
			while (true)
			{
				Action show;
				if (windows.TryTake(out show, 20)) show();
				else if (display)
				{
					// Without a display there is nothing to pump: each window's own call fails and says so.
					try { System.Windows.Forms.Application.DoEvents(); }
					catch (TypeInitializationException) { display = false; }
				}
			}
		}

		public bool Serves(string domain)
		{
			lock (sync) return domains.Any(d => string.Equals(d, domain, StringComparison.OrdinalIgnoreCase));
		}

		private PluginServer Find(string name, string domain)
		{
			lock (sync)
				return running.FirstOrDefault(s => string.Equals(s.Domain, domain, StringComparison.OrdinalIgnoreCase) &&
					(string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) ||
					string.Equals(Path.GetFileName(s.Dll), name, StringComparison.OrdinalIgnoreCase) ||
					string.Equals(Path.GetFileNameWithoutExtension(s.Dll), name, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>Creates the plug-in of a DLL with its own host object and session, and adds it to the running set.</summary>
		private PluginServer Load(string domain, string dll, string typeName, string line)
		{
			Assembly asm = Assembly.LoadFrom(dll);
			Type type = string.IsNullOrEmpty(typeName)
				? asm.GetTypes().First(t => t.IsPublic && !t.IsAbstract && t.IsSubclassOf(typeof(WBPluginBase)))
				: asm.GetType(typeName, true);
			var plugin = (WBPluginBase)Activator.CreateInstance(type);
			var server = new PluginServer(this, domain, plugin, dll, line);
			plugin.Session = new Session { ID = Guid.NewGuid().ToString(), Domain = domain };
			plugin.WB = server;
			lock (sync) running.Add(server);
			return server;
		}

		/// <summary>OnInstall the first time the plug-in is met in its domain, then OnInitialize.</summary>
		private void Prepare(PluginServer s)
		{
			string record = DomainUtility.GetDomainPath(s.Domain) + "\\installed.txt";
			bool installed = File.Exists(record) &&
				File.ReadAllLines(record).Any(l => string.Equals(l.Trim(), s.Name, StringComparison.OrdinalIgnoreCase));
			if (!installed && Call(s, "OnInstall", () => s.Plugin.OnInstall(s.Domain)))
				File.AppendAllText(record, s.Name + Environment.NewLine);
			Call(s, "OnInitialize", () => s.Plugin.OnInitialize());
		}

		/// <summary>OnRegister for each "ip:port", then OnStart.</summary>
		private void Run(PluginServer s, IEnumerable<string> ipPorts)
		{
			var ports = new List<string>();
			foreach (string ipPort in ipPorts)
			{
				int colon = ipPort.LastIndexOf(':');
				string ip = ipPort.Substring(0, colon);
				int port = int.Parse(ipPort.Substring(colon + 1));
				if (Call(s, "OnRegister", () => s.Plugin.OnRegister(ip, port))) ports.Add(ipPort);
			}
			bool started = Call(s, "OnStart", () => s.Plugin.OnStart());
			Console.WriteLine(s.Domain + ": " + s.Name + " (" + Path.GetFileName(s.Dll) + ") " +
				(started ? "started" : "failed to start") + (ports.Count > 0 ? " on " + string.Join(", ", ports) : ""));
		}

		/// <summary>Calls a plug-in method; false when it fails or throws (written to the audit log).</summary>
		internal bool Call(PluginServer s, string method, Func<MethodState> call)
		{
			try
			{
				MethodState state = call();
				if (state != MethodState.Success)
					Console.WriteLine(s.Domain + ": " + s.Name + " " + method + ": " + state);
				return state == MethodState.Success;
			}
			catch (Exception e)
			{
				Console.WriteLine(s.Domain + ": " + s.Name + " " + method + " threw " + e.GetType().Name + ": " + e.Message);
				WriteAudit("Error", s.Name, 0, "wbservice.exe", method + " threw", e.ToString());
				return false;
			}
		}

		/// <summary>Runs an install script through 004, then registers and starts what it installed with the settings it built.</summary>
		private string RunScript(string file, string domain)
		{
			string[] lines = File.ReadAllLines(file);
			var installer = new OBDATEC.Console.Library.PluginInstaller(domain, new PluginServer(this, domain, null, null, null));
			ModuleSettings ms = new ModuleSettings();
			scriptSettings = ms;
			scriptInstalled = new List<PluginServer>();
			string result = "script done";
			try
			{
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].Trim().Length == 0) continue;
					try
					{
						installer.ExecCommand(lines[i].Trim(), ref ms);
					}
					catch (Exception e)
					{
						result = "script stopped at line " + (i + 1) + ": " + e.Message;
						break;
					}
				}
				foreach (PluginServer s in scriptInstalled)
				{
					s.Plugin.Settings = ms;
					Run(s, ms.SettingsManager.IPs);
					AddSettingsLine(s);
				}
				return result + ", installed: " + string.Join(", ", scriptInstalled.Select(s => s.Name));
			}
			finally
			{
				scriptSettings = null;
				scriptInstalled = null;
			}
		}

		/// <summary>The custom plug-in installer's copy step (frmWizardInstaller): copies the files an install file names into the domain.</summary>
		private string WebCopy(string file, string domain)
		{
			var installer = new CustomPluginInstaller();
			if (!File.Exists(file)) file = Path.Combine(CustomPluginInstaller.InstallerFolder, file);
			CustomPluginInstallerInfo info = installer.ReadFile(file);
			for (int i = 0; i < info.SourceTarget.Length; i++)
				installer.Install(i, info, domain);
			return "copied " + info.SourceTarget.Length + " files of " + info.PluginName + " to " + domain;
		}

		/// <summary>The Web Plugin Manager's register step (frmInstall): registers the URLs of a DLL of the
		/// domain's WebApp folder under a main URL, then tells the DLL's WebApplicationGlobal.</summary>
		private string WebRegister(string dll, string mainUrl, string domain)
		{
			string path = DomainUtility.GetDomainPath(domain) + "\\WebApp\\" + dll;
			if (!File.Exists(path)) return "no " + dll + " in the WebApp folder of " + domain;
			string[] urls;
			if (!new WB.Library.Web.VDirConfigurationFile(domain).RegisterDLL(path, mainUrl, out urls))
				return "could not register " + dll + " in " + domain;
			WB.Library.Web.WebApplicationGlobal global = WebPluginGlobal(path, dll);
			if (global != null) global.WebPluginRegistered(domain);
			return "registered " + dll + " in " + domain + ": " + string.Join(" ", urls.Select(u => "/" + u));
		}

		/// <summary>The Web Plugin Manager's un-register step: tells the DLL's WebApplicationGlobal, then removes the URLs of the main URL.</summary>
		private string WebUnregister(string mainUrl, string domain)
		{
			var config = new WB.Library.Web.VDirConfigurationFile(domain);
			WB.Library.Web.WebPluginInfo info = (config.GetInstalledWebPlugins() ?? new WB.Library.Web.WebPluginInfo[0])
				.FirstOrDefault(p => string.Equals(p.Url, mainUrl, StringComparison.OrdinalIgnoreCase));
			if (info == null) return "no web plug-in under /" + mainUrl + " in " + domain;
			string path = DomainUtility.GetDomainPath(domain) + "\\WebApp\\" + info.File;
			WB.Library.Web.WebApplicationGlobal global = File.Exists(path) ? WebPluginGlobal(path, info.File) : null;
			if (global != null) global.WebPluginUnregistered(domain);
			config.Remove(info.Url);
			return "unregistered " + info.File + " from /" + info.Url + " in " + domain;
		}

		// The first type of the DLL deriving directly from WebApplicationGlobal, with its ApplicationFile set, or null.
		private static WB.Library.Web.WebApplicationGlobal WebPluginGlobal(string path, string file)
		{
			Type t = Assembly.LoadFile(path).GetTypes().FirstOrDefault(x => x.BaseType == typeof(WB.Library.Web.WebApplicationGlobal));
			if (t == null) return null;
			var global = (WB.Library.Web.WebApplicationGlobal)Activator.CreateInstance(t);
			global.ApplicationFile = file;
			return global;
		}

		/// <summary>IModuleManagement.InstallPlugin: loads, installs and initializes the plug-in in the domain, then starts it (at the end of a running script).</summary>
		internal bool InstallPlugin(string domain, string file, string type, string name)
		{
			try
			{
				string dll = Path.IsPathRooted(file) ? file : Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), file);
				lock (sync)
				{
					if (running.Any(r => string.Equals(r.Domain, domain, StringComparison.OrdinalIgnoreCase) && r.Plugin.GetType().FullName == type))
						return false;
					if (!Serves(domain)) domains.Add(domain);
				}
				Directory.CreateDirectory(DomainUtility.GetDomainPath(domain));
				PluginServer s = Load(domain, dll, type, dll + "!" + type);
				if (scriptSettings != null) s.Plugin.Settings = scriptSettings;
				Prepare(s);
				if (scriptInstalled != null)
				{
					scriptInstalled.Add(s);
					return true;
				}
				Run(s, s.Plugin.Settings.SettingsManager.IPs);
				AddSettingsLine(s);
				return true;
			}
			catch (Exception e)
			{
				WriteAudit("Error", null, 0, "wbservice.exe", "Cannot install " + file, e.ToString());
				return false;
			}
		}

		private string Uninstall(PluginServer s)
		{
			Call(s, "OnStop", () => s.Plugin.OnStop());
			Call(s, "OnUninstall", () => s.Plugin.OnUninstall(s.Domain));
			s.Close();
			lock (sync)
			{
				running.Remove(s);
				registered.Remove(s.Plugin);
			}
			string record = DomainUtility.GetDomainPath(s.Domain) + "\\installed.txt";
			if (File.Exists(record))
				File.WriteAllLines(record, File.ReadAllLines(record).Where(l => !string.Equals(l.Trim(), s.Name, StringComparison.OrdinalIgnoreCase)));
			RemoveSettingsLine(s.Domain, s.Line);
			return "uninstalled " + s.Name + " from " + s.Domain;
		}

		// Index of the line after the last non-empty line of a domain section, or -1 without one.
		private static int SectionEnd(List<string> lines, string domain)
		{
			int at = lines.FindIndex(l => string.Equals(l.Trim(), "[domain " + domain + "]", StringComparison.OrdinalIgnoreCase));
			if (at < 0) return -1;
			int last = at;
			for (int i = at + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
				if (lines[i].Trim().Length > 0) last = i;
			return last + 1;
		}

		// Writes the settings line of an installed plug-in: its DLL and type, its "ip port" pairs and what
		// its install script set that is read later (account keys, connections), as Start reads them.
		private void AddSettingsLine(PluginServer s)
		{
			ModuleSettings ms = s.Plugin.Settings;
			string value = string.Join(" ", new[] { s.Line }
				.Concat(ms.SettingsManager.IPs.Select(a => a.Replace(':', ' ')))
				.Concat(ms.SettingsManager.Keys.Select(k => "key=" + k))
				.Concat(ms.Connections != new ModuleSettings().Connections ? new[] { "connections=" + ms.Connections } : new string[0]));
			s.Line = value;
			lock (sync)
			{
				var lines = File.ReadAllLines(settingsFile).ToList();
				int at = SectionEnd(lines, s.Domain);
				if (at < 0)
				{
					if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0) lines.Add("");
					lines.Add("[domain " + s.Domain + "]");
					lines.Add("plugin=" + value.Trim());
				}
				else
					lines.Insert(at, "plugin=" + value.Trim());
				File.WriteAllLines(settingsFile, lines);
			}
		}

		private void RemoveSettingsLine(string domain, string value)
		{
			lock (sync)
			{
				var lines = File.ReadAllLines(settingsFile).ToList();
				int end = SectionEnd(lines, domain);
				for (int i = end - 1; i >= 0 && !lines[i].Trim().StartsWith("["); i--)
				{
					if (lines[i].Trim() == "plugin=" + value.Trim())
					{
						lines.RemoveAt(i);
						File.WriteAllLines(settingsFile, lines);
						return;
					}
				}
			}
		}

		internal PluginServer ServerOf(WBPluginBase plugin)
		{
			lock (sync) return running.FirstOrDefault(s => s.Plugin == plugin);
		}

		internal PluginServer ServerOf(string sessionId)
		{
			lock (sync) return running.FirstOrDefault(s => s.Plugin.Session.ID == sessionId);
		}

		internal void Register(WBPluginBase plugin)
		{
			lock (sync) if (!registered.Contains(plugin)) registered.Add(plugin);
		}

		internal void Unregister(WBPluginBase plugin)
		{
			lock (sync) registered.Remove(plugin);
		}

		internal object Registered(string name, Session session)
		{
			lock (sync)
				return registered.FirstOrDefault(p => string.Equals(p.Info.Name, name, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(p.Session.Domain, session.Domain, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Appends one line to audit.log in the data root.</summary>
		internal static void WriteAudit(string kind, string plugin, int code, string module, string title, string detail)
		{
			string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), kind, plugin ?? "", code.ToString(),
				module ?? "", title ?? "", detail ?? "").Replace("\r", "").Replace("\n", " | ");
			lock (auditSync)
				File.AppendAllText(DomainUtility.DataRoot + "\\audit.log", line + Environment.NewLine);
		}
	}

	/// <summary>The host object one plug-in sees: its listeners and channels, and the Management and Audit calls.</summary>
	public class PluginServer : IWBServer, IManagement, IModuleManagement, IUserManagement, IReminder, IAudit, IDomainManagement
	{
		private readonly Host host;
		private readonly List<TcpListener> created = new List<TcpListener>();
		private readonly List<TcpListener> listening = new List<TcpListener>();
		private readonly ServerChannel[] channels = new ServerChannel[Host.ChannelNumber];
		private readonly List<Thread> readers = new List<Thread>();
		private readonly Dictionary<EventHandler, Timer> reminders = new Dictionary<EventHandler, Timer>();

		public PluginServer(Host host, string domain, WBPluginBase plugin, string dll, string line)
		{
			this.host = host;
			Domain = domain;
			Plugin = plugin;
			Dll = dll;
			Line = line;
		}

		public string Domain { get; }
		public WBPluginBase Plugin { get; }
		public string Dll { get; }
		/// <summary>The plug-in's value in the settings file (after "plugin=").</summary>
		public string Line { get; set; }
		public string Name
		{
			get { return Plugin == null ? "" : string.IsNullOrEmpty(Plugin.Info.Name) ? Plugin.GetType().FullName : Plugin.Info.Name; }
		}

		public int ChannelNumber { get { return Host.ChannelNumber; } }
		public IManagement Management { get { return this; } }
		public IAudit Audit { get { return this; } }
		public IModuleManagement Module { get { return this; } }
		public IUserManagement User { get { return this; } }
		public IReminder Reminder { get { return this; } }
		IDomainManagement IManagement.Domain { get { return this; } }

		public event DataArrivedEventHandler ByteArrived;
		public event ClientConnectedEventHandler ClientConnected;
		public event ChannelResetedEventHandler ChannelReseted;

		// Module

		public bool CreateServer(string ip, int port, WBPluginBase plugin)
		{
			PluginServer owner = host.ServerOf(plugin) ?? this;
			var listener = new TcpListener(IPAddress.Parse(ip), port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			lock (owner.created) owner.created.Add(listener);
			return true;
		}

		public bool StartServer(string sessionId)
		{
			PluginServer owner = host.ServerOf(sessionId);
			if (owner == null) return false;
			bool ok = true;
			lock (owner.created)
			{
				foreach (TcpListener listener in owner.created)
				{
					try
					{
						listener.Start();
					}
					catch (Exception e)
					{
						Host.WriteAudit("Error", owner.Name, 0, "wbservice.exe", "Cannot listen on " + listener.LocalEndpoint, e.Message);
						ok = false;
						continue;
					}
					owner.listening.Add(listener);
					new Thread(() => owner.Accept(listener)) { IsBackground = true }.Start();
				}
				owner.created.Clear();
			}
			return ok;
		}

		public bool StopServer(string sessionId)
		{
			PluginServer owner = host.ServerOf(sessionId);
			if (owner == null) return false;
			owner.StopListening();
			return true;
		}

		public void RegisterPluginEvent(WBPluginBase plugin) { host.Register(plugin); }

		public void UnregisterPluginEvent(WBPluginBase plugin) { host.Unregister(plugin); }

		public object GetRegisteredEvent(string pluginName, Session session) { return host.Registered(pluginName, session); }

		public bool InstallPlugin(string domain, string file, string type, string name) { return host.InstallPlugin(domain, file, type, name); }

		// User

		public bool AuthUser(int mode, string user, string password, string domain)
		{
			if (mode == 0) return host.Serves(domain);
			UserAccount account = new Accounting(domain).GetUser(user);
			if (mode == 1) return account != null;
			return account != null && account.Password == password;
		}

		/// <summary>Adds the account, then raises UserAccountCreated on every plug-in's host object.</summary>
		public bool SignUp(UserAccount account, string domain)
		{
			if (!new Accounting(domain).AddUser(account)) return false;
			Raise("UserAccountCreated", () => host.AccountCreated?.Invoke(new UserAccountCreatedEventArgs(account.UserID, domain)));
			return true;
		}

		public event UserAccountCreatedEventHandler UserAccountCreated
		{
			add { lock (host) host.AccountCreated += value; }
			remove { lock (host) host.AccountCreated -= value; }
		}

		public bool HasKey(string userId, string domain, string key, CheckUserKey check)
		{
			return new Accounting(domain).HasKey(key, userId);
		}

		/// <summary>One user signed in through a plug-in, on the channel of the sign-in.</summary>
		public class SignedInUser
		{
			public string UserID, Domain, PluginName;
			public DateTime Time;
			public ServerChannel Channel;
		}

		// The channel whose events the current thread raises (each channel has its reader thread).
		[ThreadStatic]
		private static ServerChannel current;

		/// <summary>The users signed in through any plug-in of the process, in sign-in order.</summary>
		public static readonly List<SignedInUser> SignedIn = new List<SignedInUser>();

		public void SignIn(string userId, string domain, string pluginName)
		{
			lock (SignedIn)
			{
				// Signing in again through the plug-in replaces a record whose connection has closed (a web log-in).
				SignedIn.RemoveAll(u => string.Equals(u.UserID, userId, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase) && u.PluginName == pluginName && (u.Channel == null || u.Channel.IsReset));
				SignedIn.Add(new SignedInUser { UserID = userId, Domain = domain, PluginName = pluginName, Time = DateTime.Now, Channel = current });
			}
		}

		/// <summary>Removes one record of the user's sign-in through the plug-in.</summary>
		public void SignOut(string userId, string domain, string pluginName)
		{
			lock (SignedIn)
			{
				int at = SignedIn.FindIndex(u => string.Equals(u.UserID, userId, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase) && u.PluginName == pluginName);
				if (at >= 0) SignedIn.RemoveAt(at);
			}
		}

		/// <summary>The user exists and, when the plug-in was set up with account keys, holds one of them.</summary>
		public bool HasAccess(WBPluginBase plugin, string userId, string domain)
		{
			Accounting accounting = new Accounting(domain);
			if (!accounting.IsUserExist(userId)) return false;
			List<string> keys = plugin.Settings.SettingsManager.Keys;
			return keys.Count == 0 || keys.Any(k => accounting.HasKey(k, userId));
		}

		// Domain

		public event EventHandler DomainLoaded;

		public bool IsDomainExist(string domain) { return host.Serves(domain); }

		/// <summary>The host stand-in keeps no aliases: whether it serves the domain.</summary>
		public bool IsLocalDomainOrAlias(string domain) { return host.Serves(domain); }

		public object AllDomains { get { return new DomainCollection(host.Domains, Onlines); } }

		/// <summary>The users signed in to a domain, as Domain.Onlines lists them.</summary>
		private static OnlineUserCollection Onlines(string domain)
		{
			var list = new OnlineUserCollection();
			lock (SignedIn)
				foreach (SignedInUser u in SignedIn)
					if (string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase))
						list.Add(new OnlineUser { UserID = u.UserID, User = new Accounting(domain).GetUser(u.UserID), Place = u.PluginName, SingOnTime = u.Time, Channel = u.Channel });
			return list;
		}

		internal void RaiseDomainLoaded()
		{
			Raise("DomainLoaded", () => DomainLoaded?.Invoke(Domain, EventArgs.Empty));
		}

		// Reminder

		public void RegisterReminder(EventHandler handler, int seconds, bool runNow, bool repeat)
		{
			UnregisterReminder(handler);
			var timer = new Timer(state =>
			{
				try
				{
					handler(Plugin, EventArgs.Empty);
				}
				catch (Exception e)
				{
					Host.WriteAudit("Error", Name, 0, "wbservice.exe", "Reminder threw", e.ToString());
				}
			}, null, runNow ? 0 : seconds * 1000, repeat ? seconds * 1000 : Timeout.Infinite);
			lock (reminders) reminders[handler] = timer;
		}

		public void UnregisterReminder(EventHandler handler)
		{
			lock (reminders)
			{
				Timer timer;
				if (reminders.TryGetValue(handler, out timer)) timer.Dispose();
				reminders.Remove(handler);
			}
		}

		// Audit

		public void WriteInformation(object plugin, int code, string module, string title, string detail)
		{
			Host.WriteAudit("Information", NameOf(plugin), code, module, title, detail);
		}

		public void WriteError(object plugin, int code, string module, string title, string detail)
		{
			Host.WriteAudit("Error", NameOf(plugin), code, module, title, detail);
		}

		public void WriteError(int code, string module, string title, string detail)
		{
			Host.WriteAudit("Error", null, code, module, title, detail);
		}

		private static string NameOf(object plugin)
		{
			var p = plugin as WBPluginBase;
			return p != null ? p.Info.Name : plugin == null ? null : plugin.ToString();
		}

		// Channels

		private void Accept(TcpListener listener)
		{
			while (true)
			{
				Socket socket;
				try
				{
					socket = listener.AcceptSocket();
				}
				catch
				{
					return;
				}
				ServerChannel channel = null;
				lock (channels)
				{
					int index = Array.IndexOf(channels, null);
					if (index >= 0) channels[index] = channel = new ServerChannel(index, socket, Domain);
				}
				if (channel == null)
				{
					socket.Close();
					continue;
				}
				var reader = new Thread(() => Read(channel, socket)) { IsBackground = true };
				lock (readers)
				{
					readers.RemoveAll(t => !t.IsAlive);
					readers.Add(reader);
				}
				reader.Start();
			}
		}

		private void Read(ServerChannel channel, Socket socket)
		{
			current = channel;
			Raise("ClientConnected", () => ClientConnected?.Invoke(channel));
			byte[] buffer = new byte[8192];
			while (!channel.IsReset)
			{
				int n = channel.Receive(buffer);
				if (n <= 0) break;
				byte[] data = new byte[n];
				Array.Copy(buffer, data, n);
				Raise("ByteArrived", () => ByteArrived?.Invoke(channel, new DataArrivedEventArgs(data)));
			}
			channel.ResetChannel();
			Raise("ChannelReseted", () => ChannelReseted?.Invoke(channel));
			lock (channels) channels[channel.Index] = null;
		}

		private void Raise(string name, Action raise)
		{
			try
			{
				raise();
			}
			catch (Exception e)
			{
				Host.WriteAudit("Error", Name, 0, "wbservice.exe", name + " handler threw", e.ToString());
			}
		}

		/// <summary>Closes the listeners and connections and waits a little for the readers to finish.</summary>
		private void StopListening()
		{
			lock (created)
			{
				foreach (TcpListener listener in listening.Concat(created))
					listener.Stop();
				listening.Clear();
				created.Clear();
			}
			lock (channels)
				foreach (ServerChannel channel in channels)
					if (channel != null) channel.ResetChannel();
			List<Thread> list;
			lock (readers) list = readers.ToList();
			foreach (Thread t in list)
				if (t != Thread.CurrentThread) t.Join(2000);
		}

		/// <summary>Closes everything the plug-in left open: listeners, connections and reminders.</summary>
		internal void Close()
		{
			StopListening();
			lock (reminders)
			{
				foreach (Timer timer in reminders.Values) timer.Dispose();
				reminders.Clear();
			}
		}
	}
}
