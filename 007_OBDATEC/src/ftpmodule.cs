/*
 * Hosts an FTP server as a WB plug-in. OnInitialize sizes a per-channel client table, publishes
 * the host and loads the domain configuration. OnRegister creates the listening server and
 * subscribes to connect, data and reset events. Each connected channel gets an FtpClient stored at
 * its channel index, arriving bytes are fed to it, and a reset clears the slot. The module is
 * handed to every client as both event sink and raiser, and its On* methods forward client
 * notifications to its public events.
 */
using System;
using System.Windows.Forms;
using WB.Library;
using WB.Library.Service;
using FtpServer.Library;
using FtpServer.Access;
using WB.Utility;
using FtpServer;
using System.Reflection;

namespace OBDATEC
{
	/// <summary>
	/// FTP server plug-in module.
	/// </summary>
	public class FTPModule : WBPluginBase, IFtpEvents , IFtpEventsRaiser
	{
		/// <summary>
		/// Set in OnInitialize so code without a module reference can reach the host; if several
		/// instances initialize, the last one assigned wins.
		/// </summary>
		public static IWBServer WBServer ;
		/// <summary>
		/// One slot per host channel, indexed by ServerChannel.Index; null means no FTP session on
		/// that channel. It is allocated in OnInitialize, so that must run before any channel
		/// events arrive.
		/// </summary>
		private FtpClient[] Ftp ;
		private int srvPort;
		/// <summary>
		/// Passed by reference to each new FtpClient; replacing it in initConfig affects only
		/// clients created afterwards.
		/// </summary>
		private FtpConfig _config;

		public FTPModule()
		{
			Info.Name		= "FTP Server";
			Info.Version	= "1.0.0";
			Info.Description= "FTP Server";
			Info.Company	= "Belvelor";
			Info.Copyright  = "(c) June, 18-2003";
			Info.Developer	= "Sam Taylor, sam.taylor@mail.example" ;
			Info.Configuration = "FtpServer.wbmsg";
		}

		public override MethodState OnAbout()
		{
			global::WB.Library.Control.WBFormPluginAbout form = new global::WB.Library.Control.WBFormPluginAbout(Info);
			form.ShowDialog();

			return MethodState.Success;
		}

		public override MethodState OnStop()
		{
			bool result = WB.Management.Module.StopServer(Session .ID);

			if (result)
				return MethodState.Success;
			else
				return MethodState.Failure;
		}

		/// <summary>
		/// Returns Failure when Load returns false, but _config has already been replaced by the
		/// unloaded object.
		/// </summary>
		public MethodState initConfig()
		{
			_config = new FtpConfig(Session.Domain);
			bool res = _config.Load();
			if (!res)
				return MethodState.Failure;
			else
				return MethodState.Success;

		}

		public override MethodState OnRestart()
		{
			return initConfig();
		}

		public override MethodState OnSetting()
		{
			frmAdmin form = new frmAdmin(Session.Domain, this);
			form.ShowDialog();

			return MethodState.Success;
		}

		public override MethodState OnInitialize()
		{
			Ftp = new FtpClient[WB.ChannelNumber];
			WBServer = WB;

			// register me for plug-in events
			WB.Management.Module.RegisterPluginEvent( this);

			// OnInitialize reports Success whatever initConfig returns.
			initConfig();
			return MethodState.Success;
		}

		private void WB_ByteArrived(ServerChannel sender, DataArrivedEventArgs e)
		{
			// Bytes for a channel with no client object are dropped.
			if (Ftp [sender.Index] == null) return ;
			
			// Any exception thrown while the client processes data resets the channel instead of
			// reaching the host's event dispatch.
			try
			{
				Ftp[sender.Index].AddData(e.ByteArrived);
			}
			catch 
			{
				sender.ResetChannel();
			}
		}

		public override MethodState OnRegister(string ip, int port)
		{
			bool rslt = WB.Management.Module.CreateServer(ip, port, this);

			// Event handlers are attached only after the server was created successfully.
			if (rslt)
			{
				AddPort(port);
				WB.ByteArrived += new DataArrivedEventHandler (WB_ByteArrived);
				WB.ClientConnected += new ClientConnectedEventHandler (WB_ClientConnected);
				WB.ChannelReseted += new ChannelResetedEventHandler (WB_ChannelReseted);
				return MethodState.Success;
			}
			else 
				return MethodState.Failure;
		}

		public override MethodState OnStart()
		{
			bool result = WB.Management.Module.StartServer(Session.ID );
			WB.Audit.WriteInformation(this, 1, "ftpserver.dll", "FTP Server Started: " + result.ToString(), "SessionID: " + Session.ID );
				
			if (result)
				return MethodState.Success;
			else
				return MethodState.Failure ;
		}

		/// <summary>
		/// Lets the client handle the reset, then clears the slot so later bytes for this channel
		/// are ignored by WB_ByteArrived.
		/// </summary>
		private void WB_ChannelReseted(global::WB.Library.Service.ServerChannel sender)
		{
			Ftp[sender.Index].ChannelReseted();
			Ftp[sender.Index] = null;
		}

		private void WB_ClientConnected(global::WB.Library.Service.ServerChannel sender)
		{
			// A new connection replaces whatever client was in this slot; the module is passed
			// twice, once as the event sink and once as the event raiser.
			Ftp[sender.Index] = new FtpClient(sender, this, this, _config );
		}

		public override MethodState OnInstall(string domain)
		{
			// Domain folder with a trailing backslash, so file names can be appended directly.
			string fPath = DomainUtility.GetDomainPath( domain ) + @"\";

			// Extracts the embedded database resource into the domain folder as ftp.mdb.
			HelperUtility.GetResource( Assembly.GetExecutingAssembly() ,"FtpServer.FTP.mdb" , fPath + "ftp.mdb" );

			InstallConfig("ftpserver.wbmsg", HelperUtility.GetResource( Assembly.GetExecutingAssembly(), "FtpServer.FtpServer.wbmsg"), domain);

			return MethodState.Success;

		}

		public override MethodState OnUninstall(string domain)
		{
			// Reverses OnInstall: deletes ftp.mdb and clears the FtpServer.wbmsg message file for
			// the domain.
			string fPath = DomainUtility.GetDomainPath( domain ) + @"\";

			HelperUtility.FileDelete( fPath + "ftp.mdb");

			global::WB.Library.MessageFile msg = new global::WB.Library.MessageFile(domain,"FtpServer.wbmsg");
			msg.Clear();
			return MethodState.Success;
		}

		public event FtpServer.Library.CommandStartedEventHandler CommandStarted ;

		/// <summary>
		/// Each On* forwarder raises its event only when there is at least one subscriber, avoiding
		/// a call on a null delegate.
		/// </summary>
		public void OnCommandStarted(object sender, CommandStartedEventArgs e)
		{
			if (CommandStarted != null)
			{
				CommandStarted(sender, e);
			}
		}

		public event FtpServer.Library.UploadingEventHandler Uploading ;

		public void OnUploading(object sender, UploadingEventArgs e)
		{
			if (Uploading != null)
			{
				Uploading(sender, e);
			}
		}

		public event FtpServer.Library.UploadedEventHandler Uploaded ;

		public void OnUploaded(object sender , UploadedEventArgs e)
		{
			if (Uploaded != null)
			{
				Uploaded(sender, e);
			}
		}

		public event FtpServer.Library.VirtualDirectoryCreatedEventHandler VirtualDirectoryCreated ;

		public void OnVDirCreated(object sender, VirtualDirectoryCreatedEventArgs e)
		{
			if (VirtualDirectoryCreated !=null)
				VirtualDirectoryCreated(sender, e);
		}

		public event FtpServer.Library.VirtualDirectoryDeletedEventHandler VirtualDirectoryDeleted ;

		public void OnVDirDeleted(object sender, VirtualDirectoryDeletedEventArgs e)
		{
			if (VirtualDirectoryDeleted !=null)
				VirtualDirectoryDeleted(sender, e);
		}

		public event FtpServer.Library.SignedOnEventHandler SignedOn;

		public void OnSignedOn(object sender, SignedOnEventArgs e)
		{
			if (SignedOn != null)
				SignedOn(sender, e);
		}

		public event FtpServer.Library.SignedOffEventHandler SignedOff;

		public void OnSignedOff(object sender, SignedOffEventArgs e)
		{
			if (SignedOff != null)
				SignedOff(sender, e);
		}

		public event FtpServer.Library.DeletedEventHandler FileDeleted;
		public void OnFileDeleted(object sender, DeletedEventArgs e)
		{
			if (FileDeleted != null)
				FileDeleted(sender, e);
		}

		public event FtpServer.Library.DeletingEventHandler FileDeleting;
		public void OnFileDeleting(object sender, DeletingEventArgs e)
		{
			if (FileDeleting != null)
				FileDeleting(sender, e);
		}

		/// <summary>
		/// Does nothing; VirtualDirectoryCreated is raised through OnVDirCreated instead, and the
		/// same holds for the deleted variant below.
		/// </summary>
		public void OnVirtualDirectoryCreated(object sender, VirtualDirectoryCreatedEventArgs cmd)
		{
		}

		public void OnVirtualDirectoryDeleted(object sender, VirtualDirectoryDeletedEventArgs cmd)
		{
		}

	}
}
