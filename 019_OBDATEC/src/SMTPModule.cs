/*
 * Runs an SMTP server as a plugin of the WB host and keeps one SmtpClient for each host channel.
 * OnInitialize sizes the per-channel array and shares the host. OnRegister creates the server and
 * subscribes to the host's channel events. OnStart starts the server and loads the options each
 * new client receives. From then on, a connection creates a client for the channel's index, each
 * arriving byte block goes to that client, and a channel reset disposes the client and clears its
 * slot. Outside code attaches to the public events, and the client side raises them through the
 * matching On methods.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using SmtpServer.Library;
using SmtpServer;
using WB.Library.Service ;
using WB.Library;

namespace OBDATEC
{
	public class SMTPModule : WBPluginBase,ISmtpEvents ,ISmtpEventsRaiser 
	{
		#region Events Member
		/// <summary>
		/// Every event below follows the same pattern: a public add/remove pair stores handlers in
		/// a private backing event. The On method invokes the backing event only when a handler is
		/// attached, so raising with no subscribers does nothing.
		/// </summary>
		private event ValidateMailBoxSizeEventHandler _ValidateMailBoxSize;
		public event ValidateMailBoxSizeEventHandler ValidateMailBoxSize
		{
			add
			{	
				this._ValidateMailBoxSize +=value;
			}
			remove
			{
				this._ValidateMailBoxSize -=value;
			}
		}

		public void OnValidateMailBoxSize(object sender,ValidateMailBoxSizeEventArgs e)
		{
			if(this._ValidateMailBoxSize!=null)
			{
				this._ValidateMailBoxSize(sender,e);
			}
		}		
		private event CommandStartedEventHandler _CommandStarted;
		public event CommandStartedEventHandler CommandStarted
		{
			add
			{	
				this._CommandStarted +=value;
			}
			remove
			{
				this._CommandStarted -=value;
			}
		}

		public void OnCommandStarted(object sender,CommandStartedEventArgs e)
		{
			if(this._CommandStarted!=null)
			{
				this._CommandStarted(sender,e);
			}
		}
		private event ValidateIncomingIPEventHandler _ValidateIncomingIP;
		public event ValidateIncomingIPEventHandler ValidateIncomingIP
		{
			add
			{	
				this._ValidateIncomingIP +=value;
			}
			remove
			{
				this._ValidateIncomingIP -=value;
			}
		}

		public void OnValidateIncomingIP(object sender,ValidateIncomingIPEventArgs e)
		{
			if(this._ValidateIncomingIP!=null)
			{
				this._ValidateIncomingIP(sender,e);
			}
		}		
		private event ValidateReceiverEventHandler _ValidateReceiver;
		public event ValidateReceiverEventHandler ValidateReceiver
		{
			add
			{	
				this._ValidateReceiver +=value;
			}
			remove
			{
				this._ValidateReceiver -=value;
			}
		}

		public void OnValidateReceiver(object sender,ValidateReceiverEventArgs e)
		{
			if(this._ValidateReceiver!=null)
			{
				this._ValidateReceiver(sender,e);
			}
		}		
		private event ValidateSenderEventHandler _ValidateSender;
		public event ValidateSenderEventHandler ValidateSender
		{
			add
			{	
				this._ValidateSender +=value;
			}
			remove
			{
				this._ValidateSender -=value;
			}
		}

		public void OnValidateSender(object sender,ValidateSenderEventArgs e)
		{
			if(this._ValidateSender!=null)
			{
				this._ValidateSender(sender,e);
			}
		}		
		
		/// <summary>
		/// The CancelEventArgs is handed to the handlers unchanged; the On method never reads
		/// Cancel, so whoever raised the event must inspect e afterwards.
		/// </summary>
		private event CancelEventHandler _MailSavingForLocal;
		public event CancelEventHandler MailSavingForLocal
		{
			add
			{	
				this._MailSavingForLocal +=value;
			}
			remove
			{
				this._MailSavingForLocal -=value;
			}
		}

		public void OnMailSavingForLocal(object sender,CancelEventArgs e)
		{
			if(this._MailSavingForLocal!=null)
			{
				this._MailSavingForLocal(sender,e);
			}
		}		
		private event EventHandler _MailSavedForLocal;
		public event EventHandler MailSavedForLocal
		{
			add
			{	
				this._MailSavedForLocal +=value;
			}
			remove
			{
				this._MailSavedForLocal -=value;
			}
		}

		public void OnMailSavedForLocal(object sender,EventArgs e)
		{
			if(this._MailSavedForLocal!=null)
			{
				this._MailSavedForLocal(sender,e);
			}
		}		
		
		private event CancelEventHandler _MailSavingForRelay;
		public event CancelEventHandler MailSavingForRelay
		{
			add
			{	
				this._MailSavingForRelay +=value;
			}
			remove
			{
				this._MailSavingForRelay -=value;
			}
		}

		public void OnMailSavingForRelay(object sender,CancelEventArgs e)
		{
			if(this._MailSavingForRelay!=null)
			{
				this._MailSavingForRelay(sender,e);
			}
		}		
		private event EventHandler _MailSavedForRelay;
		public event EventHandler MailSavedForRelay
		{
			add
			{	
				this._MailSavedForRelay +=value;
			}
			remove
			{
				this._MailSavedForRelay -=value;
			}
		}

		public void OnMailSavedForRelay(object sender,EventArgs e)
		{
			if(this._MailSavedForRelay!=null)
			{
				this._MailSavedForRelay(sender,e);
			}
		}		
		
		#endregion
		#region Publics
		/// <summary>
		/// Static, so every instance shares it, and the last OnInitialize call decides its value;
		/// the channel handlers use it for audit entries.
		/// </summary>
		public static IWBServer WBServer;
		/// <summary>
		/// Indexed by ServerChannel.Index, with one slot per host channel; a null slot means that
		/// channel has no active client.
		/// </summary>
		private SmtpClient [] Smtp;
		/// <summary>
		/// Stays null until OnStart succeeds; clients created before then receive null options.
		/// </summary>
		private SmtpOptions smtpOption;		
		#endregion
		#region Overrides
		/// <summary>
		/// Only fills in the plugin's descriptive info; Configuration names the message file that
		/// install and uninstall work with.
		/// </summary>
		public SMTPModule()
		{
			base.Info.Name =          "SMTP Server";
			base.Info.Version =       "1.0.0";
			base.Info.Description =   "SMTP Mail Server";
			base.Info.Company =       "Northwind Labs";
			base.Info.Copyright =     "(c) June, 21-2003";
			base.Info.Developer =     "Sam Example, sam_example@northwind.example";
			base.Info.Configuration = "SmtpServer.wbmsg";
		}

		/// <summary>
		/// Deletes the domain's Mailbox tree recursively and ignores any failure, such as a missing
		/// folder. It then clears the configuration file and always reports Success.
		/// </summary>
		public override MethodState OnUninstall(string domain)
		{
			string DomainPath = global::WB.Library.DomainUtility.GetDomainPath (domain);
			try
			{
				Directory.Delete (DomainPath+"\\Mailbox",true);
			}
			catch{}			
			new global::WB.Library.MessageFile (domain,"SmtpServer.wbmsg").Clear ();
			return MethodState.Success;
		}

		/// <summary>
		/// Creates Mailbox and its Retry, SmtpOut and Users subfolders, then installs the default
		/// configuration from the embedded resource. A folder that already exists is left as it is
		/// by Directory.CreateDirectory.
		/// </summary>
		public override MethodState OnInstall(string domain)
		{
			string DomainPath = global::WB.Library.DomainUtility.GetDomainPath (domain);
			Directory.CreateDirectory (DomainPath+"\\Mailbox");
			Directory.CreateDirectory (DomainPath+"\\Mailbox\\Retry");
			Directory.CreateDirectory (DomainPath+"\\Mailbox\\SmtpOut");
			Directory.CreateDirectory (DomainPath+"\\Mailbox\\Users");
			
			base.InstallConfig ("SmtpServer.wbmsg", base.GetResource (Assembly.GetExecutingAssembly(), "SmtpServer.SmtpServer.wbmsg"), domain);			
			return MethodState.Success;
		}

		public override MethodState OnAbout()
		{
			new global::WB.Library.Control.WBFormPluginAbout (base.Info).ShowDialog();
			return MethodState.Success;
		}

		public override MethodState OnStop()
		{
			// The host's boolean result is mapped directly onto Success or Failure.
			bool state = base.WB.Management.Module.StopServer (base.Session.ID);
			if (state == true)
				return  MethodState.Success;
			else
				return  MethodState.Failure;
		}

		/// <summary>
		/// Must run before any channel event: the array length is ChannelNumber, so channel indexes
		/// from 0 to ChannelNumber-1 fit. With ChannelNumber 10, for example, index 10 would throw
		/// IndexOutOfRangeException.
		/// </summary>
		public override MethodState OnInitialize()
		{
			Smtp = new SmtpClient [base.WB.ChannelNumber] ;
			WBServer = base.WB;
			base.WB.Management.Module.RegisterPluginEvent (this);
			

			return MethodState.Success;
		}


		/// <summary>
		/// The host handlers are attached only when CreateServer succeeds; each successful call
		/// attaches them again, so the handlers would run once per call.
		/// </summary>
		public override MethodState OnRegister(string ip ,int port)
		{
			bool state = 
				base.WB.Management.Module.CreateServer (ip ,port ,this) ;
			if (state == true)
			{
				base.WB.ByteArrived      += new DataArrivedEventHandler (WB_ByteArrived);
				base.WB.ClientConnected  += new ClientConnectedEventHandler (WB_ClientConnected);
				base.WB.ChannelReseted   += new ChannelResetedEventHandler (WB_ChannelReseted);
				base.AddPort (port);				
				return MethodState.Success;
			}
			else
				return  MethodState.Failure;		
		}

		public override MethodState OnStart()
		{
			bool state = base.WB.Management.Module.StartServer (base.Session.ID);
			// The audit entry is written whether or not the start succeeded, with the boolean
			// result in its text.
			base.WB.Audit.WriteInformation (this,1 ,"smtpserver.dll","SMTP Server Started: "+state ,"SessionID: "+ base.Session.ID);
			if (state == true)
			{
				// Options are read only after a successful start, so clients connecting later get
				// the current file values.
				smtpOption = LoadOptions ();				
				return  MethodState.Success;
			}
			else
				return  MethodState.Failure;		
		}
		/// <summary>
		/// Disposing and nulling the slot makes WB_ByteArrived drop any data that still arrives for
		/// this channel until a new connection fills the slot.
		/// </summary>
		private void WB_ChannelReseted(ServerChannel sender)
		{
			WBServer.Audit.WriteInformation (this,2 ,"smtpserver.dll","SMTP on "+ sender.ServerName.Domain , "Disconnected ip: "+ sender.ClientIP);
			Smtp[sender.Index].Dispose ();
			Smtp[sender.Index] = null;			
		}

		private void WB_ClientConnected(ServerChannel sender)
		{ 
			// Overwrites whatever the slot held and passes the module twice, as both event
			// arguments, along with the options loaded at the last OnStart.
			Smtp[sender.Index] = new SmtpClient (sender ,this,this ,smtpOption);
			WBServer.Audit.WriteInformation (this , 3 , "smtpserver.dll" ,"SMTP on "+ sender.ServerName.Domain,"Connected ip: "+ sender.ClientIP);
		}

		/// <summary>
		/// Reads each setting from the session domain's message file. The validate-incoming-IP flag
		/// comes from the Special section, while all other settings come from Service.
		/// </summary>
		private SmtpOptions LoadOptions ()
		{
			SmtpOptions tmpOption = new SmtpOptions ();
			global::WB.Library.MessageFile   f = new global::WB.Library.MessageFile (base.Session.Domain ,"smtpserver.wbmsg");
			tmpOption.port = f.GetInteger (global::WB.Library.OptionType.Service , "port");			
			tmpOption.SessionTimeout = f.GetInteger (global::WB.Library.OptionType.Service , "sesout");			
			tmpOption.CommandTimeout = f.GetInteger (global::WB.Library.OptionType.Service , "cmdout");			
			tmpOption.AuthenticationNeed = f.GetBoolean (global::WB.Library.OptionType.Service , "auth");			
			tmpOption.FullLog = f.GetBoolean (global::WB.Library.OptionType.Service , "full log");			
			tmpOption.PostUserID = f.GetString (global::WB.Library.OptionType.Service , "postuser");			
			tmpOption.PostPassword = f.GetString (global::WB.Library.OptionType.Service , "postpass");			
			tmpOption.MaxMessageSize = f.GetInteger (global::WB.Library.OptionType.Service , "maxmsgsize");									
			tmpOption.MaxRcpt = f.GetInteger (global::WB.Library.OptionType.Service , "maxrcpt");									
			tmpOption.MaxBadCommand = f.GetInteger (global::WB.Library.OptionType.Service , "maxbadcmd");
			tmpOption.ValidateIncomingIP= f.GetBoolean (global::WB.Library.OptionType.Special , "valid incoming ip");			
			return tmpOption;
		}

		#endregion
		private void WB_ByteArrived(ServerChannel sender, DataArrivedEventArgs e)
		{				
			// Data for a channel without a client, for example after a reset, is silently
			// discarded.
			if (this.Smtp [sender.Index] == null)
				return;			
			this.Smtp[sender.Index].AddData (e.ByteArrived);
		}		
	}
}
