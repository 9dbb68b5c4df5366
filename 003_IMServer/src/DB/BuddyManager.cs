/*
 * Manages one user's buddy list in a domain. Each method opens a new ConnectionManager, runs one
 * BuddyDB operation bound to the user with the true flag, and disposes the connection in the
 * finally block. No connection is kept between calls.
 */
namespace IMServer.DB
{
	/// <summary>
	/// A wrapper class for BuddyDB class
	/// </summary>
	public class BuddyManager: IBuddyManager
	{
		/// <summary>
		/// Stores only the user and domain; no connection is opened until a method runs.
		/// </summary>
		public BuddyManager(string user, string domain)
		{
			_user = user;
			_domain = domain;
		}
		private string _user;
		private string _domain;

		//IBuddyManager Members

		public bool AddBuddy(string person)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					//find user ID
					WB.Library.Accounting acc = new WB.Library.Accounting(_domain);
					if(!acc.IsUserExist(person))
						return false;
					// The name is replaced by its User_ID value before the lookup, so the stored
					// entry uses that ID; RemoveBuddy and IsBuddyExist pass person through
					// unchanged.
					person = acc.GetUserIDField(person, WB.Library.Managers.UserIDField.User_ID);

					// exist runs first and add runs only when it is false, so a person already
					// listed yields false instead of a second entry.
					flag = ((!db.exist(person, true)) && (db.add(person, true)));
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public bool RemoveBuddy(string person)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					flag = ((db.exist(person, true)) && (db.remove(person, true)));
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public bool IsBuddyExist(string person)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					flag = db.exist(person, true);
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public string[] GetUserBuddies()
		{
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return null;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					return db.getAllBuddies(true);
				}
			}
			finally
			{				
				if(cm != null)cm.Dispose();
			}
		}
		/// <summary>
		/// This method is not part of IBuddyManager, so callers need a BuddyManager reference; it
		/// returns null when the connection cannot be opened.
		/// </summary>
		public string[] GetUserWhoIAmBuddy()
		{
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return null;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					return db.getWhoIAmBuddy(true);
				}
			}
			finally
			{				
				if(cm != null)cm.Dispose();
			}
		}
	}
}
