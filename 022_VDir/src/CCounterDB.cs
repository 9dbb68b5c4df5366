namespace VDir
{
	using System;
	using System.Data.OleDb;
	using WB.Library.Data;
	
	/// <summary>
	/// Summary description for CCounterDB.
	/// </summary>
	public class CCounterDB : OleDbBase
	{
		#region Properties
		#region OncePerDay(bool)
		/// <summary>
		/// Once per day
		/// </summary>
		public bool OncePerDay
		{
			get
			{
				return _once;
			}
		}
		#endregion
		#endregion

		#region Variant
		/// <summary>
		/// Once per day
		/// </summary>
		bool _once = false;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="source">Source</param>
		public CCounterDB(string source, bool oncePerDay) : base(source)
		{
			_once = oncePerDay;
		}
		#endregion

		#region Function
		#region Add()
		/// <summary>
		/// Add
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="ip">IP</param>
		public int Add(string url, string ip)
		{
			bool bOk = false;

			if(!base.Open())
				return -1;

			int count = GetCount(url);

			// When true, a hit counts only if this ip has no row for this url dated today. When
			// false, every hit counts.
			if(_once)
			{
				// If the ip already has a row for today, the method falls through to the final
				// Close and returns the stored count unchanged.
				if(!_xstIP(ip, url))
				{
					base.Close();

					// The connection is reopened with Open(true) for the writes, and Close(bOk) is
					// given the combined outcome of both writes.
					if(!base.Open(true))
						return -1;

					// The first hit on a url inserts its row; later hits overwrite [count] with
					// the value read before plus one.
					if(!_xstUrl(url))
						bOk = _addCounter(url, count+1);
					else
						bOk = _updateCounter(url, count+1);
            
					// The ip row is written only if the counter write succeeded, so a failed
					// counter write adds no ip row.
					bOk = bOk && _addIP(ip, url);
					base.Close(bOk);
					// The returned count rises only when every write succeeded, otherwise the
					// previously read value is returned.
					if(bOk)
						count++;
					return count;
				}
			}
			else
			{
				if(!_xstUrl(url))
					bOk = _addCounter(url, count+1);
				else
					bOk = _updateCounter(url, count+1);
				if(bOk)
					count++;
			}
			base.Close();
			return count;
		}
		#endregion

		#region _addIP()
		/// <summary>
		/// Add IP
		/// </summary>
		/// <param name="ip">IP</param>
		/// <param name="url">URL</param>
		/// <returns>Boolean</returns>
		private bool _addIP(string ip, string url)
		{
			OleDbCommand cmd;
			
			cmd = this.GetInsert("[ip]", "[ip]", "[date]", "[url]");
			
			// OleDb binds parameters by position, so they are added in the same order as the
			// insert's column list.
			base.SetParameter(ref cmd, OleDbType.Char, 15, ip);
            base.SetParameter(ref cmd, OleDbType.Date, DateTime.Today);
			base.SetParameter(ref cmd, OleDbType.Char, 200, url);

			return base.ExeCommand(cmd);
		}
		#endregion

		#region _updateIP()
		/// <summary>
		/// Update IP
		/// </summary>
		/// <param name="ip">IP</param>
		/// <param name="url">URL</param>
		/// <returns>Boolean</returns>
		private bool _updateIP(string ip, string url)
		{
			OleDbCommand cmd;
			
			cmd = base.GetUpdate("[ip]", "[ip]=? AND [url]=?", "date");
			
			// The date value comes first here because the SET value precedes the two ?
			// placeholders in the WHERE clause.
			base.SetParameter(ref cmd, OleDbType.Date, DateTime.Today);
			base.SetParameter(ref cmd, OleDbType.Char, 15, ip);
			base.SetParameter(ref cmd, OleDbType.Char, 200, url);

			return base.ExeCommand(cmd);
		}
		#endregion

		#region _xstIP()
		/// <summary>
		/// Exists IP
		/// </summary>
		/// <param name="ip">IP</param>
		/// <param name="url">Url</param>
		/// <returns>If hit</returns>
		private bool _xstIP(string ip, string url)
		{
			string cmdText = @"SELECT [date] FROM [ip] WHERE [url]=? AND [date]=? AND [ip]=?";
			
			bool bOk = false;

			OleDbCommand cmd = base.GetCommand(cmdText);
			base.SetParameter(ref cmd, OleDbType.Char, 200, url);
			// Today's date without a time part matches the [date] stored by _addIP on the same
			// day.
			base.SetParameter(ref cmd, OleDbType.Date, DateTime.Today);
			base.SetParameter(ref cmd, OleDbType.Char, 15, ip);

			OleDbDataReader reader = cmd.ExecuteReader();
			
			try
			{
				bOk = reader.Read();	
			}
			catch
			{
				bOk = false;
			}
			reader.Close();

			return bOk;
		}
		#endregion

		#region _addCounter()
		/// <summary>
		/// Add counter
		/// </summary>
		/// <param name="url">URL</param>
		/// <returns>Boolean</returns>
		private bool _addCounter(string url, int count)
		{
			OleDbCommand cmd;
			
			cmd = this.GetInsert("[counter]", "[url]", "[count]");
			
			base.SetParameter(ref cmd, OleDbType.Char, 200, url);
			base.SetParameter(ref cmd, OleDbType.Integer, count);
	
			return base.ExeCommand(cmd);
		}
		#endregion

		#region _updateCounter()
		/// <summary>
		/// Update counter
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="count">Count</param>
		/// <returns>Boolean</returns>
		private bool _updateCounter(string url, int count)
		{
			OleDbCommand cmd;
			
			cmd = base.GetUpdate("[counter]", "[url]=?", "[count]");

			base.SetParameter(ref cmd, OleDbType.Integer, count);
			base.SetParameter(ref cmd, OleDbType.Char, 200, url);
	
			return base.ExeCommand(cmd);
		}
		#endregion

		#region _xstUrl()
		/// <summary>
		/// Exists URL
		/// </summary>
		/// <param name="url">Url</param>
		/// <returns>If exists</returns>
		private bool _xstUrl(string url)
		{
			// Single quotes are doubled inside the literal, and a null url is compared as an empty
			// string.
			return base.Exist("[counter]", string.Format("[url]='{0}'", (url ?? string.Empty).Replace("'", "''")));
		}
		#endregion

		#region GetCount()
		/// <summary>
		/// Get count
		/// </summary>
		/// <param name="url">URL</param>
		/// <returns>Count</returns>
		private int GetCount(string url)
		{
			int count = 0;
			
			OleDbCommand cmd = base.GetCommand("SELECT [count] FROM [counter] WHERE [url]=?");
			
			base.SetParameter(ref cmd, OleDbType.Char, 200, url);

			try
			{
				// For an unknown url, ExecuteScalar returns null, the cast throws, and 0 is
				// returned.
				count = (int)cmd.ExecuteScalar();
			}
			catch{}
			return count;
		}
		#endregion
		#endregion
	}
}
