using IMServer.DB;
namespace IMServer.DB
{
	/// <summary>
	/// Blocking types for BlocksManager
	/// </summary>
	public enum BlockType
	{
		/// <summary>
		/// UserID is set to 1, so Class, IP and Keyboard follow as 2, 3 and 4; stored values depend
		/// on this order.
		/// </summary>
		None = 0,
		UserID = 1,
		Class,
		IP,
		Keyboard
	}

	/// <summary>
	/// Interface for classes providing management blocks for the user.
	/// </summary>
	public interface IBlocksManager
	{
		/// <summary>
		/// The text is read according to type, for example a user ID or an IP.
		/// </summary>
		bool Block(BlockType type, string text, string reason);
		bool UnBlock(BlockType type, string text);
		bool IsBlocked(BlockType type, string text);
	}
}
