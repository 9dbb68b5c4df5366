/*
 * Manages one user's ignore list in a domain through the same BuddyDB storage as BuddyManager,
 * passing false where BuddyManager passes true. Each method opens its own ConnectionManager,
 * returns false or null if it cannot open, and disposes it in finally.
 */
namespace IMServer.DB
{
	/// <summary>
	/// A wrapper class for BuddyDB class
	/// </summary>
	public class IgnoredManager: IIgnoredManager
	{
		public IgnoredManager(string user, string domain)
		{
			_user = user;
			_domain = domain;
		}
		private string _user;
		private string _domain;

		//IIgnoredManager Members

		public bool AddIgnored(string person)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					// person is stored as given, without the accounting lookup that AddBuddy does;
					// if it is already present, exist is true, add is skipped and the result is
					// false.
					flag = ((!db.exist(person, false)) && (db.add(person, false)));
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public bool RemoveIgnored(string person)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					flag = ((db.exist(person, false)) && (db.remove(person, false)));
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public bool IsIgnoredExist(string person)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					flag = db.exist(person, false);
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public string[] GetUserIgnored()
		{
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return null;
				using(BuddyDB db = new BuddyDB(_user, cm))
				{
					// Passing false reads the ignore entries through the same getAllBuddies call
					// that BuddyManager makes with true.
					return db.getAllBuddies(false);
				}
			}
			finally
			{				
				if(cm != null)cm.Dispose();
			}
		}
	}
}
