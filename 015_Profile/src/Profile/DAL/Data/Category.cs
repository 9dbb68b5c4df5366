
/*
 * Holds one category record: a name fixed at construction plus a settable id, description,
 * priority and three key strings for access, denied access and sysop. It also carries
 * bracket-quoted names for the Categories table and its columns. Nothing here checks or links the
 * values, and every field except the name stays null or zero until its setter runs.
 */
namespace Profile.DAL.Data
{
	public class Category
	{
		#region DB-Definitions
		/// <summary>
		/// Square brackets quote identifiers in SQL Server syntax, so these strings can go straight
		/// into query text.
		/// </summary>
		public const string TABLE_NAME = "[Categories]";
		public const string TABLE_FIELD_ID = "[id]";
		public const string TABLE_FIELD_NAME = "[name]";
		public const string TABLE_FIELD_DESCRIPTION = "[description]";
		public const string TABLE_FIELD_NOACCESS = "[noaccess]";
		public const string TABLE_FIELD_ACCESS = "[access]";
		/// <summary>
		/// The column this constant names is coop, not sysop.
		/// </summary>
		public const string TABLE_FIELD_SYSOP = "[coop]";
		public const string TABLE_FIELD_PRIORITY = "[priority]";
		#endregion

		string _keyAccess;
		string _keyNoAccess;
		string _name;
		string _desc;
		string _keySysop;
		int _id;
		int _pri;

		/// <summary>
		/// The only place the name is set; Name has no setter, so a different name needs a new
		/// instance.
		/// </summary>
		public Category (string name)
		{
			_name = name;
		}

		public int ID
		{
			set { _id = value; }
			get { return _id; }
		}

		public string Name
		{ get { return _name; } }

		public string AccessKey
		{
			set { _keyAccess = value; }
			get { return _keyAccess; }
		}

		public string DeniedKey
		{
			set { _keyNoAccess = value; }
			get { return _keyNoAccess; }
		}

		public string SysopKey
		{
			set { _keySysop = value; }
			get { return _keySysop; }
		}


		public string Description
		{
			set { _desc = value; }
			get { return _desc; }
		}

		public int Priority
		{
			set { _pri = value; }
			get { return _pri; }
		}
	}
}
