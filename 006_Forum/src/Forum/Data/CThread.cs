using System;

using WB.Library;
using WB.Utility;

namespace Forum.Data
{
	public class CThread
	{
		/// <summary>
		/// Index to Thread.  Primary Key.
		/// </summary>
		public int ThreadID;
        
		/// <summary>
		/// Foreign Key to Forum.  Parent Forum to this Thread
		/// </summary>
		public int ForumID;				//Parent forum
        
		/// <summary>
		/// Total post contains in this thread
		/// </summary>
		public int TotalPost;
        
		/// <summary>
		/// Total views this thread gets.
		/// </summary>
		public int Views;				//Total View
        
		/// <summary>
		/// Creation Date
		/// </summary>
		public DateTime CreatedDate;
        
		/// <summary>
		/// Last day/time a post was saved to this thread.
		/// </summary>
		public DateTime LastActivity;
        
		/// <summary>
		/// Subject of the starter.
		/// </summary>
		public string Subject;
		public string Body;

		public int Flags;
		public string From;

		public CThread()
		{}

		/// <summary>
		/// Body, From and Flags keep their defaults, so a thread built here is neither frozen nor
		/// sticky.
		/// </summary>
		public CThread(string subject, DateTime create, DateTime activity,
			int thread, int forum, int totalpost)
		{
			Subject = subject;
			CreatedDate = create;
			LastActivity = activity;
			ForumID = forum;
			TotalPost = totalpost;
			ThreadID = thread;
		}

		/// <summary>
		/// Bit 1 means frozen and bit 2 means sticky, the same layout as CForum and CMessage.
		/// </summary>
		public bool IsFreezed{get{return (Flags & (int)ForumStatus.Freeze) > 0;}}
		public bool IsSticky{get{return (Flags & (int)ForumStatus.Stick) > 0;}}
	}
}
