/*
 * Enforces per-user upload quotas for an FTP server by hooking the upload, uploaded, sign-on,
 * sign-off and file-deleted events that the server module raises. OnInitialize looks up the event
 * source, OnStart attaches the handlers and sets the key name that marks a user as limited, and
 * OnStop detaches them. At a user's first sign-on a CQuotaSession is built with the limit flag, a
 * quota scaled by 1024 and the space already used. Upload packets are checked against that session
 * and added to it. Completed uploads and deletes also adjust the stored size of the virtual
 * directory through FtpAccessManager.
 */
using System;
using System.Windows.Forms;

using WB.Library.Service;
using FtpServer.Library;
using WB.Utility;
using WB.Library.Control;
using WB.Library;
using System.Drawing;
using FTPServer.Quota;
using FtpServer;


namespace FTPServer
{
	public class FtpQuota : WBPluginBase
	{
		/// <summary>
		/// One session per user name, created at the first sign-on and dropped when the user's last
		/// connection signs off; the upload and delete handlers look it up by user name.
		/// </summary>
		private System.Collections.Generic.Dictionary < string, CQuotaSession > sessions = new System.Collections.Generic.Dictionary < string, CQuotaSession > ( );
		/// <summary>
		/// Key name that sign-on tests to decide whether a user is limited; it is assigned in
		/// OnStart, after the handlers are attached.
		/// </summary>
		private string		LimKey;	
		/// <summary>
		/// Event source of the FTP server; it is null when the lookup fails or the registered
		/// object does not implement IFtpEvents, and then start and stop attach and detach nothing.
		/// </summary>
		private IFtpEvents	_ftpEvents;

		public FtpQuota()
		{
			Info.Name			= "FTP Server Quota Controller";

			Info.Version		= "1.0.0";
			Info.Description	= "FTP Server Quota Controller";
			Info.Company		= "Belvelor";
			Info.Copyright		= "(c) October, 30-2003";
			Info.Developer		= "Plugin Developer, developer@vendor.example";
			
			AddDependency("ftpserver.dll");
		}

		public override MethodState OnInitialize()
		{
			// The as cast yields null rather than throwing when the registered object has another
			// type.
			_ftpEvents = WB.Management.Module.GetRegisteredEvent("FTP Server",Session) as IFtpEvents;

			return MethodState.Success;
		}

        private void HandleEvents()
        {
            if(_ftpEvents != null)
            {
                // Exceptions while subscribing are swallowed, so the handlers attached before a
                // failure stay attached.
                try
                {
                    _ftpEvents.Uploading 	+= new UploadingEventHandler(obj_Uploading);
                    _ftpEvents.Uploaded	 	+= new UploadedEventHandler(obj_Uploaded);
                    _ftpEvents.SignedOn 	+= new SignedOnEventHandler(obj_SignedOn);
                    _ftpEvents.SignedOff 	+= new SignedOffEventHandler(obj_SignedOff);
                    _ftpEvents.FileDeleted  += new DeletedEventHandler(obj_FileDeleted);
                }
                catch
                {
                }
            }
        }

		public override MethodState OnAbout()
		{
			WBFormPluginAbout	formAbout = new WBFormPluginAbout(Info);

			formAbout.ShowDialog();

			return MethodState.Success;
		}
		
		public override MethodState OnStart()
		{
			// HandleEvents relies on _ftpEvents, so OnInitialize has to run before this for any
			// handler to be attached.
			HandleEvents();

			LimKey = "Quota";

			return MethodState.Success;
		}

		public override MethodState OnStop()
		{
			ReleaseEvents();

			return MethodState.Success;
		}

		private void ReleaseEvents(){
			if(_ftpEvents != null)
			{
				try{
					// Unsubscribing with new delegates works because delegate equality compares
					// target and method, so these match the ones added in HandleEvents.
					_ftpEvents.Uploading 	-= new UploadingEventHandler(obj_Uploading);
					_ftpEvents.Uploaded 	-= new UploadedEventHandler(obj_Uploaded);
					_ftpEvents.SignedOn 	-= new SignedOnEventHandler(obj_SignedOn);
					_ftpEvents.SignedOff 	-= new SignedOffEventHandler(obj_SignedOff);
					_ftpEvents.FileDeleted  -= new DeletedEventHandler(obj_FileDeleted);
				}
				catch
				{
				}
			}
		}

		private void obj_CommandStarted(object sender, CommandStartedEventArgs cmd)
		{
		}

		/// <summary>
		/// Lets unknown or unlimited users through. The first packet of a transfer only tests the
		/// used size and is not counted; later packets are refused once Size exceeds Quota, and are
		/// added otherwise. Example: Quota 1048576, Size 1048000, packet 4096: 1048000 is not
		/// greater, so Size becomes 1052096, and the next packet is refused. The test is strictly
		/// greater, so a Size equal to Quota still admits a packet.
		/// </summary>
		private void obj_Uploading(object sender, UploadingEventArgs e)
		{
			if (!sessions.ContainsKey(e.User) || !sessions[e.User].IsLimited)
			{
				return;
			}
            // First is set at sign-on and again after each completed upload, so every transfer
            // begins with this check-only path.
            if (sessions[e.User].First)
            {
                if (sessions[e.User].Size > sessions[e.User].Quota)
                {
                    e.Continue = false;
                }
                sessions[e.User].First = false;
                return;
            }
			if (sessions[e.User].Size > sessions[e.User].Quota)
			{
				e.Continue = false;
				return;
			}
			sessions[e.User].Size += e.PacketSize;
		}

		/// <summary>
		/// Returns early only for a known, unlimited user, so a user with no session still has the
		/// directory size updated. The session Size is not changed here because the packets were
		/// already counted while uploading.
		/// </summary>
		private void obj_Uploaded(object sender, UploadedEventArgs e)
		{
			if (sessions.ContainsKey(e.User) && !sessions[e.User].IsLimited)
			{
				return;
			}
			if (sessions.ContainsKey(e.User))
			{
				// Re-arms the check-only path for the next transfer's first packet.
				sessions[e.User].First = true;
			}

			if (e.SavedSize != 0)
			{
				FtpServer.FtpAccessManager	_acManag	= new FtpServer.FtpAccessManager(e.Domain,e.User,false);
				
				// A result of -1 is treated as a failed lookup and logged under audit code 1
				// instead of being written back.
				int							size		= _acManag.GetSize(e.VDir);

				if (size != -1)
				{
					// Adds the saved bytes to the stored total, e.g. 5000 stored plus 2000 saved
					// writes 7000.
					_acManag.UpdateDirectoryAlias(e.VDir,Convert.ToInt32(e.SavedSize + size));
				}
				else
				{
					WB.Audit.WriteError(this, 1, "ftpserver.quota.dll", "FTP Quota Manager: ERROR in updating VDir size.", string.Format ( "User:{0} Domain:{1} Vdir:{2} +Size:{3} (bytes)", e.User, e.Domain, e.VDir, e.SavedSize ));
				}
			}
		}

		private void obj_VirtualDirectoryCreated(object sender, VirtualDirectoryCreatedEventArgs cmd)
		{}

		private void obj_VirtualDirectoryDeleted(object sender, VirtualDirectoryDeletedEventArgs cmd)
		{}

		public override MethodState OnInstall(string domain)
		{
			string					domainPath			= DomainUtility.GetDomainPath(domain);

            // Extracts the embedded quota database resource into the domain folder under the name
            // ftp.quota.mdb.
            HelperUtility.GetResource(System.Reflection.Assembly.GetExecutingAssembly(), "FTPServer.Quota.ftp.quota.mdb", domainPath + "\\ftp.quota.mdb");

			return MethodState.Success;
		}

		public override MethodState OnUninstall(string domain)
		{
			string					domainPath			= DomainUtility.GetDomainPath(domain);

			// Removes the same file that OnInstall wrote.
			HelperUtility.FileDelete(domainPath+@"\ftp.quota.mdb");

			return MethodState.Success;
		}

		public override MethodState OnSetting()
		{
			// Shows the key quota list modally for the session's domain and disposes the form once
			// it closes.
			frmList lstf = new frmList(Session.Domain);
			lstf.ShowDialog();
			lstf.Dispose();

			return MethodState.Success;
		}

		/// <summary>
		/// Any exception raised while creating Accounting or asking it for the key is treated as
		/// having no master key.
		/// </summary>
		private bool HasMasterKey(string user, string domain)
		{
			try
			{
				Accounting		acct			= new Accounting(domain);

				return acct.HasMasterKey(user);
			}
			catch
			{
			}
			
			return false;
		}

		/// <summary>
		/// Builds the session only on the first sign-on of a user name; repeat sign-ons keep the
		/// existing counters and count one more connection.
		/// </summary>
		private void obj_SignedOn(object sender, SignedOnEventArgs e)
		{
			if (!sessions.ContainsKey(e.User))
			{
				//create a user session
				var userSession	= new CQuotaSession();

                // The lock is taken on the new session object, which is added to the dictionary
                // only inside this block.
                lock (userSession)
				{
                    userSession.First = true;
                    userSession.Connections = 1;


					//get the user key
					if (HasMasterKey(e.User, e.Domain))
					{
						// Holders of a master key are never limited, whatever keys they carry.
						userSession.IsLimited = false;	
					}
					else
					{
						// Otherwise the user is limited when HasKey finds the LimKey key for this
						// user, tested with CHK_ANYKEY.
						userSession.IsLimited	= WB.Management.User.HasKey (e.User, e.Domain, this.LimKey, CheckUserKey.CHK_ANYKEY );
					}

					// Dictionary.Add throws on a duplicate key, so this repeats the check in case
					// the name was added after the first test.
					if (!sessions.ContainsKey(e.User))
					{
						// The session is registered before the quota lookup, so it stays in the
						// dictionary even if that lookup throws.
						sessions.Add(e.User,userSession);
					}

					if (userSession.IsLimited)
					{
						//Get the quota value
						CQuotaManager			qManag	= new CQuotaManager(Session.Domain);
						
						try
						{
							// A quota stored for the user by name takes precedence over the
							// per-key totals computed in the other branch.
							if (qManag.ExistUserID(e.User))
							{
								userSession.Quota	= qManag.GetUserSize(e.User) * 1024;
							}
							else
							{
								// With no per-user entry, the quota is the sum over all KeysQuota
								// rows whose key matches any of the user's keys.
								var _lstKeys		= new System.Collections.ArrayList();
								var _acct			= new Accounting(e.Domain);
								var _strList		= _acct.GetUserAllKeys(e.User);

								if (_strList != null)
								{
									_lstKeys.AddRange(_strList);
								}

								for(int i = 0; i < _lstKeys.Count; i++)
								{
									// Single quotes are doubled for DataTable filter syntax, e.g.
									// keys a and b'c become [key]='a' and [key]='b''c'.
									_lstKeys[i]		= "[key]='" + Convert.ToString(_lstKeys[i]).Replace("'", "''") + "'";
								}

								// _strList is replaced by the quoted keys only when there are any;
								// otherwise it keeps what GetUserAllKeys returned.
								if (_lstKeys.Count > 0)
								{
									_strList			= new string[_lstKeys.Count];
									
									_lstKeys.CopyTo(0,_strList,0,_lstKeys.Count);
								}

								// Joins the terms into one filter, e.g. [key]='a' OR [key]='b''c';
								// the ?? covers a null key list.
								string _condition	= String.Join(" OR ", _strList ?? new string[0]);
								
								System.Data.DataTable _tblKeys		= qManag.KeysQuota;
								System.Data.DataRow[] _arKeys		= _tblKeys.Select(_condition);

								userSession.Quota 		= 0;

								for(int i = 0; i < _arKeys.Length; i++)
								{
									// Reads the third column by position; rows with 100 and 50 sum
									// to 150, which is scaled to 153600 below.
									userSession.Quota   += long.Parse(_arKeys[i][2].ToString());
								}
								
								userSession.Quota 		*= 1024;
							}

							//Get the server space
							FtpAccessManager	_acManag	= new FtpAccessManager(e.Domain,e.User,false);

							try
							{
								// GetSize with no virtual directory gives the user's current
								// usage; if it throws, usage starts at zero.
								userSession.Size		= _acManag.GetSize();
							}
							catch
							{
								userSession.Size		= 0;
							}
						}
						finally
						{
							// Disposes the quota manager whether the lookup succeeded or threw.
							qManag.Dispose();
							qManag = null;
						}
					}
				}
			}
			else
			{
				// A later connection under the same name shares the existing counters and only
				// raises the connection count.
				sessions[e.User].Connections++;
			}
		}

		/// <summary>
		/// Dropping the session at the last connection's sign-off means the next sign-on reloads
		/// quota and used size from storage.
		/// </summary>
		private void obj_SignedOff(object sender, SignedOffEventArgs cmd)
		{
			// The prefix decrement runs only for known users; with two connections the first
			// sign-off leaves 1 and the second reaches 0 and removes the session.
			if (sessions.ContainsKey(cmd.User) && --sessions[cmd.User].Connections == 0)
			{
				sessions.Remove(cmd.User);
			}
		}

		/// <summary>
		/// Skips known, unlimited users. Otherwise it frees the deleted bytes in the session, so
		/// later packets can pass the quota test, and lowers the stored directory size, e.g. 7000
		/// minus 2000 writes 5000. A false result from UpdateDirectoryAlias is logged under audit
		/// code 2.
		/// </summary>
		private void obj_FileDeleted(object sender, DeletedEventArgs e)
		{
			if (sessions.ContainsKey(e.User) && !sessions[e.User].IsLimited)
			{
				return;
			}
			if (e.Size != 0)
			{
				// Convert.ToInt32 throws above 2147483647.
				if (sessions.ContainsKey(e.User))
				{
					sessions[e.User].Size -= e.Size;
				}
				FtpServer.FtpAccessManager	_acManag	= new FtpServer.FtpAccessManager(e.Domain,e.User,false);

				if(!_acManag.UpdateDirectoryAlias(e.VDir,Convert.ToInt32(_acManag.GetSize(e.VDir) - e.Size)))
				{
					WB.Audit.WriteError(this, 2, "ftpserver.quota.dll", "FTP Quota Manager: ERROR in updating size during deletation.", string.Format ( "User:{0} Domain:{1} Vdir:{2} +FileSize:{3} (bytes)", e.User, e.Domain, e.VDir, e.Size ));
				}
			}
		}
	}
}
