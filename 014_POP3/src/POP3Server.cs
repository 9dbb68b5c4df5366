/*
 * Runs a POP3 server as a host plugin, keeping one Pop3Client per server channel. OnInitialize
 * sizes the per-channel array. OnRegister creates the server and hooks the connect, data and reset
 * events. Arriving bytes go to the client in the channel's slot. A reset signs out an
 * authenticated user, disposes the client and empties the slot. OnInitialize has to run before any
 * connect event, because the array stays null until then.
 */
using System;
using POP3.Library;
using WB.Library;
using WB.Library.Service;
using WB.Library.Control;
using System.Windows.Forms;

namespace POP3
{
	public class Pop3Server: WBPluginBase
	{
		/// <summary>
		/// Indexed by ServerChannel.Index; a null slot means no client is live on that channel.
		/// </summary>
		private Pop3Client[] pop3;

		public Pop3Server ()
		{
			this.Info.Name="POP3 Server";
			this.Info.Version="1.0.0";
			this.Info.Description="POP3 Mail Server";
			this.Info.Company="Belvelor";
			this.Info.Copyright="(c) June, 21-2003";
			this.Info.Developer="John Doe, john.doe@mail.example";
		}
		
		public override MethodState OnAbout()
		{
			WBFormPluginAbout frm=new WBFormPluginAbout(Info);
			frm.ShowDialog();
			return MethodState.Success;
		}

		
		public override MethodState OnRegister(string ip, int port)
		{
			// Handlers and the port are attached only when the server was created, so on failure
			// nothing is subscribed.
			bool flag=this.WB.Management.Module.CreateServer(ip,port,this);
			if(flag)
			{
				this.WB.ByteArrived += new DataArrivedEventHandler(WB_ByteArrived);
				this.WB.ClientConnected += new ClientConnectedEventHandler(WB_ClientConnected);
				this.WB.ChannelReseted += new ChannelResetedEventHandler(WB_ChannelReseted);
				this.AddPort(port);
				return MethodState.Success;
			}
			else return MethodState.Failure;
		}

		public override MethodState OnStart()
		{ 
			bool flag=this.WB.Management.Module.StartServer(this.Session.ID);
			// The audit entry is written whether or not the start succeeded, with the result as
			// text.
			this.WB.Audit.WriteInformation(this,1,"pop3server.dll","POP Server Started: " + flag.ToString(),
				"SessionID: " + this.Session.ID);

			if(flag) return MethodState.Success;
			else return MethodState.Failure;
		}


		public override MethodState OnStop()
		{
			bool flag=this.WB.Management.Module.StopServer(this.Session.ID);
			if(flag) return MethodState.Success;
			else return MethodState.Failure;
		}

		public override MethodState OnInitialize()
		{
			// One slot per channel, so channel indexes must lie in 0 to ChannelNumber-1.
			this.pop3=new Pop3Client[this.WB.ChannelNumber];	
			return MethodState.Success;
		}

		private void WB_ClientConnected(ServerChannel sender)
		{
			// Later data and the reset for this index are routed to this client.
			this.pop3[sender.Index]=new Pop3Client(sender,this);
		}

		private void WB_ChannelReseted(ServerChannel sender)
		{
			// Sign-out runs before Dispose because it reads UserID from the session. The slot is
			// then cleared, so bytes arriving later for this channel are dropped. A channel with no
			// session, before connect or after a reset, has nothing to clean up.
			if (pop3[sender.Index]==null) return;
			if(this.pop3[sender.Index].Authenticated)
			{
				this.WB.Management.User.SignOut(this.pop3[sender.Index].UserID,sender.ServerName.Domain,this.Info.Name);
			}
			pop3[sender.Index].Dispose();
			pop3[sender.Index]=null;
		}

		/// <summary>
		/// Hands each arrival's bytes to the client that owns the sending channel's index.
		/// </summary>
		private void WB_ByteArrived(ServerChannel sender, DataArrivedEventArgs e)
		{
			if (pop3[sender.Index]==null) return;
			pop3[sender.Index].AddData(e.ByteArrived);
		}
	}
}
