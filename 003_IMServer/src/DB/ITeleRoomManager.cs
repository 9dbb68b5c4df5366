/*
 * Contract for adding, updating, removing and looking up TeleRoom records by id, keys or name.
 */
using IMServer.Data;

namespace IMServer.DB
{
	public interface ITeleRoomManager
	{
		bool Add(TeleRoom room);
		bool Update(TeleRoom room);
		bool Remove(int id);
		TeleRoom GetRoom(int id);
		TeleRoom[] GetRooms(string[] keys);
		TeleRoom[] GetRooms();
		bool Exist(string name);
	}
}
