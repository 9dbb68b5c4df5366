namespace IMServer.DB
{
	/// <summary>
	/// Provides functionality for manipulations with ignore lists.
	/// </summary>
	public interface IIgnoredManager
	{
		bool AddIgnored(string person);
		bool RemoveIgnored(string person);
		bool IsIgnoredExist(string person);
		/// <summary>
		/// Null from an implementation means the store could not be reached.
		/// </summary>
		string[] GetUserIgnored();
	}
}
