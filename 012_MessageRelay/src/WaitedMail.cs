/*
 * Represents one mail file waiting to be relayed: the constructor records its path, and Initialize
 * reads and MIME-parses it, writing any failure to the server's audit log.
 */
using System;
using WB.Library.Mime;
namespace MessageRelay
{
	public class WaitedMail
	{
		public string File;
		public RelayMailStatus Status;
		public System.IO.FileInfo FileInfo;
		public MimeParser MimeFile;
		public bool IsInitialized;
		public bool IsInitializedOK;
		public WaitedMail(string file)
		{
			File = file;
			FileInfo = new System.IO.FileInfo(File);
		}
		public bool Initialize(WB.Library.IWBServer wb)
		{
			// This is set before any work, so it stays true even when loading fails;
			// IsInitializedOK tells whether loading succeeded.
			IsInitialized = true;
			try
			{
				byte[] byteData;
				if (FileInfo.Exists)
				{
					byteData = WB.Utility.HelperUtility.ReadFile(File);
					// On null data no field is changed, so the method returns IsInitializedOK as
					// it already stood.
					if (byteData != null)
					{
						MimeFile = new MimeParser(byteData, false);
						Status = RelayMailStatus.NewMail;
						IsInitializedOK = true;
					}
				}
				else
				{
					wb.Audit.WriteError(6, "messageservice.library.dll", "MessageService: Error, Initialize failed!", string.Format("{0} Coule not be found!", File));
					IsInitializedOK = false;
				}
			}
			catch (Exception ex)
			{
				wb.Audit.WriteError(7, "messageservice.library.dll", "MessageService: Error, Initialize failed!", string.Format("File: {0}  Message: {1}", File, ex.Message));
				IsInitializedOK = false;
			}
			return IsInitializedOK;
		}
	}
}
