/*
 * Reads and writes forum permission sets in the [ForumPermission] table through the query helpers
 * inherited from OleDbDomainBase. Each method follows the same path: build an insert, update,
 * select or delete command from the column constants, bind parameters in order with SetParameter,
 * then run it with ExeCommand, Exist or a data reader. Every permission flag, as well as the name,
 * description and moderator, is stored as text. Only the numeric permission id is bound as an
 * integer. Readers are closed before each method returns its result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Forum.Data;

namespace Forum.DB
{
	internal class CForumPermissionDB : WB.Library.Data.OleDbDomainBase
	{
		// Table
		public const string TABLE_NAME = "[ForumPermission]";
		// Field name
		public const string TABLE_FIELD_PERMISSIONID = "[permissionid]";
		/// <summary>
		/// Column names are written in brackets so that words such as name and description are read
		/// as identifiers in the generated SQL.
		/// </summary>
		public const string TABLE_FIELD_NAME = "[name]";
		public const string TABLE_FIELD_DESCRIPTION = "[description]";
		public const string TABLE_FIELD_MODERATOR = "[moderator]";
		public const string TABLE_FIELD_EDITFORUMCONFIG = "[EditForumConfig]";
		public const string TABLE_FIELD_EDITFORUMMODERATORS = "[EditForumModerators]";
		public const string TABLE_FIELD_EDITRESTRICTEDACCESS = "[EditRestrictedAccess]";
		public const string TABLE_FIELD_EDITFORUMPERMISSION = "[EditForumPermission]";
		public const string TABLE_FIELD_CREATENEWTHREAD = "[CreateNewThread]";
		public const string TABLE_FIELD_REPLYTHREADSAME = "[ReplyThreadSame]";
		public const string TABLE_FIELD_REPLYTHREADOTHERS = "[ReplyThreadOthers]";
		public const string TABLE_FIELD_HAVEFORMEACCESS = "[HaveForumAccess]";
		public const string TABLE_FIELD_VIEWFORUM = "[ViewForum]";
		public const string TABLE_FIELD_EDITOWNMESSAGES = "[EditOwnMessages]";
		public const string TABLE_FIELD_EDITOTHERSMESSAGES = "[EditOthersMessages]";
		public const string TABLE_FIELD_DELETEOWNMESSAGES = "[DeleteOwnMessages]";
		public const string TABLE_FIELD_DELETEOTHERSMESSAGES = "[DeleteOthersMessages]";
		public const string TABLE_FIELD_FREEZETHREAD = "[FreezeThread]";
		public const string TABLE_FIELD_DELETETHREAD = "[DeleteThread]";
		public const string TABLE_FIELD_STICKYTHREAD = "[StickyThread]";
		public const string TABLE_FIELD_CANATTACHFILE = "[CanAttachFile]";
		// Field Type
		public const OleDbType TABLE_FIELD_TYPE_NUMBER = OleDbType.Integer;
		/// <summary>
		/// Every permission column, name and description included, is bound with this Char type and
		/// TABLE_FIELD_SIZE_TEXT. Ids are bound with OleDbType.Integer directly.
		/// </summary>
		public const OleDbType TABLE_FIELD_TYPE_TEXT = OleDbType.Char;
		// Field Size
		public const int TABLE_FIELD_SIZE_TEXT = 50;
		public const int TABLE_FIELD_SIZE_TEXT_DESC = 50;

		/// <summary>
		/// Hands the manager wrapped by the connection manager to the base class, which builds and
		/// executes all commands below.
		/// </summary>
		public CForumPermissionDB(CConnectionManager mngr)
			: base(mngr.Manager)
		{}

		/// <summary>
		/// Inserts one permission row and returns the result of ExeCommand. The permissionid column
		/// is not in the insert list, so the table supplies the new row's id.
		/// </summary>
		public bool Create(CForumPermission access)
		{
			OleDbCommand comd = GetInsert
				(TABLE_NAME,
				 TABLE_FIELD_NAME,
				 TABLE_FIELD_DESCRIPTION,
				 TABLE_FIELD_MODERATOR,
				 TABLE_FIELD_CANATTACHFILE,
				 TABLE_FIELD_CREATENEWTHREAD,
				 TABLE_FIELD_DELETEOTHERSMESSAGES,
				 TABLE_FIELD_DELETEOWNMESSAGES,
				 TABLE_FIELD_DELETETHREAD,
				 TABLE_FIELD_EDITFORUMCONFIG,
				 TABLE_FIELD_EDITFORUMMODERATORS,
				 TABLE_FIELD_EDITFORUMPERMISSION,
				 TABLE_FIELD_EDITOTHERSMESSAGES,
				 TABLE_FIELD_EDITOWNMESSAGES,
				 TABLE_FIELD_EDITRESTRICTEDACCESS,
				 TABLE_FIELD_FREEZETHREAD,
				 TABLE_FIELD_HAVEFORMEACCESS,
				 TABLE_FIELD_REPLYTHREADOTHERS,
				 TABLE_FIELD_REPLYTHREADSAME,
				 TABLE_FIELD_STICKYTHREAD,
				 TABLE_FIELD_VIEWFORUM);
			// OleDb matches parameters by position, so these calls must follow the column list
			// above exactly. Reordering one list without the other writes each flag into a
			// neighbouring column.
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.Name);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT,access.Description);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.Moderator);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.CanAttachFile);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.CreateNewThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.DeleteOthersMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.DeleteOwnMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.DeleteThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditForumConfig);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditForumModerators);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditForumPermission);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditOthersMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditOwnMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditRestrictedAccess);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.FreezeThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.HaveForumAccess);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.ReplyThreadOthers);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.ReplyThreadSame);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.StickyThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.ViewForum);
			return ExeCommand(comd);
		}

		/// <summary>
		/// Overwrites every column of the row whose id equals access.PermissionID, using the same
		/// column order as Create.
		/// </summary>
		public bool Update(CForumPermission access)
		{
			// A null joiner gives a single-field condition on permissionid. Its parameter is bound
			// after all the SET values.
			string where = GetWhere(null, TABLE_FIELD_PERMISSIONID);
			OleDbCommand comd = GetUpdate
				(TABLE_NAME,
				 where,
				 TABLE_FIELD_NAME,
				 TABLE_FIELD_DESCRIPTION,
				 TABLE_FIELD_MODERATOR,
				 TABLE_FIELD_CANATTACHFILE,
				 TABLE_FIELD_CREATENEWTHREAD,
				 TABLE_FIELD_DELETEOTHERSMESSAGES,
				 TABLE_FIELD_DELETEOWNMESSAGES,
				 TABLE_FIELD_DELETETHREAD,
				 TABLE_FIELD_EDITFORUMCONFIG,
				 TABLE_FIELD_EDITFORUMMODERATORS,
				 TABLE_FIELD_EDITFORUMPERMISSION,
				 TABLE_FIELD_EDITOTHERSMESSAGES,
				 TABLE_FIELD_EDITOWNMESSAGES,
				 TABLE_FIELD_EDITRESTRICTEDACCESS,
				 TABLE_FIELD_FREEZETHREAD,
				 TABLE_FIELD_HAVEFORMEACCESS,
				 TABLE_FIELD_REPLYTHREADOTHERS,
				 TABLE_FIELD_REPLYTHREADSAME,
				 TABLE_FIELD_STICKYTHREAD,
				 TABLE_FIELD_VIEWFORUM);

			// These values are bound in the same order as the column list passed to GetUpdate, for
			// the same positional reason as in Create.
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.Name);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT,access.Description);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.Moderator);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.CanAttachFile);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.CreateNewThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.DeleteOthersMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.DeleteOwnMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.DeleteThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditForumConfig);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditForumModerators);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditForumPermission);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditOthersMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditOwnMessages);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.EditRestrictedAccess);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.FreezeThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.HaveForumAccess);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.ReplyThreadOthers);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.ReplyThreadSame);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.StickyThread);
			SetParameter(ref comd, TABLE_FIELD_TYPE_TEXT, TABLE_FIELD_SIZE_TEXT, access.ViewForum);
			// The id is bound last because its placeholder sits in the WHERE clause, after all the
			// SET placeholders.
			SetParameter(ref comd, OleDbType.Integer, access.PermissionID);

			return ExeCommand(comd);
		}

		/// <summary>
		/// Returns the full permission set for one id, or null when no row matches.
		/// </summary>
		public CForumPermission GetAccess(int permissionID)
		{
			CForumPermission access = null;
			string where = GetWhere(null, TABLE_FIELD_PERMISSIONID);
			OleDbCommand comd = GetSelect
				(TABLE_NAME,
				 where,
				 "*");
			SetParameter(ref comd, OleDbType.Integer, permissionID);
			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				access = new CForumPermission();
				// "*" is selected, so these ordinals follow the table's physical column order, not
				// the insert list. For example, ordinal 4 is EditForumConfig, although that column
				// comes ninth in Create. Reordering the table's columns changes what each property
				// receives.
				access.PermissionID = rd.GetInt32(0);
				access.Name = rd.GetString(1);
				access.Description = rd.GetString(2);
				access.Moderator = rd.GetString(3);
				access.EditForumConfig = rd.GetString(4);
				access.EditForumModerators = rd.GetString(5);
				access.EditRestrictedAccess = rd.GetString(6);
				access.EditForumPermission = rd.GetString(7);
				access.CreateNewThread = rd.GetString(8);
				access.ReplyThreadSame = rd.GetString(9);
				access.ReplyThreadOthers = rd.GetString(10);
				access.HaveForumAccess = rd.GetString(11);
				access.ViewForum = rd.GetString(12);
				access.EditOwnMessages = rd.GetString(13);
				access.EditOthersMessages = rd.GetString(14);
				access.DeleteOwnMessages = rd.GetString(15);
				access.DeleteOthersMessages = rd.GetString(16);
				access.FreezeThread = rd.GetString(17);
				access.DeleteThread = rd.GetString(18);
				access.StickyThread = rd.GetString(19);
				access.CanAttachFile = rd.GetString(20);
			}
			// The reader is closed before returning so that the connection can run the next
			// command.
			rd.Close();
			return access;
		}

		/// <summary>
		/// Lists every permission set with only id, name, description and moderator filled in. The
		/// flag properties are not read here. The ordinals follow the four-column select list, and
		/// an empty table gives an empty array.
		/// </summary>
		public CForumPermission[] GetAllPermissions()
		{
			OleDbCommand comd = GetSelect
				(TABLE_NAME,
				null,
				TABLE_FIELD_PERMISSIONID,
				TABLE_FIELD_NAME,
				TABLE_FIELD_DESCRIPTION,
				TABLE_FIELD_MODERATOR);
			OleDbDataReader rd = comd.ExecuteReader();
			List<CForumPermission> list = new List<CForumPermission>();
			while (rd.Read())
			{
				CForumPermission access = new CForumPermission();
				access.PermissionID = rd.GetInt32(0);
				access.Name = rd.GetString(1);
				access.Description = rd.GetString(2);
				access.Moderator = rd.GetString(3);
				list.Add(access);
			}
			rd.Close();
			return list.ToArray();
		}

		/// <summary>
		/// Looks up an id by permission name and returns -1 when no row matches. If several rows
		/// share the name, the id from the first row read is returned.
		/// </summary>
		public int GetID(string permissionName)
		{
			int result = -1;
			string where = GetWhere(null, TABLE_FIELD_NAME);
			OleDbCommand comd = GetSelect
				(TABLE_NAME,
				where,
				TABLE_FIELD_PERMISSIONID);
			// A null name is bound as DBNull.Value rather than as a null object reference.
			SetParameter(ref comd, OleDbType.Char, TABLE_FIELD_SIZE_TEXT, (object)permissionName ?? DBNull.Value);

			OleDbDataReader rd = comd.ExecuteReader();
			if (rd.Read())
			{
				result = rd.GetInt32(0);
			}
			rd.Close();
			return result;
		}

		/// <summary>
		/// Checks by name by handing the prepared select command to the base class's Exist.
		/// </summary>
		public bool Exist(string permissionName)
		{
			string where = GetWhere(null, TABLE_FIELD_NAME);
			OleDbCommand comd = GetSelect
				(TABLE_NAME,
				 where,
				 TABLE_FIELD_NAME);

			SetParameter(ref comd, OleDbType.Char, TABLE_FIELD_SIZE_TEXT, permissionName);
			return Exist(comd);
		}

		public bool Exist(int permissionid)
		{
			// The integer is concatenated into the condition text, so an id of 5 gives
			// "[permissionid]=5".
			return Exist(TABLE_NAME, TABLE_FIELD_PERMISSIONID + "=" + permissionid);
		}

		/// <summary>
		/// Deletes the row with the given id through a parameterised condition and returns the
		/// result of ExeCommand.
		/// </summary>
		public bool Delete(int permissionID)
		{
			string where = GetWhere(null, TABLE_FIELD_PERMISSIONID);
			OleDbCommand comd = GetDelete(TABLE_NAME, where);
			SetParameter(ref comd, OleDbType.Integer, permissionID);
			return ExeCommand(comd);
		}
	}
}
