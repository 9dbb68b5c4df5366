namespace FTPServer.Quota
{
	/// <summary>
	/// One signed-on user's quota state: whether he is limited, his quota and the bytes he uses.
	/// </summary>
	public class CQuotaSession
	{
		/// <summary>The next Uploading event is the check before an upload's first packet.</summary>
		public bool First;
		public bool IsLimited;
		/// <summary>The user's signed-on connections that share this session.</summary>
		public int Connections;
		/// <summary>Bytes.</summary>
		public long Quota;
		/// <summary>Bytes.</summary>
		public long Size;
	}
}
