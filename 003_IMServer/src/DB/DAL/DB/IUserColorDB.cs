
namespace IMServer.DB.DAL.DB
{
	/// <summary>
	/// Stores one colour per user ID.
	/// </summary>
	internal interface IUserColorDB	
	{
		/// <summary>
		/// Adds new
		/// </summary>
		bool Add(Data.UserColor uc);
			  
		/// <summary>
		/// Remove
		/// </summary>
		bool Remove(string userid);
				
		/// <summary>
		/// Update
		/// </summary>
		bool Update(Data.UserColor uc);
		
		/// <summary>
		/// Get user color
		/// </summary>
		string GetColor(string userid);	
	}
}
