using System;
namespace Forum.Data
{
	public class CForum
	{
		public int ForumID;				//index to forum
		public int PermissionID;		//index to permission handler
		public int CategoryID;			//which category should Forum show
		public int ThreadCount;			//total number of threads
		public int PostCount;			//total number of post from those threads
		public int LastActiveThread;	//Last Active Thread
		public int Flags;				//flags define
		public string Name;				//forum name
		public string Description;		//short description of forum
		public DateTime CreatedDate;	//Date when the discussion formed
		public DateTime LastActivity;	//time of the latest activity

		public CForum()
		{}
        
		public CForum(int category, int permission, string name,
			string description)
		{
			CategoryID = category;   // the category in which the forum is created
			Name = name;
			Description = description;
			PermissionID = permission;
			// Both times are local server time.
			CreatedDate = DateTime.Now;
			LastActivity = DateTime.Now;
			ThreadCount = 0;
			PostCount = 0;
			LastActiveThread = -1;
			Flags = 0;
			ForumID = -1;
		}
        
		/// <summary>
		/// Packs sticky and freeze into the int stored in Flags. The value starts at 0, so the
		/// clearing branches change nothing.
		/// </summary>
		public static int GetForumStatus(bool sticky, bool freeze)
		{
			ForumStatus status = 0;

			if (sticky)
			{
				status = status | ForumStatus.Stick;
			}
			else
			{
				status = status & ~ForumStatus.Stick;
			}

			if (freeze)
			{
				status = status | ForumStatus.Freeze;
			}
			else
			{
				status = status & ~ForumStatus.Freeze;
			}

			return (int)status;
		}

		/// <summary>
		/// Bit 1 means frozen and bit 2 means sticky, the same layout CMessage and CThread use.
		/// </summary>
		public bool IsFreezed{get{return (Flags & (int)ForumStatus.Freeze) > 0;}}
		public bool IsSticky{get{return (Flags & (int)ForumStatus.Stick) > 0;}}
	}
}
