// Stand-in for the host SDK's plug-in contract: the base class every plug-in derives from, the
// host interface handed to it, and the TCP channel the host gives each connection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace WB.Library.Service
{
	public enum MethodState { Success, Failure }

	public class PluginInfo
	{
		public string Name, Title, Version, Description, Company, Copyright, Developer, Configuration;
	}

	public class Session
	{
		public string ID { get; set; }
		public string Domain { get; set; }
	}

	public abstract class WBPluginBase
	{
		public PluginInfo Info { get; } = new PluginInfo();
		public Session Session { get; set; } = new Session();
		public IWBServer WB { get; set; }
		public ModuleSettings Settings { get; set; } = new ModuleSettings();
		public List<int> Ports { get; } = new List<int>();
		public List<string> Dependencies { get; } = new List<string>();

		public void AddPort(int port) { if (!Ports.Contains(port)) Ports.Add(port); }

		public void AddDependency(string dll) { Dependencies.Add(dll); }

		public byte[] GetResource(Assembly asm, string name)
		{
			return global::WB.Utility.HelperUtility.GetResource(asm, name);
		}

		/// <summary>Writes a config file into the domain's folder.</summary>
		public bool InstallConfig(string file, byte[] data, string domain)
		{
			if (data == null) return false;
			string path = DomainUtility.GetDomainPath(domain);
			Directory.CreateDirectory(path);
			File.WriteAllBytes(path + "\\" + file, data);
			return true;
		}

		public virtual MethodState OnInstall(string domain) { return MethodState.Success; }
		public virtual MethodState OnUninstall(string domain) { return MethodState.Success; }
		public virtual MethodState OnInitialize() { return MethodState.Success; }
		public virtual MethodState OnRegister(string ip, int port) { return MethodState.Success; }
		public virtual MethodState OnStart() { return MethodState.Success; }
		public virtual MethodState OnStop() { return MethodState.Success; }
		public virtual MethodState OnAbout() { return MethodState.Success; }
		public virtual MethodState OnSetting() { return MethodState.Success; }
		public virtual MethodState OnRestart() { return MethodState.Success; }
		public virtual MethodState OnUpdate() { return MethodState.Success; }
		public virtual MethodState OnTerminate() { return MethodState.Success; }
	}

	public class ServerName
	{
		public string Domain { get; set; }
	}

	/// <summary>One accepted TCP connection; the host reads it and raises the channel events.</summary>
	public class ServerChannel
	{
		private readonly Socket socket;
		private int reset;

		public ServerChannel(int index, Socket socket, string domain)
		{
			Index = index;
			this.socket = socket;
			ServerName = new ServerName { Domain = domain };
			var ep = socket.RemoteEndPoint as System.Net.IPEndPoint;
			ClientIP = ep == null ? "" : ep.Address.ToString();
		}

		public int Index { get; }
		public string ClientIP { get; }
		public ServerName ServerName { get; }
		public bool Blocking { get { return socket.Blocking; } set { socket.Blocking = value; } }
		public bool DataAvailable { get { try { return socket.Available > 0; } catch { return false; } } }
		public bool IsReset { get { return reset != 0; } }

		/// <summary>Bytes sent to and received from the client so far.</summary>
		public long TotalBytesSent { get; private set; }
		public long TotalBytesReceived { get; private set; }

		public bool Send(byte[] data)
		{
			try
			{
				lock (socket) TotalBytesSent += socket.Send(data);
				return true;
			}
			catch { return false; }
		}

		public bool Send(string text) { return Send(Encoding.ASCII.GetBytes(text)); }

		/// <summary>Reads what the client sends next, waiting for it; 0 once closed.</summary>
		public int Receive(byte[] buffer)
		{
			try
			{
				int n = socket.Receive(buffer);
				TotalBytesReceived += n;
				return n;
			}
			catch { return 0; }
		}

		/// <summary>Closes the connection; the host then raises ChannelReseted once.</summary>
		public void ResetChannel()
		{
			if (System.Threading.Interlocked.Exchange(ref reset, 1) != 0) return;
			try { socket.Shutdown(SocketShutdown.Both); } catch { }
			try { socket.Close(); } catch { }
		}
	}

	public class DataArrivedEventArgs : EventArgs
	{
		public DataArrivedEventArgs(byte[] data) { ByteArrived = data; }
		public byte[] ByteArrived { get; }
	}

	public delegate void DataArrivedEventHandler(ServerChannel sender, DataArrivedEventArgs e);
	public delegate void ClientConnectedEventHandler(ServerChannel sender);
	public delegate void ChannelResetedEventHandler(ServerChannel sender);

	public interface IManagement
	{
		IModuleManagement Module { get; }
		IUserManagement User { get; }
		IReminder Reminder { get; }
		IDomainManagement Domain { get; }
	}

	public interface IDomainManagement
	{
		/// <summary>Raised once a domain's plug-ins are started; the sender is the domain name.</summary>
		event EventHandler DomainLoaded;
		bool IsDomainExist(string domain);
		bool IsLocalDomainOrAlias(string domain);
		/// <summary>A DomainCollection of the served domains.</summary>
		object AllDomains { get; }
	}

	public interface IModuleManagement
	{
		bool CreateServer(string ip, int port, WBPluginBase plugin);
		bool StartServer(string sessionId);
		bool StopServer(string sessionId);
		void RegisterPluginEvent(WBPluginBase plugin);
		void UnregisterPluginEvent(WBPluginBase plugin);
		object GetRegisteredEvent(string pluginName, Session session);
		bool InstallPlugin(string domain, string file, string type, string name);
	}

	public interface IUserManagement
	{
		bool AuthUser(int mode, string user, string password, string domain);
		bool SignUp(UserAccount account, string domain);
		/// <summary>Records that the user signed in through the plug-in; SignOut removes the record.</summary>
		void SignIn(string userId, string domain, string pluginName);
		void SignOut(string userId, string domain, string pluginName);
		/// <summary>Whether the user exists and holds one of the plug-in's account keys, if it has any.</summary>
		bool HasAccess(WBPluginBase plugin, string userId, string domain);
		/// <summary>Whether the user holds the key (Accounting.HasKey).</summary>
		bool HasKey(string userId, string domain, string key, CheckUserKey check);
		/// <summary>Raised by SignUp once the account is stored.</summary>
		event UserAccountCreatedEventHandler UserAccountCreated;
	}

	public class UserAccountCreatedEventArgs : EventArgs
	{
		public UserAccountCreatedEventArgs(string userId, string domain) { UserID = userId; Domain = domain; }
		public string UserID { get; private set; }
		public string Domain { get; private set; }
	}

	public delegate void UserAccountCreatedEventHandler(UserAccountCreatedEventArgs e);

	public interface IReminder
	{
		void RegisterReminder(EventHandler handler, int seconds, bool runNow, bool repeat);
		void UnregisterReminder(EventHandler handler);
	}

	public interface IAudit
	{
		void WriteInformation(object plugin, int code, string module, string title, string detail);
		void WriteError(object plugin, int code, string module, string title, string detail);
		void WriteError(int code, string module, string title, string detail);
	}
}

namespace WB.Library
{
	using WB.Library.Service;

	/// <summary>What a plug-in sees of its host; the host gives each plug-in its own.</summary>
	public interface IWBServer
	{
		int ChannelNumber { get; }
		IManagement Management { get; }
		IAudit Audit { get; }
		event DataArrivedEventHandler ByteArrived;
		event ClientConnectedEventHandler ClientConnected;
		event ChannelResetedEventHandler ChannelReseted;
	}

	/// <summary>The domains the host serves.</summary>
	public class DomainCollection : List<string>
	{
		public DomainCollection(IEnumerable<string> domains) : base(domains) { }

		private readonly Func<string, OnlineUserCollection> onlines;

		/// <param name="onlines">The users signed in to a domain.</param>
		public DomainCollection(IEnumerable<string> domains, Func<string, OnlineUserCollection> onlines) : this(domains)
		{
			this.onlines = onlines;
		}

		/// <summary>The served domain a name or alias stands for, or null; the host stand-in keeps no aliases.</summary>
		public string GetRealDomain(string domain)
		{
			return Find(d => string.Equals(d, domain, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>A served domain by name, or null.</summary>
		public Domain this[string domain]
		{
			get
			{
				string name = GetRealDomain(domain);
				if (name == null) return null;
				return new Domain { Name = name, Onlines = onlines == null ? new OnlineUserCollection() : onlines(name) };
			}
		}
	}

	/// <summary>How Management.User.HasKey checks a key.</summary>
	public enum CheckUserKey { CHK_ANYKEY }

	public class Domain
	{
		public string Name { get; set; }
		/// <summary>The users signed in to the domain.</summary>
		public OnlineUserCollection Onlines { get; set; }
	}

	public class OnlineUserCollection : List<OnlineUser>
	{
	}

	/// <summary>A user signed in through a plug-in, on the channel of the sign-in.</summary>
	public class OnlineUser
	{
		public string UserID { get; set; }
		/// <summary>The account, or null.</summary>
		public UserAccount User { get; set; }
		/// <summary>The plug-in the user signed in through.</summary>
		public string Place { get; set; }
		public DateTime SingOnTime { get; set; }
		public ServerChannel Channel { get; set; }
	}

	public enum AuditMode { None, Information, Error, All }

	public enum ModuleType { Service, Application, Library }

	public class SettingsManager
	{
		public List<string> Keys { get; } = new List<string>();
		public List<string> IPs { get; } = new List<string>();
		public void AddKey(string key) { Keys.Add(key); }
		/// <summary>An "ip:port" the plug-in is to be registered on.</summary>
		public void AddIP(string ipPort) { IPs.Add(ipPort); }
	}

	public class ModuleSettings
	{
		public SettingsManager SettingsManager { get; } = new SettingsManager();
		/// <summary>The port the plug-in was set up with.</summary>
		public int Ports { get; set; }
		public AuditMode AuditMode { get; set; }
		public ModuleType ModuleType { get; set; }
		public string LoadCommand { get; set; }
		public string RestartCommand { get; set; }
		public string StartCommand { get; set; }
		public string StopCommand { get; set; }
		public string UnloadCommand { get; set; }
		public int Connections { get; set; } = 10;
		public int ConnectTimeout { get; set; }
		public int SendTimeout { get; set; }
		public int ReceiveTimeout { get; set; }
		public bool AutoStart { get; set; } = true;
		public bool Enabled { get; set; } = true;
	}
}

namespace WB.Library.Exporter
{
	/// <summary>Install-script commands; scripts name them "WB_" + their position here.</summary>
	public enum WBCommands
	{
		WB_AccountKey, WB_Delegate, WB_DelegatePort, WB_LicenseModel, WB_LoadCommand, WB_MaxConnection,
		WB_ModuleConnectTimeout, WB_ModuleDelayedTime, WB_ModuleLivingTime, WB_ModuleName, WB_ModuleType,
		WB_RestartCommand, WB_StartCommand, WB_StopCommand, WB_ThreadVisible, WB_UnloadCommand, WB_ModuleSwitch
	}
}
