/*
 * Message record, built either from a database row or field by field; IsFreezed and IsSticky test
 * bits of Flags.
 */
using System;
using WB.Utility;

using System.Data;

namespace Forum.Data
{
	public class CMessage
	{
		public int MessageID;
		public int ThreadID;
		public int InReplyTo;
		public int Flags;
		public string Body;
		public string Subject;
		public string From;      // Userid            
		/// <summary>
		/// Neither constructor sets Level, so it stays 0 unless assigned.
		/// </summary>
		public int Level;		// Nesting levels of the thread hierachy
		public DateTime DatePosted;
        
		public CMessage()
		{}

		public CMessage(DataRow row)
		{
			// assume 0 as msgid
			MessageID = (int)row[0];
			// The row constructor needs its columns in a fixed order: id, thread, reply target,
			// subject, body, post date, sender, flags. Each cast throws if a column holds another
			// type, DBNull included.
			ThreadID = (int)row[1];
			InReplyTo = (int)row[2];
			Subject = (string)row[3];
			Body = (string)row[4];
			DatePosted = (DateTime)row[5];
			From = (string)row[6];
			Flags = (int)row[7];
		}
        
		public CMessage(int msgid, int threadid, int inreplyto, int flag,
			string subject, string body, string userid, DateTime posted)
		{
			MessageID = msgid;
			ThreadID = threadid;
			InReplyTo = inreplyto;
			Flags = flag;
			Body = body;
			Subject = subject;
			From = userid;
			DatePosted = posted;
		}

		public bool IsFreezed{get{return (Flags & (int)ForumStatus.Freeze) > 0;}}
		public bool IsSticky{get{return (Flags & (int)ForumStatus.Stick) > 0;}}
	}
}
