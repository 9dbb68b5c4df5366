/*
 * Manages the threads of one forum over a fresh database connection per call to the configured
 * domain. Each method opens its own CConnectionManager, builds the thread, message and forum DB
 * objects on it, and disposes them before returning. The writing methods Delete, MakeEmpty,
 * UpdateView and Create open with Open(true). They call Close only after every step has succeeded,
 * so a failure at any step leaves through the using blocks without that call. Besides the rows,
 * they keep the forum's ThreadCount, PostCount and LastActiveThread and the thread's TotalPost in
 * step with each other. GetThreads returns sticky threads ahead of the rest.
 */
using System;
using System.Collections.Generic;

using Forum.DB;
using Forum.Data;

namespace Forum.Manager
{
	public class CThreadManager
	{
		private string domain;
		/// <summary>
		/// This is the forum whose threads GetThreads lists and that Create adds to; Delete and
		/// MakeEmpty use the thread's own ForumID instead.
		/// </summary>
		private int forumid;
		
		public CThreadManager(string domain, int forumID)
		{
			this.domain = domain;
			this.forumid = forumID;
		}

		/// <summary>
		/// Deletes the thread row first, then all its messages, then updates the forum counters.
		/// The forum loses one thread and the thread's TotalPost posts, so a PostCount of 40 with a
		/// TotalPost of 5 becomes 35.
		/// </summary>
		public bool Delete(int threadID)
		{
			bool s = false;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(true)) return false;

				// Get Objects
				using (CThreadDB thr = new CThreadDB(mngr))
				using (CMessageDB msg = new CMessageDB(mngr))
				using (CForumDB forum = new CForumDB(mngr))
				{
					// Get thread
					CThread t = thr.GetThread(threadID);
					// The thread is read before it is deleted because its ForumID, ThreadID and
					// TotalPost drive the forum update after the row is gone. A missing thread
					// stops here with nothing changed.
					if(t == null) return false;

					// Delete thread first
					s = thr.Delete(threadID);
					
					if (s)
					{
						// Delete all messages of thread.
						s = s && msg.DeleteAll(threadID);
						
						if (s)
						{
							// Update forum
							CForum f = forum.GetForum(t.ForumID);
							f.ThreadCount --;
							f.PostCount -= t.TotalPost;
							// Resets the forum's last-active pointer to -1 when it names this
							// thread, so it never points at a deleted one.
							if (f.LastActiveThread == t.ThreadID) f.LastActiveThread = -1;
							s = forum.Update(f);
							if (s)
								mngr.Close(s);
						}
						
					}
				}

			}
			return s;
		} // Delete

		/// <summary>
		/// Removes the thread's messages through DeleteAllNoThread but keeps the thread. It then
		/// takes TotalPost-1 posts off the forum and sets the thread's TotalPost back to 1, so a
		/// TotalPost of 5 takes 4 off PostCount. It returns false when the thread is absent.
		/// </summary>
		public bool MakeEmpty(int threadID)
		{
			bool s = false;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(true)) return false;

				// Get Objects
				using (CThreadDB thr = new CThreadDB(mngr))
				using (CMessageDB msg = new CMessageDB(mngr))
				using (CForumDB forum = new CForumDB(mngr))
				{
					// Get thread
					CThread t = thr.GetThread(threadID);
					if (t != null)
					{
						// Delete all messages of thread.
						s = msg.DeleteAllNoThread(threadID);
						if(s)
						{
							// Update forum
							CForum f = forum.GetForum(t.ForumID);
							f.PostCount -= (t.TotalPost-1);
							if (f.LastActiveThread == t.ThreadID) f.LastActiveThread = -1;
							s = forum.Update(f);
							if (s)
							{
								// update thread also.
								t.TotalPost = 1;
								s = thr.Update(t);
								if (s)
									mngr.Close(s);
							}
						}
					}
				}

			} // using

			return s;
		} // MakeEmpty

		public int GetID(string subject)
		{
			int id = -1;
			using (CConnectionManager mngr = new CConnectionManager(domain))
			{
				if (!mngr.Open()) return -1;

				using (CThreadDB thr = new CThreadDB(mngr))
				{
					id = thr.GetID(subject);
				}
			}

			return id;
		} // GetID

		/// <summary>
		/// Reads the view count and writes it back plus one, returning the new count: a stored 7 is
		/// written and returned as 8. It returns -1 when the connection doesn't open, when the read
		/// gives -1, or when the write fails.
		/// </summary>
		public int UpdateView(int threadid)
		{
			int update = -1;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(true)) return -1;

				// Get Object
				using (CThreadDB thr = new CThreadDB(mngr))
				{
					// Update views
					int views = thr.GetViews(threadid);
					
					if (views != -1 && thr.UpdateViews(threadid, views+1))
					{
						update = views + 1;
						mngr.Close(true);
					}
				}
			}

			return update;
		} // UpdateView

		public CThread GetThread(int threadid)
		{
			CThread th = null;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open()) return null;

				using (CThreadDB thr = new CThreadDB(mngr))
				{
					// Do it!
					th = thr.GetThread(threadid);
				}
			}

			return th;
		} // GetThread

		/// <summary>
		/// Lists the threads of forumid, sticky ones first. A null result from the DB layer is
		/// returned as it is.
		/// </summary>
		public CThread[] GetThreads()
		{
			CThread[] threads = null;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open()) return null;

				using (CThreadDB thr = new CThreadDB(mngr))
				{
					// Get all thread we have			
					threads = thr.GetThreads(forumid);

					if (threads != null)
					{
						// Sort result for sticky problem.
						List<CThread> ts = new List<CThread>();
						ts.AddRange(threads);
						// CSortThreadByFlag ranks only by IsSticky, so this moves sticky threads
						// ahead and compares nothing else.
						ts.Sort(new CSortThreadByFlag());
						return ts.ToArray();
					}
				}
			}

			return threads;
		} // GetThreads

		/// <summary>
		/// Returns false without writing anything when a thread with the same subject already
		/// exists. Otherwise it creates the thread, looks its ID back up by subject, creates the
		/// first message and updates the forum.
		/// </summary>
		public bool Create(int inreplyto, string userid, string subject, string body, long ticks)
		{
			bool s = false;

			using (CConnectionManager mngr = new CConnectionManager(this.domain))
			{
				if (!mngr.Open(true)) return false;

				// Get Objects
				using (CThreadDB tdb = new CThreadDB(mngr))
				using (CForumDB fdb = new CForumDB(mngr))
				using (CMessageDB msg = new CMessageDB(mngr))
				{
					if (!tdb.Exist(subject))
					{
						// Create Thread
						CThread t = new CThread(subject,
												new DateTime(ticks),
												new DateTime(ticks),
												-1,
												this.forumid,
												1);
						t.Body = body;
						t.From = userid;

						s = tdb.Create(t);

						if (s)
						{
							// Create Message
							// Get threadID
							int threadID = tdb.GetID(subject);

							// Create message
							CMessage m = new CMessage(-1, threadID, inreplyto, 0, 
												subject, 
												body, 
												userid, 
												DateTime.Now);

							// The starter message is dated DateTime.Now, while the thread's dates
							// come from ticks.
							s = s && msg.Create(m);

							if (s)
							{
								// Update foreum information
								CForum f = fdb.GetForum(this.forumid);
								// The forum now points at the new thread as last active and counts
								// one more thread and one more post, the starter message.
								f.LastActiveThread = threadID;
								f.ThreadCount ++;
								f.PostCount ++;
								f.LastActivity = t.CreatedDate;
								s = fdb.Update(f);

								if (s)
									mngr.Close(s);
							}
						}
					}
				}
			} // using (CConnectionManager mngr = new CConnectionManager(this.domain)) 
			
			return s;
		} // Create

		/// <summary>
		/// Orders sticky threads before non-sticky ones. A sticky x against a non-sticky y gives
		/// -1, the reverse gives 1, and two threads of the same kind give 0.
		/// </summary>
		private class CSortThreadByFlag : IComparer<CThread>
		{
			#region IComparer<CThread> Members

			public int Compare(CThread x, CThread y)
			{
				bool isSX = x.IsSticky;
				bool isSY = y.IsSticky;

				// Two sticky threads return 0 here. The else below binds to the inner if, so two
				// non-sticky threads also end at 0.
				if (isSX)
					if (isSY) return 0;
				if (isSX && !isSY) return -1;
				if (!isSX)
					if (isSY) return 1;
				else return 0;
				return 0;
			} // Compare

			#endregion

			#region IEqualityComparer<CThread> Members

			public bool Equals(CThread x, CThread y)
			{
				return Object.Equals(x,y);
			}

			public int GetHashCode(CThread obj)
			{
				return obj.GetHashCode();
			}

			#endregion
		} // CSortThreadByFlag

	} // CThreadManger


} // Forum.Manager
