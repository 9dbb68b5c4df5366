/*
 * Stores and queries forum messages in the [Messages] table through the command helpers of
 * OleDbDomainBase. A thread's first message is the row whose inreplyto is -1. Its replies share
 * the same threadid with other inreplyto values, and several queries rely on that marker. Single
 * messages are turned into CMessage objects by reading fixed column ordinals. A whole thread can
 * instead be returned as a DataTable.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Forum.Data;

namespace Forum.DB
{
	internal class CMessageDB : WB.Library.Data.OleDbDomainBase
	{
		// Table
		public const string TABLE_NAME = "[Messages]";
		// Field name
		public const string TABLE_FIELD_MESSAGEID = "[messageid]";
		public const string TABLE_FIELD_THREADID = "[threadid]";
		public const string TABLE_FIELD_INREPLYTO = "[inreplyto]";
		public const string TABLE_FIELD_SUBJECT = "[subject]";
		public const string TABLE_FIELD_BODY = "[body]";
		public const string TABLE_FIELD_DATEPOSTED = "[dateposted]";
		public const string TABLE_FIELD_FROM = "[from]";
		public const string TABLE_FIELD_FLAGS = "[flags]";
		// Field size
		public const int TABLE_FIELD_SIZE_SUBJECT = 100;
		public const int TABLE_FIELD_SIZE_FROM = 50;
		// Field type
		public const OleDbType TABLE_FIELD_TYPE_NUMBER = OleDbType.BigInt;
		public const OleDbType TABLE_FIELD_TYPE_TEXT = OleDbType.Char;
		public const OleDbType TABLE_FIELD_TYPE_DATE = OleDbType.Date;

		public CMessageDB(CConnectionManager mngr)
			: base(mngr.Manager)
		{}

		#region Create
		/// <summary>
		/// Inserts a message without a messageid, so the table assigns it. Returns the result of
		/// ExeCommand.
		/// </summary>
		public bool Create(CMessage msg)
		{
			OleDbCommand comd = GetInsert(TABLE_NAME,
				TABLE_FIELD_THREADID,
				TABLE_FIELD_INREPLYTO,
				TABLE_FIELD_SUBJECT,
				TABLE_FIELD_BODY,
				TABLE_FIELD_DATEPOSTED,
				TABLE_FIELD_FROM,
				TABLE_FIELD_FLAGS);

			// OleDb binds by position, so these calls must match the column order given to
			// GetInsert.
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.ThreadID);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.InReplyTo);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, msg.Subject);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, msg.Body);
			SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, msg.DatePosted);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_FROM, msg.From);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.Flags);
			return ExeCommand(comd);
		}
		#endregion

		#region Update
		/// <summary>
		/// Rewrites every column of the message with msg.MessageID. The id is bound last because
		/// its placeholder is in the WHERE clause, after the SET values.
		/// </summary>
		public bool Update(CMessage msg)
		{
			string where = GetWhere(null, TABLE_FIELD_MESSAGEID);
			OleDbCommand comd = GetUpdate(TABLE_NAME,
				where,
				TABLE_FIELD_THREADID,
				TABLE_FIELD_INREPLYTO,
				TABLE_FIELD_SUBJECT,
				TABLE_FIELD_BODY,
				TABLE_FIELD_DATEPOSTED,
				TABLE_FIELD_FROM,
				TABLE_FIELD_FLAGS);

			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.ThreadID);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.InReplyTo);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_SUBJECT, msg.Subject);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, msg.Body);
			SetParameter(ref comd, TABLE_FIELD_TYPE_DATE, msg.DatePosted);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_FROM, msg.From);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.Flags);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.MessageID);
			return ExeCommand(comd);
		}
		#endregion

		#region Delete
		/// <summary>
		/// Removes every message in the thread, including the first message with inreplyto -1.
		/// </summary>
		public bool DeleteAll(int threadid)
		{
			string where = GetWhere(null, TABLE_FIELD_THREADID);
			OleDbCommand comd = GetDelete(TABLE_NAME, where);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, threadid);
			return ExeCommand(comd);
		}
		/// <summary>
		/// Removes only the replies of a thread. The added condition keeps the row whose inreplyto
		/// is -1, so the thread's first message survives.
		/// </summary>
		public bool DeleteAllNoThread(int threadid)
		{
			string where = GetWhere(null, TABLE_FIELD_THREADID);
			where += " AND [inreplyto]<>-1";
			OleDbCommand comd = GetDelete(TABLE_NAME, where);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, threadid);
			return ExeCommand(comd);
		}
		public bool Delete(int messageid)
		{
			string where = GetWhere(null, TABLE_FIELD_MESSAGEID);
			OleDbCommand comd = GetDelete(TABLE_NAME, where);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, messageid);
			return ExeCommand(comd);
		}
		#endregion

		#region Exist
		/// <summary>
		/// The id is concatenated into the condition text, so 12 gives "[messageid]=12".
		/// </summary>
		public bool Exist(int messageID)
		{
			return Exist(TABLE_NAME, "[messageid]=" + messageID);
		}
		#endregion

		/// <summary>
		/// Returns the message with the given id, or null when none matches.
		/// </summary>
		public CMessage Read(int messageid)
		{
			CMessage msg = null;
			string where = GetWhere(null, TABLE_FIELD_MESSAGEID);
			OleDbCommand comd = GetSelect(TABLE_NAME, where, "*");
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, messageid);
			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				msg = new CMessage();
				// "*" is selected, so these ordinals depend on the table's column order:
				// messageid, threadid, inreplyto, subject, body, dateposted, from, flags.
				msg.MessageID = rd.GetInt32(0);
				msg.ThreadID = rd.GetInt32(1);
				msg.InReplyTo = rd.GetInt32(2);
				msg.Subject = rd.GetString(3);
				msg.Body = rd.GetString(4);
				msg.DatePosted = rd.GetDateTime(5);
				msg.From = rd.GetString(6);
				msg.Flags = rd.GetInt32(7);
			}
			rd.Close();
			return msg;
		}

		/// <summary>
		/// Runs two queries. The first read finds the message's ThreadID, and the second fetches
		/// that thread's first message, the one with inreplyto -1. Returns null if either the
		/// message or that first message is missing.
		/// </summary>
		public CMessage ReadThreadOfMessageByMessageID(int messageid)
		{
			CMessage msg = Read(messageid);
			if (msg == null)
			{
				return null;
			}
			CMessage thread = null;
			// The "AND" joiner combines both fields into one condition. The threadid and the -1
			// must then be bound in that order.
			string where = GetWhere("AND", TABLE_FIELD_THREADID, TABLE_FIELD_INREPLYTO);
			OleDbCommand comd = GetSelect(TABLE_NAME, where, "*");
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, msg.ThreadID);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, -1);
			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				thread = new CMessage();
				thread.MessageID = rd.GetInt32(0);
				thread.ThreadID = rd.GetInt32(1);
				thread.InReplyTo = rd.GetInt32(2);
				thread.Subject = rd.GetString(3);
				thread.Body = rd.GetString(4);
				thread.DatePosted = rd.GetDateTime(5);
				thread.From = rd.GetString(6);
				thread.Flags = rd.GetInt32(7);
			}
			rd.Close();
			return thread;
		}

		/// <summary>
		/// Does the same lookup as above, but starts from a known thread id, so the first query is
		/// skipped.
		/// </summary>
		public CMessage ReadThreadOfMessageByThreadID(int threadid)
		{
			CMessage thread = null;
			string where = GetWhere("AND", TABLE_FIELD_THREADID, TABLE_FIELD_INREPLYTO);
			OleDbCommand comd = GetSelect(TABLE_NAME, where, "*");
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, threadid);
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, -1);
			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				thread = new CMessage();
				thread.MessageID = rd.GetInt32(0);
				thread.ThreadID = rd.GetInt32(1);
				thread.InReplyTo = rd.GetInt32(2);
				thread.Subject = rd.GetString(3);
				thread.Body = rd.GetString(4);
				thread.DatePosted = rd.GetDateTime(5);
				thread.From = rd.GetString(6);
				thread.Flags = rd.GetInt32(7);
			}
			rd.Close();
			return thread;
		}

		/// <summary>
		/// Returns all rows of the thread, first message and replies, as a DataTable. The query
		/// gives no sort order.
		/// </summary>
		public DataTable GetMessage(int threadid)
		{
			string where = GetWhere(null, TABLE_FIELD_THREADID);
			OleDbCommand comd = GetSelect(TABLE_NAME, where, "*");
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, threadid);
			return GetData(comd);
		}

		/// <summary>
		/// Selects the single row with the highest messageid in the thread. Returns null when the
		/// thread has no messages.
		/// </summary>
		public CMessage GetLastPost(int threadid)
		{
			CMessage msg = null;
			string where = GetWhere(null, TABLE_FIELD_THREADID);
			OleDbCommand comd = GetCommand("SELECT TOP 1 * FROM MESSAGES WHERE " + where + " ORDER BY [messageid] DESC");
			SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, threadid);
			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				msg = new CMessage();
				msg.MessageID = rd.GetInt32(0);
				msg.ThreadID = rd.GetInt32(1);
				msg.InReplyTo = rd.GetInt32(2);
				msg.Subject = rd.GetString(3);
				msg.Body = rd.GetString(4);
				msg.DatePosted = rd.GetDateTime(5);
				msg.From = rd.GetString(6);
				msg.Flags = rd.GetInt32(7);
			}
			rd.Close();
			return msg;
		}

		/// <summary>
		/// Finds the message with the highest messageid across several threads at once.
		/// </summary>
		public CMessage GetLastPost(int[] ids)
		{
			CMessage msg = null;
			StringBuilder sb = new StringBuilder();
			// Builds an OR list such as "[threadid]=3 OR [threadid]=7" for ids {3, 7}. An empty
			// array leaves nothing after WHERE, so at least one id is required.
			for (int i = 0; i < ids.Length; i++)
			{
				sb.Append(TABLE_FIELD_THREADID);
				sb.Append("=");
				sb.Append(ids[i]);
				if (i < ids.Length-1)
				{
					sb.Append(" OR ");
				}
			}
			string where = sb.ToString();
			OleDbCommand comd = GetCommand("SELECT TOP 1 * FROM MESSAGES WHERE " + where + " ORDER BY [messageid] DESC");
			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				msg = new CMessage();
				msg.MessageID = rd.GetInt32(0);
				msg.ThreadID = rd.GetInt32(1);
				msg.InReplyTo = rd.GetInt32(2);
				msg.Subject = rd.GetString(3);
				msg.Body = rd.GetString(4);
				msg.DatePosted = rd.GetDateTime(5);
				msg.From = rd.GetString(6);
				msg.Flags = rd.GetInt32(7);
			}
			rd.Close();
			return msg;
		}
	}
}
