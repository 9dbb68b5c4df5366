/*
 * Manages the TeleRoom records of a domain; they are not tied to any user. Each public method
 * opens its own ConnectionManager, runs one TeleRoomDB operation, and disposes the connection in a
 * finally block. A failed open gives false or null. Add and Update first reject rooms whose name
 * is blank.
 */
using System;
using IMServer.Data;

namespace IMServer.DB
{
	public class TeleRoomManager : ITeleRoomManager
	{
		public TeleRoomManager(string domain)
		{
			_domain = domain;
		}

		/// <summary>
		/// room and room.Name must be non-null, since Name is trimmed; a name such as "  " trims to
		/// length 0 and fails.
		/// </summary>
		private bool isValidRoom(TeleRoom room)
		{
			return (room.Name.Trim().Length != 0);
		}

		#region ITeleRoomManager Members

		public bool Add(TeleRoom room)
		{
			if( !isValidRoom(room) )
				return false;

			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					// A name already in use makes exist true, so add is skipped and Add returns
					// false; Update makes no such name check.
					flag = ((!db.exist(room.Name)) && (db.add(room)));
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public bool Update(TeleRoom room)
		{
			if( !isValidRoom(room) )
				return false;

			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					flag = db.update(room);
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public bool Remove(int id)
		{
			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					// An unknown id gives false, because remove runs only when exist(id) is true.
					flag = ((db.exist(id)) && (db.remove(id)));
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		public TeleRoom GetRoom(int id)
		{
			TeleRoom troom = null;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return null;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					troom = db.getRoom(id);
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return troom;
		}

		public TeleRoom[] GetRooms(string[] keys)
		{
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return null;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					return db.getRooms(keys);
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
		}
		
		public TeleRoom[] GetRooms()
		{
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return null;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					return db.getRooms();
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}

		}
		public bool Exist(string name)
		{
			// A blank name returns false without opening a connection; a null name would throw on
			// Trim.
			if( name.Trim().Length == 0 )
				return false;

			bool flag = false;
			ConnectionManager cm = new ConnectionManager(_domain);
			try
			{
				if(!cm.Open())
					return false;
				using(TeleRoomDB db = new TeleRoomDB(cm))
				{
					flag = db.exist(name);
				}
			}
			finally
			{
				if(cm != null)cm.Dispose();
			}
			return flag;
		}

		#endregion

		private string _domain;		
	}
}
