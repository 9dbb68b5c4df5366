/*
 * Guards a web server's static files and web plugins with per-domain URL rules kept in an Access
 * database. CSecureWebDB reads and writes rule rows (url, type, key) in two tables, one for static
 * files and one for plugins. frmAdministration edits those rows through it, and the SecureWeb
 * plugin loads both tables when it initializes and when it starts. On each static or plugin
 * request the plugin hands the matching table to CCheckAccess and finds the rules for the file or
 * its nearest folder that has any. It then sends 404 for a disabled area, or 403 when the user
 * passes no AUTH, USER or KEY rule.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

using WB.Library;
using WB.Library.Data;
using WB.Library.Web;

namespace SecureWeb{
	/// <summary>
	/// Matches rule rows against a request. Each row holds the rule's url in column 0, its type as
	/// a short in column 1 (0 AUTH, 1 USER, 2 KEY, 3 DISABLED, as CSecureWebDB maps them) and a
	/// user ID or key in column 2. Callers set the table, find the rows for a path, then test those
	/// rows.
	/// </summary>
	public class CCheckAccess
	{
		/// <summary>
		/// Searched by isFileProtected and isPathProtected through its "url" column. It is swapped
		/// per request by SetNewAccessTable, so setting and looking up must stay together;
		/// SecureWeb keeps both under one lock.
		/// </summary>
		private DataTable _accessTable;

		public CCheckAccess(){}

		public void SetNewAccessTable(DataTable at)
		{
			_accessTable = at;
		}
		/// <summary>
		/// True when any row is a KEY rule (type 2) whose key and url equal key and pp, both
		/// compared case-insensitively. Null or empty rows give false.
		/// </summary>
		public bool isKeyProtected(string pp,string key,DataRow[] drs)
		{
			if(drs == null || drs.Length == 0)
			{
				return false;
			}
			foreach(System.Data.DataRow dr in drs)
			{
				short type = (short)dr[1];
				if(type == 2 && dr[2].ToString().ToLower()==key.ToLower()&& pp.ToLower() == dr[0].ToString().ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any row is an AUTH rule (type 0) for url pp, which lets any authenticated user
		/// pass.
		/// </summary>
		public bool isAUTH(string pp,DataRow[] drs)
		{
			if(drs == null || drs.Length == 0)
			{
				return false;
			}
			foreach(System.Data.DataRow dr in drs)
			{
				short type = (short)dr[1];
				if(type == 0 && pp.ToLower() == dr[0].ToString().ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Works like isKeyProtected but for USER rules (type 1), comparing column 2 with the user
		/// ID.
		/// </summary>
		public bool isUserProtected(string pp,string user,DataRow[] drs)
		{
			if(drs == null || drs.Length == 0)
			{
				return false;
			}
			foreach(System.Data.DataRow dr in drs)
			{
				short type = (short)dr[1];
				if(type == 1 && dr[2].ToString().ToLower()==user.ToLower()&& pp.ToLower() == dr[0].ToString().ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks up the rules for one exact file path. The out values are cleared first so a false
		/// result never leaves old rows behind. Example: "/docs/a/x.htm" is searched as
		/// "docs/a/x.htm".
		/// </summary>
		public bool isFileProtected(string path,ref DataRow[] access,ref string protectedPath)
		{
			if(path.StartsWith("/"))
			{
				path = path.Substring(1);
			}
			protectedPath = null;
			access = null;
			// An empty table or an empty path leaves nothing to match, so the result is false.
			if(_accessTable.Rows.Count == 0 || path.Length == 0)
			{
				return false;
			}
			DataRow[] drs = null;
			try
			{

				// Single quotes are doubled so a name such as "it's.htm" stays one string literal
				// inside the filter expression.
				drs = _accessTable.Select(string.Format("url ='{0}'", path.Replace("'", "''")));
				if(drs == null || drs.Length == 0)
				{
						return false;
				}
			}
			catch{}

			// If Select throws, drs stays null and this still returns true; obj_SendingStatics
			// returns early when the rows are null.
			access = drs;
			protectedPath = path;
			return true;
		}
		/// <summary>
		/// Finds the deepest folder of path (split on '\') that has any rows, ending with the
		/// site-wide "/" row. It sets access and protectedPath to that folder's rows and url. An
		/// empty path tries "" and then "/".
		/// </summary>
		public bool isPathProtected(string path,ref DataRow[] access,ref string protectedPath)
		{
			protectedPath = null;
			access = null;
			if(_accessTable.Rows.Count == 0)
			{
				return false;
			}
			// Walks from the deepest folder up, so "docs\a\b" tries "docs/a/b", then "docs/a",
			// then "docs", and last the '/' row of the whole site.
			string[] pp = path.Split(new char[]{'\\'});
			// i runs down to -1 so that one extra pass checks the root.
			for(int i=pp.Length-1;i >= -1;i--)
			{
				// Joining the first i+1 segments turns ["docs","a","b"] with i=1 into "docs/a".
				string p = i < 0 ? "/" : string.Join("/", pp,0, i+1);
				try
				{

					DataRow[] drs = _accessTable.Select(string.Format("url ='{0}'", p.Replace("'", "''")));
					if(drs == null || drs.Length == 0)
					{
						continue;
					}
					else
					{
						access = drs;
						protectedPath = p;
						return true;
					}
				}
				catch{continue;}
			}
			return false;
		}
	}


	/// <summary>
	/// Data access to one domain's secureweb.mdb through the open, close, command and parameter
	/// helpers of OleDbDomainBase. Rules live in table [Static] or [Plugin], chosen by isStatic.
	/// Each public method opens and closes the connection itself.
	/// </summary>
	public class CSecureWebDB:OleDbDomainBase
	{
		/// <summary>
		/// Maps a type name to the code stored in the type column. Names are case-sensitive, and
		/// anything else gives -1, which AddUrl and RemoveUrl reject.
		/// </summary>
		public static int ParseToInt(string type)
		{
			switch(type)
			{
				case "AUTH": return 0;
				case "USER": return 1;
				case "KEY": return 2;
				case "DISABLED": return 3;
			}
			return -1;
		}

		/// <summary>
		/// Reverses ParseToInt, and unknown codes give "". The list's type column is filled from
		/// this, and btnRemove_Click sends that text back through ParseToInt, so the two maps must
		/// stay in step.
		/// </summary>
		public static string ParseToString(int type)
		{
			switch(type)
			{
				case 0: return "AUTH";
				case 1: return "USER";
				case 2: return "KEY";
				case 3: return "DISABLED";
			}
			return "";			
		}

		public CSecureWebDB(string domain):base("secureweb.mdb", domain)
		{}

		/// <summary>
		/// Deletes one rule. It returns false for an empty url, an unknown type, a rule UrlExist
		/// cannot find or a connection that will not open; otherwise it returns ExeCommand's
		/// result.
		/// </summary>
		public bool RemoveUrl(bool isStatic,string url, string type, string key)
		{
			if(url == null || url.Trim().Length == 0)
			{
				return false;
			}
			int t = ParseToInt(type);
			if(t == -1)
			{
				return false;
			}
			if(!UrlExist(isStatic, url, type, key))
			{
				return false;
			}
			if(!base.Open())
			{
				return false;
			}
			// OleDb '?' placeholders are positional, so the three SetParameter calls must stay in
			// url, type, key order; url is sized 255 and key 50.
			OleDbCommand oCmd = base.GetDelete(GetTableName(isStatic), string.Format("[url]=? AND [type]=? AND [key]=?"));

			base.SetParameter(ref oCmd, OleDbType.Char, 255, url);
			base.SetParameter(ref oCmd, OleDbType.Integer, t);
			base.SetParameter(ref oCmd, OleDbType.Char, 50, key);
			bool b = base.ExeCommand(oCmd);
			base.Close();
			return b;
		}
		public bool RemoveStaticUrl(string url, string type, string key)
		{
			return RemoveUrl(true, url, type, key);
		}
		public bool RemovePluginUrl(string url, string type, string key)
		{
			return RemoveUrl(false, url, type, key);
		}

		/// <summary>
		/// Inserts one rule after the same checks as RemoveUrl, but refuses a rule that already
		/// exists, so this method stores a (url, type, key) triple at most once.
		/// </summary>
		public bool AddUrl(bool isStatic, string url, string type, string key)
		{
			if(url == null || url.Trim().Length == 0)
			{
				return false;
			}
			int t = ParseToInt(type);
			if(t == -1)
			{
				return false;
			}
			if(UrlExist(isStatic, url, type, key))
			{
				return false;
			}
			if(!base.Open())
			{
				return false;
			}
			OleDbCommand oCmd = base.GetInsert(GetTableName(isStatic), "[url]", "[type]", "[key]");


			// Parameters follow the order of the column names passed to GetInsert.
			base.SetParameter(ref oCmd, OleDbType.Char, 255, url);
			base.SetParameter(ref oCmd, OleDbType.Integer, t);
			base.SetParameter(ref oCmd, OleDbType.Char, 50, key);
			bool b = base.ExeCommand(oCmd);
			base.Close();
			return b;
		}
		public bool AddStaticUrl(string url, string type, string key)
		{
			return AddUrl(true, url, type, key);
		}
		public bool AddPluginUrl(string url, string type, string key)
		{
			return AddUrl(false, url, type, key);
		}
		/// <summary>
		/// Checks for a row with exactly this url, type and key. The values are written into the
		/// filter with quotes doubled, and a null url or key is searched as "".
		/// </summary>
		public bool UrlExist(bool isStatic,string url, string type, string key)
		{
			bool b = false;
			base.Open();
			b= base.Exist(GetTableName(isStatic), string.Format("[url] = '{0}' AND [type]={1} AND key='{2}'",(url ?? "").Replace("'", "''"),ParseToInt(type),(key ?? "").Replace("'", "''")));
			base.Close();
			return b;
		}
		public bool StaticUrlExist(string url, string type, string key)
		{
			return UrlExist(true, url, type, key);
		}
		public bool PluginUrlExist(string url, string type, string key)
		{
			return UrlExist(false, url, type, key);
		}
		/// <summary>
		/// Reads every column of the chosen table. When PrimaryKey is null, the first three columns
		/// (url, type, key) become the key.
		/// </summary>
		public DataTable GetUrls(bool isStatic)
		{
			base.Open();
			DataTable tbl = base.GetData(GetTableName(isStatic),"*");
			base.Close();
			if(tbl.PrimaryKey == null)
			{
				tbl.PrimaryKey = new DataColumn[]{tbl.Columns[0], tbl.Columns[1], tbl.Columns[2]};
			}
			return tbl;
		}
		public DataTable GetStaticUrls()
		{
			return GetUrls(true);
		}
		public DataTable GetPluginUrls()
		{
			return GetUrls(false);
		}
		private string GetTableName(bool isStatic)
		{
			return isStatic?"[Static]":"[Plugin]";
		}
	}

	/// <summary>
	/// Dialog that edits one domain's rules. Each Add or Remove writes to the database at once and
	/// sets changed, which OnSetting reads after the dialog closes. The list shows the table chosen
	/// in cmbUrlType.
	/// </summary>
	public class frmAdministration : System.Windows.Forms.Form
	{
		private WB.Library.Control.WBTextBox txtUrl;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbAccessType;
		private WB.Library.Control.WBTextBox txtAccess;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		/// <summary>
		/// Only ever set to true, by a successful add or remove.
		/// </summary>
		public bool changed;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.ListView listUrlAccess;
		private string domain;
		private CSecureWebDB db;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cmbUrlType;
		/// <summary>
		/// Rules last read from the database, which fillList copies into the list.
		/// </summary>
		private DataTable tbl;
		private string domTemp;
		public frmAdministration(string domain)
		{
			InitializeComponent();
			this.domain = domain;
			domTemp = "http://"+domain+"{0}";
			this.lblDomain.Text = "http://"+domain;
			this.cmbAccessType.SelectedIndex = 0;
			db = new CSecureWebDB(domain);
			tbl = db.GetStaticUrls();
			fillList();
			this.cmbUrlType.SelectedIndex = 0;
		}
		/// <summary>
		/// Adds one list row per rule: url, type name, then user ID or key, the column order
		/// btnRemove_Click reads back. It does not clear the list, and a null or empty table adds
		/// nothing.
		/// </summary>
		private void fillList()
		{
			if(tbl == null || tbl.Rows.Count == 0)
			{
				return;
			}
			foreach(System.Data.DataRow dr in tbl.Rows)
			{
				string url = dr[0].ToString();
				short type =(short)dr[1];
				string stype = CSecureWebDB.ParseToString(type);
				string access =dr[2].ToString();
				this.listUrlAccess.Items.Add(new System.Windows.Forms.ListViewItem(new string[]{url,stype,access}));
			}			
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAdministration));
			this.txtUrl = new WB.Library.Control.WBTextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbAccessType = new System.Windows.Forms.ComboBox();
			this.txtAccess = new WB.Library.Control.WBTextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.listUrlAccess = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.btnClose = new System.Windows.Forms.Button();
			this.lblDomain = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbUrlType = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// txtUrl
			// 
			this.txtUrl.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.txtUrl.Location = new System.Drawing.Point(16, 88);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(320, 20);
			this.txtUrl.TabIndex = 0;
			this.txtUrl.TextChanged += new System.EventHandler(this.Add_Enabled);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 32);
			this.label1.TabIndex = 1;
			this.label1.Text = "Please enter the resource address. (Not including HTTP, Host or domain)";
			// 
			// cmbAccessType
			// 
			this.cmbAccessType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAccessType.FormattingEnabled = true;
			this.cmbAccessType.Items.AddRange(new object[] {
            "Members Area",
            "Special Area Access By UserID",
            "Special Area Access By Key",
            "Disabled Area"});
			this.cmbAccessType.Location = new System.Drawing.Point(120, 112);
			this.cmbAccessType.Name = "cmbAccessType";
			this.cmbAccessType.Size = new System.Drawing.Size(216, 21);
			this.cmbAccessType.TabIndex = 2;
			this.cmbAccessType.SelectedIndexChanged += new System.EventHandler(this.cmbAccessType_SelectedIndexChanged);
			// 
			// txtAccess
			// 
			this.txtAccess.InvalidStrings = " `-=~!@#$%^&*()=+[]{};\':\",./<>?|\\";
			this.txtAccess.Location = new System.Drawing.Point(96, 144);
			this.txtAccess.MaxLength = 50;
			this.txtAccess.Name = "txtAccess";
			this.txtAccess.Size = new System.Drawing.Size(240, 20);
			this.txtAccess.TabIndex = 3;
			this.txtAccess.TextChanged += new System.EventHandler(this.Add_Enabled);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 144);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "Key / UserID";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnAdd
			// 
			this.btnAdd.Enabled = false;
			this.btnAdd.Location = new System.Drawing.Point(264, 176);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 4;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(176, 176);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.TabIndex = 6;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// listUrlAccess
			// 
			this.listUrlAccess.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
			this.listUrlAccess.FullRowSelect = true;
			this.listUrlAccess.Location = new System.Drawing.Point(16, 208);
			this.listUrlAccess.Name = "listUrlAccess";
			this.listUrlAccess.Size = new System.Drawing.Size(320, 136);
			this.listUrlAccess.TabIndex = 5;
			this.listUrlAccess.UseCompatibleStateImageBehavior = false;
			this.listUrlAccess.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Name = "columnHeader1";
			this.columnHeader1.Text = "Url";
			this.columnHeader1.Width = 152;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Name = "columnHeader2";
			this.columnHeader2.Text = "Type";
			this.columnHeader2.Width = 76;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Name = "columnHeader3";
			this.columnHeader3.Text = "Key / UserID";
			this.columnHeader3.Width = 82;
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(264, 352);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 7;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// lblDomain
			// 
			this.lblDomain.Location = new System.Drawing.Point(16, 72);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(296, 16);
			this.lblDomain.TabIndex = 2;
			this.lblDomain.Text = "Domain: ";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(296, 23);
			this.label2.TabIndex = 11;
			this.label2.Text = "Every change applies immediately.";
			// 
			// cmbUrlType
			// 
			this.cmbUrlType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUrlType.FormattingEnabled = true;
			this.cmbUrlType.Items.AddRange(new object[] {
            "Static",
            "WebPlugin"});
			this.cmbUrlType.Location = new System.Drawing.Point(16, 112);
			this.cmbUrlType.Name = "cmbUrlType";
			this.cmbUrlType.Size = new System.Drawing.Size(96, 21);
			this.cmbUrlType.TabIndex = 1;
			this.cmbUrlType.SelectedIndexChanged += new System.EventHandler(this.cmbUrlType_SelectedIndexChanged);
			// 
			// frmAdministration
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(354, 384);
			this.Controls.Add(this.cmbUrlType);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.listUrlAccess);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.txtAccess);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cmbAccessType);
			this.Controls.Add(this.lblDomain);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAdministration";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Web Secure Administration";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		public void ShowError(string msg, string title)
		{
			MessageBox.Show(msg, title,MessageBoxButtons.OK,MessageBoxIcon.Error );
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// A trailing and a leading slash are cut, so "/docs/" becomes "docs". A lone "/" is
			// kept as the whole-site rule.
			if(txtUrl.Text.Trim().Length > 1 && txtUrl.Text.EndsWith("/"))
			{
				txtUrl.Text = txtUrl.Text.Substring(0, txtUrl.Text.Length-1);
			}
			if(txtUrl.Text.Trim().Length > 1 && txtUrl.Text.StartsWith("/"))
			{
				txtUrl.Text = txtUrl.Text.Substring(1);
			}
			string type="";
			// The combo order (Members, UserID, Key, Disabled) follows ParseToInt's codes 0 to 3.
			switch(cmbAccessType.SelectedIndex)
			{
				case 0: type="AUTH"; break;
				case 1: type ="USER"; break;
				case 2: type = "KEY"; break;
				case 3: type = "DISABLED"; break;
			}
			string[] item = new string[]{txtUrl.Text, type, txtAccess.Text};
			// Index 0 of cmbUrlType is Static, so true picks the [Static] table. The list gets the
			// row only after the insert succeeds.
			if(!db.AddUrl(this.cmbUrlType.SelectedIndex==0, item[0], item[1],item[2]))
			{
				ShowError("Could not add the item.\r\nOr item was existed.", "Adding fialed");
				return;
			}

			ListViewItem lvi = new ListViewItem(item);
			this.listUrlAccess.Items.Add(lvi);
			// Clearing txtUrl fires Add_Enabled, which turns Add off until a new url is typed.
			this.txtUrl.Text = "";
			this.cmbAccessType.SelectedIndex = 0;
			this.txtAccess.Text = "";
			changed = true;
		}


		/// <summary>
		/// Returns the index of the list row whose url, type and key texts equal these exactly
		/// (case-sensitive), or -1.
		/// </summary>
		private int isAdded(string url, string type, string key)
		{
			if(listUrlAccess.Items.Count == 0)
			{
				return -1;
			}
			int index = -1;
			for(index=0;index < listUrlAccess.Items.Count;index++)
			{
				if(listUrlAccess.Items[index].Text==url &&
					listUrlAccess.Items[index].SubItems[1].Text==type &&
					listUrlAccess.Items[index].SubItems[2].Text==key)
				{
					return index;
				}
			}
			return -1;
		}

		private void Add_Enabled(object sender, System.EventArgs e)
		{
			btnAdd.Enabled = enableAdd();
			if(!txtUrl.Text.StartsWith("/"))
			{
				lblDomain.Text = string.Format(domTemp, "/"+txtUrl.Text);
				return;
			}
			lblDomain.Text = string.Format(domTemp, txtUrl.Text);
		}

		/// <summary>
		/// Members (0) and Disabled (3) rules need only a url, while UserID (1) and Key (2) also
		/// need text in txtAccess. No selection keeps Add off.
		/// </summary>
		private bool enableAdd()
		{
			switch(cmbAccessType.SelectedIndex)
			{
				case 0:
				case 3:
					return this.txtUrl.Text.Length > 0;
				case 1:
				case 2:
					return this.txtUrl.Text.Length > 0 && txtAccess.Text.Length > 0;
				default:
					return false;
			}
		}

		private void cmbAccessType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// txtAccess is usable only for UserID and Key. It is cleared on every change so an old
			// key is not stored under a new type.
			this.txtAccess.Enabled = this.cmbAccessType.SelectedIndex >= 1 && this.cmbAccessType.SelectedIndex != 3;
			this.txtAccess.Text = "";
			switch(this.cmbAccessType.SelectedIndex)
			{
				case 0:
				case 3: this.txtAccess.WBType = WB.Library.Control.WBTextBox.EWBType.None; break;
				case 1: this.txtAccess.WBType = WB.Library.Control.WBTextBox.EWBType.NoHTTP; break;
				case 2: this.txtAccess.WBType = WB.Library.Control.WBTextBox.EWBType.Alpha; break;
			}
			// Recomputes the Add button and the preview, since the required fields have just
			// changed.
			this.Add_Enabled(null, null);
		}

		/// <summary>
		/// Deletes the first selected row from the table shown in cmbUrlType, using that row's
		/// texts. The list row is removed only if the delete succeeds.
		/// </summary>
		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			if(this.listUrlAccess.SelectedItems.Count == 0)
			{
				return;
			}
			if(!db.RemoveUrl(this.cmbUrlType.SelectedIndex==0, this.listUrlAccess.SelectedItems[0].Text, this.listUrlAccess.SelectedItems[0].SubItems[1].Text,
				this.listUrlAccess.SelectedItems[0].SubItems[2].Text))
			{
				ShowError("Could not deelete the item.", "Deleting fialed");
				return;
			}

			this.listUrlAccess.Items.Remove(this.listUrlAccess.SelectedItems[0]);
			changed = true;
		}

		private void cmbUrlType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The list is emptied before fillList so the rules of the two tables are never mixed.
			this.listUrlAccess.Items.Clear();
			this.tbl = db.GetUrls(this.cmbUrlType.SelectedIndex == 0);
			fillList();
		}
	}

	#region SecureWeb class
	/// <summary>
	/// This web server plgin, allows user to lock resource they want.
	/// Administrator can select URl to protect and how much protected (AUTH, USER, KEY).
	/// Version 2.0.0
	/// </summary>
	public class SecureWeb:WB.Library.Service.WBPluginBase
	{
		#region Variables
		/// <summary>
		/// Null until the web server has registered its events, so both OnInitialize and
		/// WB_DomainLoaded try to fetch them.
		/// </summary>
		private IWebServerEvents _webEvents;
		private CSecureWebDB db;
		/// <summary>
		/// Rules for static files and for plugins, loaded by updateAccessList. Edits made in
		/// frmAdministration reach them only on the next reload.
		/// </summary>
		private DataTable staticAccessTable;
		private DataTable pluginAccessTable;
		private CCheckAccess chkAccess;
		#endregion

		#region "Constructor"
		public SecureWeb()
		{
			this.Info.Version = "2.0.0";
			this.Info.Description = "This service allows you to protect a web URL (Static pages or WebPlugins)";
			this.Info.Title = "Secure Web Service";
			this.Info.Name = "Secure Web";
			this.Info.Company = "Sample Software Ltd.";
			this.Info.Copyright = "(c) 28 March 2004";
			this.Info.Developer = "Alex Sample, alex.sample@mail.example";
			AddDependency("webserver.dll");
		}

		#endregion

		#region Overrides
		/// <summary>
		/// Fetches the web server events, which may still be null, and subscribes to DomainLoaded
		/// for that case. It then loads the rule tables; request handlers are attached in OnStart.
		/// </summary>
		public override WB.Library.Service.MethodState OnInitialize()
		{
			this._webEvents = this.WB.Management.Module.GetRegisteredEvent("Web Server & Web Application Engine", this.Session) as IWebServerEvents;
			this.WB.Management.Domain.DomainLoaded += new EventHandler(WB_DomainLoaded);
			updateAccessList();
			return global::WB.Library.Service.MethodState.Success;
		}

		/// <summary>
		/// The web server publishes its events when it starts, which may be after this plugin:
		/// they are taken once all plugins of the domain have started.
		/// </summary>
		private void WB_DomainLoaded(object sender, EventArgs e)
		{
			// The null check means that once events were found earlier, this handler does not
			// attach a second set.
			if(this._webEvents == null)
			{
				this._webEvents = this.WB.Management.Module.GetRegisteredEvent("Web Server & Web Application Engine", this.Session) as IWebServerEvents;
				HandleEvent();
			}
		}

		public override WB.Library.Service.MethodState OnAbout()
		{
			new WB.Library.Control.WBFormPluginAbout(this.Info).ShowDialog();
			return global::WB.Library.Service.MethodState.Success;
		}

		/// <summary>
		/// Creates the database helper and the checker once, but rereads both rule tables on every
		/// call, which is how a restart picks up edits.
		/// </summary>
		private void updateAccessList()
		{
			if(this.db== null)
			{
				db = new CSecureWebDB(this.Session.Domain);
			}
			this.staticAccessTable = db.GetStaticUrls();
			this.pluginAccessTable = db.GetPluginUrls();
			if(this.chkAccess == null)
			{
				this.chkAccess = new CCheckAccess();
			}
		}

		public override WB.Library.Service.MethodState OnStart()
		{
			updateAccessList();
			HandleEvent();
			return global::WB.Library.Service.MethodState.Success;
		}

		/// <summary>
		/// Adds obj_SendingStatics and obj_RunningWebPlugin; any error from subscribing is
		/// swallowed.
		/// </summary>
		private void HandleEvent()
		{
			if(this._webEvents != null)
			{
				try
				{
					this._webEvents.SendingStatics += new SendingStaticsEventHandler(obj_SendingStatics);
					this._webEvents.RunningWebPlugin +=new RunningWebPluginEventHandler(obj_RunningWebPlugin);
				}
				catch
				{}
			}
		}

		public override WB.Library.Service.MethodState OnStop()
		{
			ReleaseEvent();
			return global::WB.Library.Service.MethodState.Success;
		}

		private void ReleaseEvent()
		{
			if(this._webEvents != null)
			{
				try
				{
					// New delegates for the same instance methods compare equal to the ones added,
					// so these lines remove the handlers attached in HandleEvent.
					this._webEvents.SendingStatics -= new SendingStaticsEventHandler(obj_SendingStatics);
					this._webEvents.RunningWebPlugin -=new RunningWebPluginEventHandler(obj_RunningWebPlugin);
				}
				catch
				{}
			}
		}

		/// <summary>
		/// Opens the editor for the lower-cased domain. When it reports changes, the user is asked
		/// to restart, since the loaded tables are not refreshed here.
		/// </summary>
		public override WB.Library.Service.MethodState OnSetting()
		{
			frmAdministration fad = new frmAdministration(this.Session.Domain.ToLower());
			fad.ShowDialog();
			bool needRestart = fad.changed;
			if(needRestart)
			{
				MessageBox.Show("You need to Restart the plugin to update recent changes.", "Restart", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			fad.Dispose();
			return global::WB.Library.Service.MethodState.Success;
		}

		private void obj_SendingStatics(IWebServer web)
		{
			// Both request handlers lock this plugin, so setting chkAccess's table and querying it
			// cannot interleave with the other handler.
			lock(this)
			{
				string filepath = web.Request.PhysicalFilePath;

				if(filepath == null || filepath.Length == 0)
				{
					return;
				}
				System.IO.FileInfo fi = null;
				fi = new FileInfo(filepath);

				// Takes the folder below ServerRoot, both written with '\' (Mono gives the folder with
				// '/'). With ServerRoot "C:\www" and file "C:\www\docs\a\x.htm" this is "docs\a". For
				// "C:\www\x.htm" IndexOf gives -1, so Substring(-1+6+1) yields "".
				string folder = fi.DirectoryName.Replace('/', '\\'), root = web.Request.ServerRoot.Replace('/', '\\');
				string dir = folder.Substring(folder.IndexOf(root + "\\")+root.Length+1);
				DataRow[] acs = null;
				string pp = null;
				this.chkAccess.SetNewAccessTable(this.staticAccessTable);
				// A rule for the exact file wins, and folder rules are tried only when there is
				// none. For "docs\a" and "x.htm" the file key is "docs/a/x.htm"; for a root file,
				// "/x.htm" becomes "x.htm" inside isFileProtected.
				if(this.chkAccess.isFileProtected(dir.Replace("\\","/")+"/"+fi.Name, ref acs, ref pp)||this.chkAccess.isPathProtected(dir, ref acs, ref pp))
				{
					if(acs == null)
					{
						return;
					}
					processProtectedResource(web, acs, pp);
				}
			}
		}

		/// <summary>
		/// Applies one protected url's rows. Any DISABLED row answers 404 before any login.
		/// Otherwise the request must be authenticated and pass an AUTH row, a USER row for its
		/// user ID, or a KEY row for one of the user's keys. If it passes none, the attempt is
		/// logged and 403 is sent.
		/// </summary>
		private void processProtectedResource(IWebServer web, DataRow[] acs, string pp)
		{
			for(int i=0;acs!=null && i < acs.Length;i++)
			{
				if((short)acs[i][1] == 3)
				{
					web.SendError404();
					return;
				}
			}
			// Asks the web server to authenticate and check permission before IsAuthenticatedOK is
			// read.
			web.Response.Authenticate();
			web.CheckPermission();
			if(web.Request.IsAuthenticatedOK)
			{
				string user = web.Request.UserID;
				// check auth
				if(this.chkAccess.isAUTH(pp, acs))
				{
					return;
				}
				// check user
				if(this.chkAccess.isUserProtected(pp, user, acs))
				{
					return;
				}
				// Keys are fetched only after the AUTH and USER rules did not pass, and each key
				// is tried until one matches.
				WB.Library.Accounting ac = new WB.Library.Accounting(this.Session.Domain);
				string[] keys = ac.GetUserAllKeys(user);

				for(int i=0;keys!=null&&i<keys.Length;i++)
				{
					if(this.chkAccess.isKeyProtected(pp, keys[i], acs))
					{
						return;
					}
				}
			}
			this.WB.Audit.WriteError(this, 1, "secureweb.dll", "Secure Web: ERROR, protected resources retrived.", "UserID:"+web.Request.UserID+
				"  GET:" +web.Request.Uri);
			web.SendError403();
		}


		/// <summary>
		/// Deletes the domain's rule database. A failure is logged with code 2, but the method
		/// still reports Success.
		/// </summary>
		public override WB.Library.Service.MethodState OnUninstall(string domain)
		{
			string path = global::WB.Library.DomainUtility.GetDomainPath(domain)+"\\secureweb.mdb";
			try
			{
				File.Delete(path);
			}
			catch
			{
				this.WB.Audit.WriteError(this, 2, "secureweb.dll", "Secure Web: ERROR, Could not delete the file.", path);
			}
			return global::WB.Library.Service.MethodState.Success;
		}

		/// <summary>
		/// Copies the embedded SecureWeb.secureweb.mdb resource into the domain folder as
		/// secureweb.mdb, the file name CSecureWebDB passes to its base.
		/// </summary>
		public override WB.Library.Service.MethodState OnInstall(string domain)
		{
			string path = global::WB.Library.DomainUtility.GetDomainPath(domain);
			Assembly assembly = Assembly.GetExecutingAssembly();
			global::WB.Utility.HelperUtility.GetResource(assembly, "SecureWeb.secureweb.mdb", path+"\\secureweb.mdb");
			return global::WB.Library.Service.MethodState.Success;
		}

		/// <summary>
		/// Recognises web plugin requests by ".dll!vdir." in the physical path, case-insensitively;
		/// other paths return at once. Only the plugin table's folder rules apply, walked from
		/// web.Request.VDir by isPathProtected.
		/// </summary>
		private void obj_RunningWebPlugin(IWebServer web)
		{
			lock(this)
			{
				string filepath = web.Request.PhysicalFilePath;
				if(filepath == null || filepath.Length == 0)
				{
					return;
				}
				if(filepath.ToLower().IndexOf(".dll!vdir.") == -1)
				{
					return;
				}
				
				string dir = web.Request.VDir;
				DataRow[] acs = null;
				string pp = null;
				this.chkAccess.SetNewAccessTable(this.pluginAccessTable);
				if(this.chkAccess.isPathProtected(dir, ref acs, ref pp))
				{
					if(acs == null)
					{
						return;
					}
					processProtectedResource(web, acs, pp);
				}
			}
		}
		#endregion
	}
	#endregion
}
