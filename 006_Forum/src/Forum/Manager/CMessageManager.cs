using System;
using System.Collections.Generic;

using Forum.Data;
using Forum.DB;

namespace Forum.Manager
{
	public class CMessageManager
	{
		private string domain;
		public CMessageManager(string domain)
		{
			this.domain = domain;
		}

		/// <summary>
		/// Create a message.
		/// 
		/// Note: you have to check closed flag of thread and permission 
		/// before call this method.
		/// 
		/// This function will not check thread closed or not and 
		/// permission any no more.
		/// </summary>
		/// <param name="forumID"></param>
		/// <param name="threadID"></param>
		/// <param name="inreplyto">this field is -1 if it is reply of thread. 
		/// And have no any subject field. If this field is MessageID, it's 
		/// reply of message.</param>
		/// <param name="userid"></param>
		/// <param name="subject"></param>
		/// <param name="body"></param>
		/// <param name="tick"></param>
		/// <returns></returns>
		public bool Create(int forumID, int threadID, int inreplyto, string userid, string subject, string body, long tick)
		{
			bool s = false;
			// Open(true) starts a transaction; only Close(true) below commits it, so any early
			// exit or failed step leaves the message and totals uncommitted together.
			using(CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(true)) return false;

				// Get Objects
				using (CMessageDB msg = new CMessageDB(mngr))
				using (CForumDB forum = new CForumDB(mngr))
				using (CThreadDB thr = new CThreadDB(mngr))
				{
					// New message
					CMessage m = new CMessage(-1, 
												threadID, 
												inreplyto, 
												0, 
												subject, 
												body, 
												userid, 
												new DateTime(tick));
					// The message row is written first; forum and thread totals are bumped only
					// after it succeeds, so counts never include a message that was not stored.
					s = msg.Create(m);

					if(s)
					{
						// Update forum
						CForum f = forum.GetForum(forumID);					
						// Each successful post adds exactly one to the forum's PostCount; a null
						// forum here would throw before any commit.
						f.PostCount++;
						s = forum.Update(f);

						if (s)
						{
							// Update thread
							CThread t = thr.GetThread(threadID);
							t.TotalPost++;
							// LastActivity takes the caller's tick, not the clock, so the thread
							// time matches the message's DatePosted.
							t.LastActivity = new DateTime(tick);
							s = thr.Update(t);

							if (s)
								mngr.Close(true);
						}
					}
				}
			}

			return s;
		} // Create

		public bool Delete(int messageID)
		{
			bool s = false;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(true)) return false;

				// Get objects
				using (CMessageDB msg = new CMessageDB(mngr))
				using (CForumDB forum = new CForumDB(mngr))
				using (CThreadDB thr = new CThreadDB(mngr))
				{
					// Do it
					s = processDeleteMsg(messageID, mngr, msg, forum, thr);
				}
			}

			return s;
		} // Delete

		/// <summary>
		/// Shares the caller's transaction; commits through mngr.Close only when the message,
		/// thread and forum steps all succeed.
		/// </summary>
		private bool processDeleteMsg(int messageID, CConnectionManager mngr, CMessageDB msg, CForumDB frm, CThreadDB thr)
		{
			bool rs = false;

			// -1 is the "no message" marker, so it is rejected before any read.
			if (messageID == -1 || msg == null || frm == null || thr == null)
				return false;

			// Check which message we should delete
			CMessage m = msg.Read(messageID);
			if (m == null) return false;
			
			// Delete the message
			rs = msg.Delete(m.MessageID);
			int threadID = m.ThreadID;

			if (rs)
			{
				// Delete the thread if this message is a thread starter.
				CThread t = thr.GetThread(threadID);
				
				if (t == null) return false;
				// A message with InReplyTo other than -1 is a reply: only the thread's TotalPost
				// drops, and never below 1.
				if (m.InReplyTo != -1)
				{
					if (t.TotalPost > 1)
					{
						t.TotalPost--;
						rs = thr.Update(t);
					}
					else rs = true;					
				}
				else
				{
					// InReplyTo of -1 marks the thread starter, so deleting it removes the whole
					// thread record.
					rs = thr.Delete(t.ThreadID); 		
				}
				

				if (rs)
				{
					CForum f = frm.GetForum(t.ForumID);
					if (f != null)
					{
						// Removing a starter takes one thread and one post off the forum; counters
						// are clamped so they never go below zero.
						if (m.InReplyTo == -1)
						{
							if (f.ThreadCount > 0) f.ThreadCount--;
							if (f.PostCount > 0) f.PostCount--;													
							// -1 means the forum has no known last active thread after this
							// delete.
							f.LastActiveThread = -1;
						}
						else
						{
							if (f.PostCount > 0) f.PostCount--;
						}
						
						rs = frm.Update(f);
					}

					if (rs)
						mngr.Close(rs);
				}
			}

			return rs;
		} // processDeleteMsg

		public bool Update(int messageID, int flags)
		{
			bool s = false;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				// Open(false) runs without a transaction; a single row update needs no commit
				// step.
				if (!mngr.Open(false)) return false;
				
				// Get objects
				using (CMessageDB msg = new CMessageDB(mngr))
				{
					// Update flags
					CMessage m = msg.Read(messageID);
					if (m == null) return false;
					m.Flags = flags;
					
					s = msg.Update(m);
				}
			} // using (CConnectionManager mngr = new CConnectionManager(this.domain))

			return s;
		} // Update

		public bool Update(int messageID, string subject, string body)
		{
			bool s = false;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(false)) return false;
				
				// Get objects
				using (CMessageDB msg = new CMessageDB(mngr))
				{
					// Update message
					CMessage m = msg.Read(messageID);
					if (m == null) return false;
					m.Body = body;
					m.Subject = subject;
					// Editing resets DatePosted to the server's current time, so an edited message
					// shows its edit time.
					m.DatePosted = DateTime.Now;

					s = msg.Update(m);
				}
			} // using (CConnectionManager mngr = new CConnectionManager(this.domain))

			return s;
		} // Update

		public CMessage Read(int messageID)
		{
			CMessage msg = null;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(false)) return null;

				// Read message
				using (CMessageDB mdb = new CMessageDB(mngr))
				{
					msg = mdb.Read(messageID);
				}
			}
			
			return msg;
		} // Read

		public CMessage ReadThreadOfMessage(int messageID, int threadID)
		{
			CMessage msg = null;

			// This data should be only one not both.
			if (messageID != -1 && threadID != -1) return null;
			if (messageID == -1 && threadID == -1) return null;
			
			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(false)) return null;
				
				using (CMessageDB mdb = new CMessageDB(mngr))
				{
					if (messageID != -1)
						msg = mdb.ReadThreadOfMessageByMessageID(messageID);
					else
						msg = mdb.ReadThreadOfMessageByThreadID(threadID);
				}
			}
			
			return msg;
		} // ReadThreadOfMessage


		public CMessage LastPostByThread(int threadid)
		{
			CMessage msg = null;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(false)) return null;

				// Get Objects
				using (CMessageDB msgDB = new CMessageDB(mngr))
				{
					// Get last post
					msg = msgDB.GetLastPost(threadid);
				}
			}

			return msg;
		} // LastPostByThread

		public CMessage LastPostByForum(int forumid)
		{			
			CMessage msg = null;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(false)) return null;

				// Get Objects
				using (CMessageDB msgDB = new CMessageDB(mngr))
				using (CThreadDB thrDB = new CThreadDB(mngr))
				{
					// Get threads
					int[] rs = thrDB.GetThreadsID(forumid);

					// With no threads there is nothing to search, and null is returned instead of
					// querying an empty ID list.
					if (rs == null || rs.Length == 0)
						return null;
					
					msg = msgDB.GetLastPost(rs);
				}
			}

			return msg;
		} // LastPostByForum

		public CMessage[] ReadAll(int threadID)
		{
			System.Data.DataTable dt = null;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(false)) return null;

				// Read all message from database.
				using (CMessageDB mdb = new CMessageDB(mngr))
				{
					dt = mdb.GetMessage(threadID);

					// A failed query yields null, while a thread with no messages yields an empty
					// array.
					if (dt == null) return null;
				}
			}

			List<CMessage> msgs = new List<CMessage>();
			foreach (System.Data.DataRow dr in dt.Rows)
			{				
				msgs.Add(new CMessage(dr));
			}

			return msgs.ToArray();
		} // ReadAll

	} // CMessageManager
} // namespace
