/*
 * Maps TeleRoom objects to rows of the PublicChannels table: insert, update and delete by id,
 * existence checks by name or id, and lookups of one room, of rooms matching a set of list keys,
 * or of all rooms. Values are bound in the exact order of the placeholders because OleDb
 * parameters are positional. The read methods fill a TeleRoom from columns 0 to 7 by position, so
 * they rely on the table order: id, name, description, list key, enter key, moderator key,
 * password, date. The multi-row lookups return null when nothing matches, not an empty array.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using IMServer.Data;
using WB.Library.Data;

namespace IMServer.DB
{
    public class TeleRoomDB : OleDbDomainBase
    {
        public TeleRoomDB(ConnectionManager mngr)
            : base(mngr.Manager)
        {
        }

        /// <summary>
        /// The id column is left out of the insert, so room.ID is not written and stays as it was
        /// on the passed object. The stored date comes from room.Date, which a new TeleRoom sets to
        /// its construction time.
        /// </summary>
        public bool add(TeleRoom room)
        {
            OleDbCommand com = base.GetInsert(TableSchema_PublicChannels.TABLE_NAME, new string[] {
                TableSchema_PublicChannels.TABLE_FIELD_NAME,
                TableSchema_PublicChannels.TABLE_FIELD_DESCRIPTION,
                TableSchema_PublicChannels.TABLE_FIELD_LISTKEY,
                TableSchema_PublicChannels.TABLE_FIELD_ENTERKEY,
                TableSchema_PublicChannels.TABLE_FIELD_MODKEY,
                TableSchema_PublicChannels.TABLE_FIELD_PASSWORD,
                TableSchema_PublicChannels.TABLE_FIELD_DATETIME});

            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_NAME, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.Name);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_DESCRIPTION, TableSchema_PublicChannels.TABLE_FIELD_SIZE2, room.Description);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_LISTKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.ListKey);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_ENTERKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.EnterKey);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_MODKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.ModeratorKey);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_PASSWORD, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.Password);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_DATETIME, room.Date);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Only the name column is selected, because the outcome comes from the base Exist check on
        /// the name bound with size 50.
        /// </summary>
        public bool exist(string name)
        {
            string where = base.GetWhere(TableSchema_PublicChannels.TABLE_FIELD_NAME);
            OleDbCommand com = base.GetSelect(TableSchema_PublicChannels.TABLE_NAME, where,
                new string[] { TableSchema_PublicChannels.TABLE_FIELD_NAME });

            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_NAME, TableSchema_PublicChannels.TABLE_FIELD_SIZE, name);

            return base.Exist(com);
        }

        public bool exist(int id)
        {
            string where = base.GetWhere(TableSchema_PublicChannels.TABLE_FIELD_ID);
            OleDbCommand com = base.GetSelect(TableSchema_PublicChannels.TABLE_NAME, where,
                new string[] { TableSchema_PublicChannels.TABLE_FIELD_ID });

            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_ID, id);

            return base.Exist(com);
        }

        /// <summary>
        /// All seven data columns are rewritten from the room, so any field left at its default
        /// overwrites the stored value. The id is bound last because it belongs to the WHERE
        /// clause, which follows the SET list.
        /// </summary>
        public bool update(TeleRoom room)
        {
            string where = base.GetWhere(TableSchema_PublicChannels.TABLE_FIELD_ID);
            OleDbCommand com = base.GetUpdate(TableSchema_PublicChannels.TABLE_NAME, where, 
                new string[] { 
                TableSchema_PublicChannels.TABLE_FIELD_NAME,
                TableSchema_PublicChannels.TABLE_FIELD_DESCRIPTION,
                TableSchema_PublicChannels.TABLE_FIELD_LISTKEY,
                TableSchema_PublicChannels.TABLE_FIELD_ENTERKEY,
                TableSchema_PublicChannels.TABLE_FIELD_MODKEY,
                TableSchema_PublicChannels.TABLE_FIELD_PASSWORD,
                TableSchema_PublicChannels.TABLE_FIELD_DATETIME});

            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_NAME, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.Name);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_DESCRIPTION, TableSchema_PublicChannels.TABLE_FIELD_SIZE2, room.Description);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_LISTKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.ListKey);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_ENTERKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.EnterKey);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_MODKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.ModeratorKey);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_PASSWORD, TableSchema_PublicChannels.TABLE_FIELD_SIZE, room.Password);
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_DATETIME, room.Date);

            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_ID, room.ID);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Deletes by id only; names, keys and password play no part.
        /// </summary>
        public bool remove(int id)
        {
            string where = base.GetWhere(TableSchema_PublicChannels.TABLE_FIELD_ID);
            OleDbCommand com = base.GetDelete(TableSchema_PublicChannels.TABLE_NAME, where);
            
            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_ID, id);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Returns null when no row has this id. OleDbDataReader.GetString throws on a database
        /// NULL, so every text column must hold a value for the row to load.
        /// </summary>
        public TeleRoom getRoom(int id)
        {
            TeleRoom room = null;

            string where = base.GetWhere(TableSchema_PublicChannels.TABLE_FIELD_ID);
            OleDbCommand com = base.GetSelect(TableSchema_PublicChannels.TABLE_NAME, where, new string[] { "*" });

            base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_ID, id);

            OleDbDataReader rd = com.ExecuteReader();

            if (rd.Read())
            {
                room = new TeleRoom();
                room.ID = rd.GetInt32(0);
                room.Name = rd.GetString(1);
                room.Description = rd.GetString(2);
                room.ListKey = rd.GetString(3);
                room.EnterKey = rd.GetString(4);
                room.ModeratorKey = rd.GetString(5);
                room.Password = rd.GetString(6);
                room.Date = rd.GetDateTime(7);
            }

            rd.Close();

            return room;
        }

        /// <summary>
        /// A null or empty key array returns null before any query runs.
        /// </summary>
        public TeleRoom[] getRooms(string[] keys)
        {
            if (keys == null || keys.Length == 0) return null;

            List<TeleRoom> rooms = new List<TeleRoom>();

            // Builds one placeholder per key, joined with OR. For keys {"a","b","c"} the filter is
            // "[listkey]=? OR [listkey]=? OR [listkey]=?", and the loop below binds three
            // parameters in the same order.
            string where = "";
            for (int i = 0; i < keys.Length; i++)
            {
                string fd = TableSchema_PublicChannels.TABLE_FIELD_LISTKEY + "=?";
                if (i != keys.Length - 1) fd += " OR ";
                where += fd;
            }

            OleDbCommand com = base.GetSelect(TableSchema_PublicChannels.TABLE_NAME, where, new string[] { "*" });
            for (int i = 0; i < keys.Length; i++)
            {
                // A null key is bound as an empty string so that every placeholder still receives
                // a value.
                base.SetParameter(ref com, TableSchema_PublicChannels.TABLE_FIELD_TYPE_LISTKEY, TableSchema_PublicChannels.TABLE_FIELD_SIZE, keys[i] ?? "");
            }
            OleDbDataReader rd = com.ExecuteReader();

            while (rd.Read())
            {
                TeleRoom room = new TeleRoom();
                room.ID = rd.GetInt32(0);
                room.Name = rd.GetString(1);
                room.Description = rd.GetString(2);
                room.ListKey = rd.GetString(3);
                room.EnterKey = rd.GetString(4);
                room.ModeratorKey = rd.GetString(5);
                room.Password = rd.GetString(6);
                room.Date = rd.GetDateTime(7);

                rooms.Add(room);
            }

            rd.Close();

            if (rooms.Count == 0) return null;
            return rooms.ToArray();
        }

        /// <summary>
        /// Passes null as the filter to GetSelect, then reads each returned row the same way
        /// getRoom does.
        /// </summary>
        public TeleRoom[] getRooms()
        {
            List<TeleRoom> rooms = new List<TeleRoom>();

            OleDbCommand com = base.GetSelect(TableSchema_PublicChannels.TABLE_NAME, null, new string[] { "*" });
            OleDbDataReader rd = com.ExecuteReader();

            while (rd.Read())
            {
                TeleRoom room = new TeleRoom();
                room.ID = rd.GetInt32(0);
                room.Name = rd.GetString(1);
                room.Description = rd.GetString(2);
                room.ListKey = rd.GetString(3);
                room.EnterKey = rd.GetString(4);
                room.ModeratorKey = rd.GetString(5);
                room.Password = rd.GetString(6);
                room.Date = rd.GetDateTime(7);

                rooms.Add(room);
            }

            rd.Close();

            if (rooms.Count == 0) return null;
            return rooms.ToArray();
        }
    }
}
