/*
 * Contract for one user's buddy list, implemented by BuddyManager.
 */
namespace IMServer.DB
{
	public interface IBuddyManager
	{
		bool AddBuddy(string person);
		bool RemoveBuddy(string person);
		bool IsBuddyExist(string person);
		string[] GetUserBuddies();
	}
}
