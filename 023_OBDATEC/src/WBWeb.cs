/*
 * Hosts a web server as a plugin that runs over the host's server channels. OnInstall creates the
 * domain's web folders and default config, and OnInitialize loads the config and sizes one
 * WebServer slot per channel. OnStart then creates the session dictionaries that every WebServer
 * shares, starts the server, and hooks the channel events and the session-expiry reminder.
 * Incoming bytes fill a per-channel WebServer that is created on first use, and a channel reset
 * discards that WebServer. OnStop and OnTerminate clear the shared state and unhook the events,
 * and OnInitialize and OnStart must both run before any bytes arrive.
 */
namespace OBDATEC
{
	using System;
	using System.IO;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.Remoting;
	using WB.Library;
	using WB.Library.Service;
	using WB.Library.Web;
	using WB.Library.Control;
	using WB.Utility;
	using System.Reflection;
	using System.Collections.Generic;

	public class WBWeb: WBPluginBase, IWebServerEvents, IWebServerEventsRaiser
	{
	   
		/// <summary>
		/// Built by ConfigWeb in OnInitialize and OnStart, and refreshed or rebuilt in OnUpdate.
		/// </summary>
		private WebConfig webConfig;
		/// <summary>
		/// Indexed by ServerChannel.Index and sized to WB.ChannelNumber in OnInitialize. A slot
		/// stays null until bytes arrive on that channel and goes back to null when the channel
		/// resets.
		/// </summary>
		private WebServer[] WebClient;
		/// <summary>
		/// Created empty in OnStart and passed to every WebServer, so all channels share this one
		/// list.
		/// </summary>
		private List<string> webPluginConfiged;
		/// <summary>
		/// Keyed by session ID, and entries are removed by CheckSessionExpiration once their
		/// TimeOut has passed.
		/// </summary>
		public Dictionary<string, WebApplicationCached> AppSession;
		public Dictionary<string, WebApplicationGlobal> AppGlobalSession;
		public Dictionary<string, Dictionary<string, object>> PluginSession;
		/// <summary>
		/// Shares its keys with AppSession, and an entry is dropped when the session with the same
		/// ID expires.
		/// </summary>
		internal Dictionary<string, bool> checkAccess;


		public WBWeb()
		{
 	
			Info.Name = "Web Server & Web Application Engine";
			Info.Version = "1.0.0";
			Info.Description = "Web Server and Web Application Engine";
			Info.Company = "Contoso";
			Info.Copyright = "(c) June, 9-2003";
			Info.Developer = "Jane Doe, Jane_Doe@Contoso.example";
			Info.Configuration = "WebServer.wbmsg";
			

		}

		public override MethodState OnAbout()
		{
		  	
			new WBFormPluginAbout(Info).ShowDialog();
			
			return MethodState.Success;
		}
		
		/// <summary>
		/// Calls Clear with no null check, so OnStart must have created the three dictionaries
		/// first.
		/// </summary>
		public override MethodState OnTerminate()
		{
		  AppSession.Clear();
		  AppGlobalSession.Clear();
		  PluginSession.Clear();
		  
		  AppSession = null;
		  AppGlobalSession = null;
		  PluginSession = null;
		  
		  // sescheck is only assigned when StartServer succeeded, so the reminder may never have
		  // been registered.
		  if(sescheck!= null)
			WB.Management.Reminder.UnregisterReminder(sescheck);
		  
		  return MethodState.Success;
		}

	

		/// <summary>
		/// Shared state is cleared before the server stops. The reminder and both event
		/// registrations are removed only when StopServer returns true, and on failure the cleared
		/// collections stay empty.
		/// </summary>
		public override MethodState OnStop()
		{
			if (webPluginConfiged!= null)
			webPluginConfiged.Clear ();
			
			if (AppSession!= null)
			   AppSession.Clear();
			
			       if(PluginSession!=null)
			         PluginSession.Clear();
			       
			       if(AppGlobalSession!= null)
					AppGlobalSession.Clear ();
									
			bool status = WB.Management.Module.StopServer (Session.ID);
			
			
			
			if (status)		 
		    {
		        if(sescheck!=null)
					WB.Management.Reminder.UnregisterReminder(sescheck);

				UnregisterEvent ();
		        unregEvent();
				return  MethodState.Success;
		    }        
		    else
		      return MethodState.Failure;

		}
		
		private DialogResult Ask(string folder)
		{
			return MessageBox.Show("Do you want to delete " + folder + " permanently?","Delete folders",MessageBoxButtons.YesNo,MessageBoxIcon.Question );
		}
		
		/// <summary>
		/// Each Directory.Delete has its own try, so a missing or locked folder does not stop the
		/// others. The config is uninstalled whether or not the user agreed to delete the folders.
		/// </summary>
		public override MethodState OnUninstall(string domain)
		{
			string dom = DomainUtility.GetDomainPath (domain);
			
			if(Ask("web folders") == DialogResult.Yes)
			{
				try
				{
					Directory.Delete (dom + "\\WebApp" , true);
				}
				catch{}
				try
				{
					Directory.Delete (dom + "\\WebHome" , true);
				}
				catch{}
				try
				{
					Directory.Delete (dom + "\\WebPluginTemplate" , true);
				}
				catch{}
			}
			
			uninstallConfigFile (domain);
			
			return MethodState.Success ;
		}

		public override MethodState OnInstall(string domain)
		{
			string dom = DomainUtility.GetDomainPath (domain);
			
			Directory.CreateDirectory (dom + "\\WebApp");
			Directory.CreateDirectory (dom + "\\WebHome");
			Directory.CreateDirectory (dom + "\\WebPluginTemplate");
		
			installConfigFile (domain);

			return MethodState.Success;
		}
		
		/// <summary>
		/// Writes the embedded default config only when no config file exists, so an edited config
		/// is kept on reinstall.
		/// </summary>
		private void installConfigFile(string domain)
		{ 
			global::WB.Library.MessageFile msg = new global::WB.Library.MessageFile(domain , "WebServer.wbmsg");
			bool result = msg.IsConfigFileExist();
			
			if(!result)
			{
				byte []data = GetResource (Assembly.GetExecutingAssembly () , "WB.WBWeb.WebServer.wbmsg");
				InstallConfig ("WebServer.wbmsg" , data  , domain);
			}
		}

		public override MethodState OnUpdate()
		{
			if(webConfig != null)
			webConfig.Refresh ();
			else
			webConfig = new WebConfig (Session.Domain);
			
			// Returns Failure when the refreshed or newly built config could not be loaded.
			if(!webConfig.Loaded)
				return MethodState.Failure ;
			return MethodState.Success;
		}
		
		/// <summary>
		/// The loop condition also guards a null plugin array, so nothing is removed when
		/// GetInstalledWebPlugins returns none.
		/// </summary>
		private void uninstallConfigFile(string domain)
		{
			global::WB.Library.MessageFile msg = new global::WB.Library.MessageFile(domain , "WebServer.wbmsg");
			
			if (msg.IsConfigFileExist())
				msg.Clear (); 

		   	VDirConfigurationFile vdir = new VDirConfigurationFile(domain);
		   	WebPluginInfo []info = vdir.GetInstalledWebPlugins ();
              
              for (int i = 0; info != null && i < info.Length; i++)
              {
                 vdir.Remove (info[i].Url);
              }	   
        }
		
		public override MethodState OnInitialize()
		{	
			ConfigWeb ();
			AddPort(Settings.Ports);
			WebClient = new WebServer[WB.ChannelNumber];
			
			return MethodState.Success;
		}
		
		private void ConfigWeb()
		{ 
			webConfig = new WebConfig (Session.Domain);
		}
		
		private void Wait(int number)
		{
			System.Threading.Thread.Sleep (number);
		}
		
		/// <summary>
		/// Every WebServer receives the same dictionary and list instances, so sessions are visible
		/// across all channels.
		/// </summary>
		private void initClient (ServerChannel sender)
		{
			
			WebClient[sender.Index] = new WebServer (webConfig , sender , this ,AppSession ,this.AppGlobalSession , 
			                                        webPluginConfiged ,this.PluginSession , checkAccess , this );
			sender.Blocking = true;
		}

		/// <summary>
		/// Bytes that arrive while the channel's WebServer is Busy are dropped. While the channel
		/// reports more data pending, chunks are only buffered. For a request in two chunks, the
		/// first (DataAvailable true) is buffered, and the second (false) is buffered and then
		/// HandleConnection runs.
		/// </summary>
		private void  WB_ByteArrived(ServerChannel sender, DataArrivedEventArgs e)
		{
			
			if(WebClient[sender.Index] == null)
				initClient (sender);
			
			lock(WebClient[sender.Index])
			{
			
			   if(!WebClient[sender.Index].Busy)
			   {
			      if(sender.DataAvailable)
			      {
					WebClient[sender.Index].addData ( sender.Index , e.ByteArrived );
			      }
			      else
			      {
			      	if(e.ByteArrived != null && e.ByteArrived.Length > 0)
			      		WebClient[sender.Index].addData (sender.Index , e.ByteArrived );
			      		
					WebClient[sender.Index].HandleConnection ();	
					 
					// Polls every 100 ms while still holding the lock, until the request finishes
					// or a reset nulls the slot.
					while(WebClient[sender.Index] != null && WebClient[sender.Index].Busy == true)
					{
						Wait (100);
					}
					      	
						//this condition happens when client is deleted by channel resetted event
  					  if( !sender.DataAvailable && WebClient[sender.Index] != null && 
					  !WebClient[sender.Index].Busy )
						sender.ResetChannel(); 
			      }      
			   }
			}
		}

		/// <summary>
		/// Clearing and then nulling the slot makes the next bytes on this channel build a fresh
		/// WebServer.
		/// </summary>
		private void  WB_ChannelReseted(ServerChannel sender)
		{
		  if(WebClient[sender.Index] != null)
				WebClient[sender.Index].clearData();
				
		 	WebClient[sender.Index]= null;
		}

		/// <summary>
		/// Any exception, such as webConfig not yet built, is swallowed so that logging never
		/// disturbs the connection.
		/// </summary>
		private void  WB_ClientConnected(ServerChannel sender)
		{
			try
			{	
			if(webConfig.LogIncoming)
				WB.Audit.WriteInformation (this, 1 , "webserver.dll" , "Web Incoming" , "Incoming IP: " + sender.ClientIP + "   Channel: " + sender.Index.ToString ());
			}
			catch{}
		}

		private void regEvent()
		{
			WB.ByteArrived+= new DataArrivedEventHandler (WB_ByteArrived );
			WB.ClientConnected+= new ClientConnectedEventHandler (WB_ClientConnected );
			WB.ChannelReseted+= new ChannelResetedEventHandler (WB_ChannelReseted );
		}
		
		/// <summary>
		/// Removing a new delegate works because delegates with the same target and method compare
		/// equal.
		/// </summary>
		private void  unregEvent()
		{
		  WB.ByteArrived-= new DataArrivedEventHandler (WB_ByteArrived );	
		  WB.ClientConnected-= new ClientConnectedEventHandler (WB_ClientConnected );
		  WB.ChannelReseted-= new ChannelResetedEventHandler (WB_ChannelReseted );
		}

		public override MethodState OnRegister(string ip , int port)
		{
		 bool result = WB.Management.Module.CreateServer (ip ,  port , this);
		 
		 if(result)
		  return MethodState.Success;
		 else
		  return MethodState.Failure;

		}

		/// <summary>
		/// Registers the plugin with the management module, which is separate from the channel
		/// handlers hooked by regEvent.
		/// </summary>
		private void RegisterEvent()
		{
		 	WB.Management.Module.RegisterPluginEvent (this);			
		}

		private void UnregisterEvent()
		{
			WB.Management.Module.UnregisterPluginEvent (this);	
		}

		/// <summary>
		/// The dictionaries are recreated on every start, so sessions from an earlier run are
		/// discarded. The start result is audited, and the WebApp folder is created, even when
		/// StartServer fails.
		/// </summary>
		public override MethodState OnStart()
		{
			
		  ConfigWeb ();
		  
		  AppSession = new  Dictionary<string,WebApplicationCached>();
          PluginSession = new Dictionary<string,Dictionary<string,object>>();
		  AppGlobalSession = new Dictionary<string, WebApplicationGlobal>();
		  checkAccess = new Dictionary<string, bool>();
		  webPluginConfiged = new List<string> ();
		  
		  	   
		  bool status = WB.Management.Module.StartServer (Session.ID);
		  	  
		  WB.Audit.WriteInformation (this , 2 , "webserver.dll" , "Web Server Started: " + status.ToString() , "SessionID: " + Session.ID);
		  
		  string dom = DomainUtility.GetDomainPath (Session.Domain);
	
	  	  if(!Directory.Exists (dom + "\\WebApp"))
		  	Directory.CreateDirectory (dom + "\\WebApp");
		  	
		  
		  if(status)
		   	{
		   	   sescheck = new EventHandler (CheckSessionExpiration);
		   		WB.Management.Reminder.RegisterReminder (sescheck  , 60 , false , true);   

			  
				RegisterEvent();
				regEvent	();
				          		
		     	return MethodState.Success;
		   	}
		   	else
		    	return MethodState.Failure;
					
		}

		
		/// <summary>
		/// Kept so the same delegate instance can be unregistered in OnStop and OnTerminate.
		/// </summary>
		EventHandler sescheck;

		
		/// <summary>
		/// Iterates over key and value arrays from the analyzer, so removing entries from
		/// AppSession does not disturb the loop. Age is measured from StartTime. With StartTime at
		/// 10:00 and TimeOut 20, a session is kept at exactly 10:20 because the test is strictly
		/// greater, and removed at 10:21. Each item has its own try, so one failing entry does not
		/// stop the rest.
		/// </summary>
		private void CheckSessionExpiration(Object sender , EventArgs e)
		{	if(AppSession!=null && AppSession.Count > 0)
	{
		DictionaryAnalyzer<string , WebApplicationCached> analyzer = 
		  	new DictionaryAnalyzer<string, WebApplicationCached>(AppSession );
		  	string []keys = analyzer.Keys;
		  	WebApplicationCached []values = analyzer.Values;
		  	
		  	for(int i = 0 ; i < analyzer.Count ; i++)
		  	{
		  	  try
		  	  {
		   	    WebApplicationCached item = values[i];
		   	  
		   	    TimeSpan span = DateTime.Now - item.StartTime;
		   	    // TimeOut is read as minutes.
		   	    TimeSpan exp = TimeSpan.FromMinutes (item.TimeOut);
		   	    
		   		if(  span > exp   )
			      {		      	
			      	WB.Audit.WriteInformation (this , 3 , "webserver.dll" , "WebServer: Deleting expired web sessions." , 
			      	                            "SessionId: " + item.ID + " App: " + item
			      	                            .FileName );
			      	
			      	if(AppGlobalSession.ContainsKey (item.ID))
			      	 AppGlobalSession[item.ID].SessionEnded ();

			        AppSession.Remove ( item.ID );
			        
			        if(checkAccess.ContainsKey (item.ID))
			        		checkAccess.Remove ( item.ID );
			      }
		  	  }
		  	  catch{}
		  	}
	}	  
		}

		public override MethodState OnSetting()
		{
	          
	       frmWebPlugin frm = new frmWebPlugin (Session.Domain);
	       frm.Show();
	          
	       return MethodState.Success;
		}

		/// <summary>
		/// File.Copy is called without overwrite, so an existing target throws, and that error is
		/// silently ignored like any other.
		/// </summary>
		private void CopyFile(string source , string target)
		{
			try
			{
				File.Copy(source , target);
			}
			catch {}
		}
		
		public event SendingStaticsEventHandler SendingStatics= null;
		
		/// <summary>
		/// Does nothing when there are no subscribers.
		/// </summary>
		public void OnSendingStatics(IWebServer web)
		{
			if(SendingStatics!=null)
				SendingStatics (web);
		}
		
		public event RunningWebPluginEventHandler RunningWebPlugin = null;
		
		/// <summary>
		/// Does nothing when there are no subscribers.
		/// </summary>
		public void OnRunningWebPlugin(IWebServer web)
		{
			if(RunningWebPlugin != null)
				RunningWebPlugin (web);
		}
	}


}
