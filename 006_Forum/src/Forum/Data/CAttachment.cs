/*
 * Holds an attachment's bytes and its metadata; the path constructor followed by ReadFile loads
 * the bytes.
 */
using WB.Utility;

namespace Forum.Data
{
	public class CAttachment
	{
		public byte[] File;
		public string Filename;
		public int AttachmentID;
		public int FileSize;
		public int DownloadCount;
		public int MessageID;
		private string path;

		public CAttachment()
		{
			
		}
        
		public CAttachment(string filePath)
		{
			path = filePath;
		}
        
		/// <summary>
		/// Returns false and leaves FileSize unchanged when the helper yields null; otherwise
		/// FileSize becomes the byte count.
		/// </summary>
		public bool ReadFile()
		{
			File = HelperUtility.ReadFile(path);
			if (File == null) return false;
			FileSize = File.Length;
			return true;
		}
        
	}
}
