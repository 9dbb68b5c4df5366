/*
 * Defines the event payloads and delegates for an FTP server's notifications: commands starting,
 * uploads in progress and finished, virtual folders created and deleted, sign-on and sign-off, and
 * file deletion before and after. It also defines two interfaces: one exposes the nine events to
 * subscribers, and the other holds the matching On methods that code raising the events calls.
 * Every payload is a class, so a handler and the caller that raised the event share one object. A
 * flag or field a handler writes is therefore visible to that caller afterwards.
 */
using System;

namespace FtpServer.Library
{
	
	public delegate void CommandStartedEventHandler(object sender, CommandStartedEventArgs cmd);
	
	public class CommandStartedEventArgs : EventArgs
	{
		public string Command;
		public string Args;
		/// <summary>
		/// Starts as the returnMessage passed to the constructor and stays writable, so a handler
		/// can replace it.
		/// </summary>
		public string ReturnedMessage;
		/// <summary>
		/// Starts false, so the command is not cancelled unless some handler sets this to true.
		/// </summary>
		public bool Cancel;
		public string Domain;

		public CommandStartedEventArgs(string domain, string command, string args, string returnMessage)
		{
			this.Domain = domain;
			this.Command = command;
			this.Args = args;
			this.Cancel = false;
			this.ReturnedMessage = returnMessage;
		}
	}
	public delegate void UploadingEventHandler(object sender, UploadingEventArgs cmd);

	/// <summary>
	/// The in-progress counterpart of UploadedEventArgs; only this one carries PacketSize and a
	/// flag a handler can change.
	/// </summary>
	public class UploadingEventArgs : EventArgs
	{
		public string User;
		public string Domain;
		public string Path;
		public int PacketSize;
		/// <summary>
		/// A long, so totals past int's limit of 2,147,483,647 bytes still fit.
		/// </summary>
		public long SavedSize;
		/// <summary>
		/// Has the opposite sense to Cancel elsewhere: it starts true, and a handler sets it false
		/// to stop.
		/// </summary>
		public bool Continue;

		public UploadingEventArgs(string user, string domain, string path,  int packetSize, long savedSize)
		{
			this.Domain = domain;
			this.User = user;
			this.PacketSize = packetSize;
			this.SavedSize = savedSize;
			this.Continue = true;
			this.Path = path;
		}
		
	}
	public delegate void UploadedEventHandler(object sender, UploadedEventArgs cmd);

	public class UploadedEventArgs : EventArgs
	{
		public String User;
		public String Domain;
		public string Path;
		public string VDir;

		public long SavedSize;

		/// <summary>
		/// The order here is user, domain, vdir, path, size, which differs from the field order, so
		/// callers must pass vdir before path.
		/// </summary>
		public UploadedEventArgs(string user, string domain, string vdir, string path,  long savedSize)
		{
			this.Domain = domain;
			this.User = user;
			this.SavedSize = savedSize;
			this.Path = path;
			this.VDir = vdir;
		}
		
	}
	
	public delegate void VirtualDirectoryCreatedEventHandler(object sender, VirtualDirectoryCreatedEventArgs cmd);

	public class VirtualDirectoryCreatedEventArgs : EventArgs
	{
		public String User;
		public String Domain;
		public string Alias;
		public string Path;
		public string VDir;
		/// <summary>
		/// The folder's rights (EHomeFlag bits); they pass through unchanged from the constructor.
		/// </summary>
		public int Access;

		/// <summary>
		/// Parameters come in the order user, domain, vdir, alias, path, access; the alias comes
		/// before the path.
		/// </summary>
		public VirtualDirectoryCreatedEventArgs(string user, string domain, string vdir, string alias, string path, int access)
		{
			this.Domain = domain;
			this.User = user;
			this.Alias = alias;
			this.Path = path;
			this.Access = access;
			this.VDir = vdir;
		}
	}

	public delegate void VirtualDirectoryDeletedEventHandler(object sender, VirtualDirectoryDeletedEventArgs cmd);

	public class VirtualDirectoryDeletedEventArgs : EventArgs
	{
		public String User;
		public String Domain;
		public string Alias;
		public string Path;
		public string VDir;
		/// <summary>
		/// Carries the same EHomeFlag bits as the Access field on VirtualDirectoryCreatedEventArgs.
		/// </summary>
		public int Access;

		public VirtualDirectoryDeletedEventArgs(string user, string domain, string vdir, string alias, string path, int access)
		{
			this.Domain = domain;
			this.User = user;
			this.Alias = alias;
			this.Path = path;
			this.Access = access;
			this.VDir = vdir;
		}
	}


	public delegate void SignedOnEventHandler(object sender, SignedOnEventArgs cmd);

	public class SignedOnEventArgs : EventArgs
	{
		public String User;
		public String Domain;
		/// <summary>
		/// Typed as object, so a handler must cast it to whatever type the raiser supplies.
		/// </summary>
		public object FtpAccessData;

		public SignedOnEventArgs(string user, string domain, object ftpAccessData)
		{
			this.Domain = domain;
			this.User = user;
			this.FtpAccessData = ftpAccessData;
		}
	}

	public delegate void SignedOffEventHandler(object sender, SignedOffEventArgs cmd);

	public class SignedOffEventArgs : EventArgs
	{
		public String User;
		public String Domain;

		public SignedOffEventArgs(string user, string domain)
		{
			this.Domain = domain;
			this.User = user;
		}
	}

	public delegate void DeletingEventHandler(object sender, DeletingEventArgs e);
	/// <summary>
	/// The pre-deletion payload; Cancel starts false, so the deletion goes ahead unless a handler
	/// sets it to true.
	/// </summary>
	public class DeletingEventArgs : EventArgs
	{
		public bool Cancel;
		public String User;
		public String Domain;
		public String What;
		public String VDir;
		public long Size;

		public DeletingEventArgs(string user, string domain, string vdir, string what, long size)
		{
			this.Cancel = false;
			this.Domain = domain;
			this.User = user;
			this.What = what;
			this.Size = size;
			this.VDir = vdir;
		}

	}

	public delegate void DeletedEventHandler(object sender, DeletedEventArgs e);
	/// <summary>
	/// The post-deletion payload; it has no Cancel flag because the deletion has already happened.
	/// </summary>
	public class DeletedEventArgs : EventArgs
	{
		public string User;
		public string Domain;
		public string What;
		public string VDir;
		public long Size;

		public DeletedEventArgs(string user, string domain, string vdir, string what, long size)
		{
			this.Domain = domain;
			this.User = user;
			this.What = what;
			this.Size = size;
			this.VDir = vdir;
		}
	}
	/// <summary>
	/// The subscriber side; handlers attach here, and each event has a matching method on
	/// IFtpEventsRaiser.
	/// </summary>
	public interface IFtpEvents
	{
		event CommandStartedEventHandler CommandStarted;
		event UploadingEventHandler Uploading;
		event UploadedEventHandler Uploaded;
		event VirtualDirectoryCreatedEventHandler VirtualDirectoryCreated;
		event VirtualDirectoryDeletedEventHandler VirtualDirectoryDeleted;
		event SignedOnEventHandler SignedOn;
		event SignedOffEventHandler SignedOff;
		event DeletingEventHandler FileDeleting;
		event DeletedEventHandler FileDeleted;	

	}

	/// <summary>
	/// One method per event in IFtpEvents, in the same order and taking the same argument type.
	/// </summary>
	public interface IFtpEventsRaiser
	{
		void OnCommandStarted(object sender, CommandStartedEventArgs cmd);
		void OnUploading(object sender, UploadingEventArgs cmd);
		void OnUploaded(object sender, UploadedEventArgs cmd);
		void OnVirtualDirectoryCreated(object sender, VirtualDirectoryCreatedEventArgs cmd);
		void OnVirtualDirectoryDeleted(object sender, VirtualDirectoryDeletedEventArgs cmd);
		void OnSignedOn(object sender, SignedOnEventArgs cmd);
		void OnSignedOff(object sender, SignedOffEventArgs cmd);
		void OnFileDeleting(object sender, DeletingEventArgs e);
		void OnFileDeleted(object sender, DeletedEventArgs e);	
	}
}
