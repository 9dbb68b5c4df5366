/*
 * A dialog for a domain's default key quotas. It shows a tree with the domain and a Users node,
 * and selecting Users fills the list from qm.KeysQuotaDefault. Add and Edit pass a Hashtable of
 * values to frmKeys together with the same quota manager, then reload the list by replaying a
 * Users selection. Delete removes the selected row from the store and from the list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;


using WB.Service;
using WB.Library;
using WB.Library.Control;

namespace FTPServer.Quota
{
	public class frmList : System.Windows.Forms.Form
	{
		string						quota;
		/// <summary>
		/// Quota parsed from the selected row by the last Edit click.
		/// </summary>
		int							_size			= 0;
		/// <summary>
		/// Passed to each frmKeys dialog, so add and edit work through the same manager that fills
		/// this list.
		/// </summary>
		CQuotaManager				qm;
		CUserSelectionManager		csm;
		CPermission					p;
		CMyStyle					myStyle			= null;
		private System.Windows.Forms.TreeView tvUsers;
		private System.Windows.Forms.ListView lvKey;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ColumnHeader chKey;
		private System.Windows.Forms.ColumnHeader chDescr;
		private System.Windows.Forms.ColumnHeader chQuota;
		private System.Windows.Forms.Button bAdd;
		private System.Windows.Forms.Button bEdit;
		private System.Windows.Forms.Button bDel;
		
		public frmList(string p_Domain)
		{
			// The managers are created before InitializeComponent so they exist when the form's
			// events start firing.
			qm				= new CQuotaManager(p_Domain);
			csm				= new CUserSelectionManager(p_Domain);
			p				= new CPermission();
			myStyle			= new CMyStyle();

			InitializeComponent();

			// Taken from the login parameter of the current session.
			quota			= WB.Service.Session.LoginInfo.Parameter;
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tvUsers = new System.Windows.Forms.TreeView();
			this.lvKey = new System.Windows.Forms.ListView();
			this.chKey = new System.Windows.Forms.ColumnHeader();
			this.chDescr = new System.Windows.Forms.ColumnHeader();
			this.chQuota = new System.Windows.Forms.ColumnHeader();
			this.bAdd = new System.Windows.Forms.Button();
			this.bEdit = new System.Windows.Forms.Button();
			this.bDel = new System.Windows.Forms.Button();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.SuspendLayout();
			// 
			// tvUsers
			// 
			this.tvUsers.Location = new System.Drawing.Point(0, 0);
			this.tvUsers.Name = "tvUsers";
			this.tvUsers.Size = new System.Drawing.Size(200, 488);
			this.tvUsers.TabIndex = 1;
			this.tvUsers.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvUsers_BeforeSelect);
			// 
			// lvKey
			// 
			this.lvKey.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.chKey,
																					this.chDescr,
																					this.chQuota});
			this.lvKey.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lvKey.FullRowSelect = true;
			this.lvKey.GridLines = true;
			this.lvKey.HideSelection = false;
			this.lvKey.Location = new System.Drawing.Point(208, 0);
			this.lvKey.Name = "lvKey";
			this.lvKey.ShowItemToolTips = true;
			this.lvKey.Size = new System.Drawing.Size(416, 448);
			this.lvKey.TabIndex = 2;
			this.lvKey.View = System.Windows.Forms.View.Details;
			// 
			// chKey
			// 
			this.chKey.Text = "Key";
			this.chKey.Width = 105;
			// 
			// chDescr
			// 
			this.chDescr.Text = "Description";
			this.chDescr.Width = 209;
			// 
			// chQuota
			// 
			this.chQuota.Text = "Quota";
			// 
			// bAdd
			// 
			this.bAdd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bAdd.Location = new System.Drawing.Point(208, 456);
			this.bAdd.Name = "bAdd";
			this.bAdd.Size = new System.Drawing.Size(75, 25);
			this.bAdd.TabIndex = 3;
			this.bAdd.Text = "&Add";
			this.bAdd.Click += new System.EventHandler(this.onbAdd_Click);
			// 
			// bEdit
			// 
			this.bEdit.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bEdit.Location = new System.Drawing.Point(367, 456);
			this.bEdit.Name = "bEdit";
			this.bEdit.Size = new System.Drawing.Size(75, 25);
			this.bEdit.TabIndex = 4;
			this.bEdit.Text = "&Edit";
			this.bEdit.Click += new System.EventHandler(this.onbEdit_Click);
			// 
			// bDel
			// 
			this.bDel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.bDel.Location = new System.Drawing.Point(527, 456);
			this.bDel.Name = "bDel";
			this.bDel.Size = new System.Drawing.Size(75, 25);
			this.bDel.TabIndex = 5;
			this.bDel.Text = "&Delete";
			this.bDel.Click += new System.EventHandler(this.onbDel_Click);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(200, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(8, 448);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// 
			// frmList
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(628, 489);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.splitter1,
																		  this.bDel,
																		  this.bEdit,
																		  this.bAdd,
																		  this.lvKey,
																		  this.tvUsers});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmList";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Available Keys";
			this.Load += new System.EventHandler(this.frmList_Load);
			this.ResumeLayout(false);

		}
		#endregion
		#region Tree
		private void DrawTree()
		{
			tvUsers.BeginUpdate();

			try
			{
				tvUsers.Nodes.Clear();

				// The root node is labelled with the session's domain.
				TreeNode _tNode			= new TreeNode(WB.Service.Session.Domain);
				
				_tNode.ImageIndex		= (int)ImageList.TREE_DOMAIN ;
				_tNode.SelectedImageIndex= (int)ImageList.TREE_DOMAIN ;

				tvUsers.Nodes.Add(_tNode);

				_tNode					= new TreeNode("Users");
				
				_tNode.ImageIndex		= (int)ImageList.TREE_USERS ;
				_tNode.SelectedImageIndex= (int)ImageList.TREE_USERS ;

				// Users gets one blank child node; this child also passes the selection checks,
				// since its parent, Users, has index 0.
				_tNode.Nodes.Add(new TreeNode(""));

				tvUsers.Nodes[0].Nodes.Add(_tNode);

			}
			finally
			{
				// EndUpdate runs in finally, so painting resumes even if building the nodes
				// throws.
				tvUsers.EndUpdate();
				tvUsers.ExpandAll();
			}
		}
		#endregion
		#region  User
		private void DrawQuota(System.Data.DataRow p_r)
		{
			// Reads the key, descr, quota and id columns by name; a missing column throws.
			var _item		= new ListViewItem(p_r["key"].ToString(),(int)ImageList.AC_GROUP);

			_item.SubItems.Add(p_r["descr"].ToString());
			// The " M" suffix added here is the one onbEdit_Click strips before parsing.
			_item.SubItems.Add(p_r["quota"].ToString() + " M");

			// The row id kept in Tag is what edit passes on and what delete parses.
			_item.Tag		= p_r["id"];
			_item.ImageIndex= (int)ImageList.AC_GROUP;

			_item.BackColor = myStyle.BgNone;
			_item.ForeColor = myStyle.FgNone;

			lvKey.Items.Add(_item);
		}
		#endregion

		#region Events (users)
		/// <summary>
		/// Ignores the root node, and nodes whose parent is not first among its siblings; otherwise
		/// reloads every default key quota.
		/// </summary>
		private void tvUsers_BeforeSelect(object sender,TreeViewCancelEventArgs e)
		{
			// When not clicked the root node
			if (e.Node.Parent == null)
			{
				return;
			}

			// When not clicked the group node
			if (e.Node.Parent.Index != 0)
			{
				return;
			}

			// Clearing first means each reload replaces the list instead of appending to it.
			lvKey.Items.Clear();
            // Enumerates the DefaultView, so rows appear in that view's order and filter.
            foreach (System.Data.DataRowView dr in qm.KeysQuotaDefault.DefaultView)
            {
                DrawQuota(dr.Row);
            }
		}
		#endregion
		private void frmList_Load(object sender,System.EventArgs e)
		{
			DrawTree();
		}
		private void onbAdd_Click(object sender,System.EventArgs e)
		{
			// Values for frmKeys are passed in a Hashtable under the keys new, id and key.
			var list	= new Hashtable();

			string		_oldKey="";

			if (this.lvKey.Items.Count > 0)
			{
				// The new key starts as the text of the first listed item, or empty when the list
				// is empty.
				_oldKey			= this.lvKey.Items[0].Text;
			}
			else
			{
				_oldKey			= "";
			}

			list.Add("new",true);

			// A new entry is flagged by new = true and carries the id "0" as a string.
			list.Add("id","0");
			list.Add("key",_oldKey);

			FTPServer.Quota.frmKeys	frm		= new FTPServer.Quota.frmKeys(list,qm,p);

			frm.Text			= "Add";
			frm.ShowDialog();
			frm.Dispose();

			// Refreshes the list by replaying a selection of the Users node.
			tvUsers_BeforeSelect(null,new TreeViewCancelEventArgs(tvUsers.Nodes[0].Nodes[0],false, TreeViewAction.ByMouse));
		}
		private void onbEdit_Click(object sender,System.EventArgs e)
		{
			if (this.lvKey.SelectedIndices.Count > 0)
			{
				// Only the first selected row is edited.
				int i				= this.lvKey.SelectedIndices[0];

				var list			= new Hashtable();

				list.Add("new",false);
				// The id comes from the Tag set in DrawQuota.
				list.Add("id",this.lvKey.Items[i].Tag);
				list.Add("key",this.lvKey.Items[i].Text);
				
				// Strips the two-character " M" suffix DrawQuota appends, e.g. "250 M" gives 250.
				_size				= int.Parse(this.lvKey.Items[i].SubItems[2].Text.Substring(0,this.lvKey.Items[i].SubItems[2].Text.Length - 2));

				list.Add("quota",_size);


				var			mf		= new FTPServer.Quota.frmKeys(list,qm,p);

				mf.Text				="Edit";
				mf.ShowDialog();
				mf.Dispose();

				tvUsers_BeforeSelect(null,new TreeViewCancelEventArgs(tvUsers.Nodes[0].Nodes[0],false, TreeViewAction.ByMouse));
			}
		}
		private void onbDel_Click(object sender,System.EventArgs e)
		{
			if (this.lvKey.SelectedItems.Count > 0)
			{
				// The store is updated first; if DeleteKeysQuota throws, the list item is left in
				// place.
				qm.DeleteKeysQuota(int.Parse(this.lvKey.SelectedItems[0].Tag.ToString()));
				this.lvKey.Items.Remove( lvKey.SelectedItems[0]);
			}
		}
	}
}
