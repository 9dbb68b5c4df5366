/*
 * Builds the FTP settings dialog in code and keeps it in step with ftp.mdb through
 * FtpAccessManager. Fill reads the folders of users and then of keys into the list, and each item
 * carries its FtpAccessData in Tag. Selecting an item copies that row into the edit fields and the
 * rights boxes. Add, Update and Remove each make their database call and then call Fill again, so
 * the list shows what was stored. The module is told of a new or removed folder only after the
 * database call reports success.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FtpServer;
using FtpServer.Library;

namespace OBDATEC
{
	/// <summary>
	/// The FTP plug-in's settings window: the virtual folders of users and keys (VDIRS in ftp.mdb)
	/// with their rights. Adding and removing a folder raises the module's virtual-directory events.
	/// </summary>
	public class frmAdmin : Form
	{
		private readonly string domain;
		private readonly FTPModule module;
		private readonly ListView vdirs = new ListView();
		private readonly TextBox owner = new TextBox();
		private readonly CheckBox isKey = new CheckBox();
		private readonly TextBox alias = new TextBox();
		private readonly TextBox path = new TextBox();
		private readonly CheckBox[] rights = new CheckBox[6];
		/// <summary>
		/// flags, flagNames and flagTexts run parallel to rights, so index i of each array
		/// describes the same check box. The order here decides which bit each box sets.
		/// </summary>
		private static readonly EHomeFlag[] flags = { EHomeFlag.ReadFile, EHomeFlag.WriteFile, EHomeFlag.DeleteFile, EHomeFlag.CreateFolder, EHomeFlag.DeleteFolder, EHomeFlag.List };
		private static readonly string[] flagNames = { "read", "write", "delete", "mkdir", "rmdir", "list" };
		private static readonly string[] flagTexts = { "Read files", "Write files", "Delete files", "Create folders", "Delete folders", "List" };

		public frmAdmin(string domain, FTPModule module)
		{
			this.domain = domain;
			this.module = module;
			Text = "FTP Server - " + domain;
			ClientSize = new Size(640, 440);
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;

			vdirs.Name = "vdirs";
			vdirs.View = View.Details;
			vdirs.FullRowSelect = true;
			vdirs.HideSelection = false;
			vdirs.MultiSelect = false;
			vdirs.Location = new Point(8, 8);
			vdirs.Size = new Size(624, 220);
			vdirs.Columns.Add("Owner", 90);
			vdirs.Columns.Add("Key", 40);
			vdirs.Columns.Add("Alias", 80);
			vdirs.Columns.Add("Path", 160);
			vdirs.Columns.Add("Rights", 170);
			vdirs.Columns.Add("Size", 70);
			vdirs.SelectedIndexChanged += new EventHandler(vdirs_SelectedIndexChanged);
			Controls.Add(vdirs);

			int y = 240;
			AddField("User or key", owner, "owner", ref y);
			isKey.Name = "iskey";
			isKey.Text = "Is a key";
			// AddField has already moved y one row down, so y - 30 puts this box on the owner row.
			isKey.Location = new Point(360, y - 30);
			Controls.Add(isKey);
			AddField("Alias", alias, "alias", ref y);
			AddField("Path", path, "path", ref y);
			// This is set after AddField, which gives every text box a width of 230.
			path.Width = 480;
			for (int i = 0; i < rights.Length; i++)
			{
				rights[i] = new CheckBox();
				rights[i].Name = flagNames[i];
				rights[i].Text = flagTexts[i];
				// The boxes sit in two rows of three: i % 3 picks the column and i / 3 the row.
				// For example, box 4 (rmdir) lands at x 158, one row of 24 below y.
				rights[i].Location = new Point(8 + (i % 3) * 150, y + (i / 3) * 24);
				rights[i].Width = 140;
				Controls.Add(rights[i]);
			}

			AddButton("&Add", "add", 8, new EventHandler(add_Click));
			AddButton("&Update", "update", 96, new EventHandler(update_Click));
			AddButton("&Remove", "remove", 184, new EventHandler(remove_Click));
			// There is no click handler: DialogResult OK closes the dialog, and as CancelButton
			// the button also answers Esc.
			Button close = AddButton("&Close", "close", 552, null);
			close.DialogResult = DialogResult.OK;
			CancelButton = close;

			Fill();
		}

		private void AddField(string text, TextBox box, string name, ref int y)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(8, y + 3);
			label.Width = 100;
			Controls.Add(label);
			box.Name = name;
			box.Location = new Point(112, y);
			box.Width = 230;
			Controls.Add(box);
			y += 30;
		}

		private Button AddButton(string text, string name, int x, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.Name = name;
			button.Location = new Point(x, 404);
			if (click != null)
				button.Click += click;
			Controls.Add(button);
			return button;
		}

		/// <summary>Lists the folders of every user, then of every key.</summary>
		private void Fill()
		{
			vdirs.Items.Clear();
			// Users come first, then keys. When GetDirectories returns null for either kind, that
			// kind is left out.
			foreach (bool key in new bool[] { false, true })
			{
				FtpAccessData[] rows = new FtpAccessManager(domain, null, key).GetDirectories();
				if (rows == null)
					continue;
				foreach (FtpAccessData row in rows)
				{
					ListViewItem item = new ListViewItem(row.Name);
					item.SubItems.Add(key ? "yes" : "");
					item.SubItems.Add(row.Alias);
					item.SubItems.Add(row.Path);
					// Only the low byte of Flags is kept, and the enum's ToString names the rights
					// that are set.
					item.SubItems.Add(((EHomeFlag)(byte)row.Flags).ToString());
					item.SubItems.Add(row.Size.ToString());
					// The selection and button handlers read the row back from Tag.
					item.Tag = row;
					vdirs.Items.Add(item);
				}
			}
		}

		private void vdirs_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With nothing selected, the fields keep whatever they showed before.
			if (vdirs.SelectedItems.Count == 0)
				return;
			FtpAccessData row = (FtpAccessData)vdirs.SelectedItems[0].Tag;
			owner.Text = row.Name;
			isKey.Checked = row.IsKey;
			alias.Text = row.Alias;
			path.Text = row.Path;
			for (int i = 0; i < rights.Length; i++)
				rights[i].Checked = ((EHomeFlag)(byte)row.Flags & flags[i]) != 0;
		}

		private int Flags()
		{
			EHomeFlag value = EHomeFlag.Empty;
			for (int i = 0; i < rights.Length; i++)
				if (rights[i].Checked)
					value |= flags[i];
			return (int)value;
		}

		private bool Check()
		{
			// Text that holds only whitespace counts as empty.
			if (owner.Text.Trim().Length > 0 && alias.Text.Trim().Length > 0 && path.Text.Trim().Length > 0)
				return true;
			MessageBox.Show(this, "User or key, alias and path are needed.", Text);
			return false;
		}

		private void add_Click(object sender, EventArgs e)
		{
			if (!Check())
				return;
			// The owner name and the key status come from the edit fields, unlike in update and
			// remove.
			FtpAccessManager manager = new FtpAccessManager(domain, owner.Text.Trim(), isKey.Checked);
			if (!manager.AddDirectoryAlias(alias.Text.Trim(), path.Text.Trim(), Flags(), 0))
			{
				MessageBox.Show(this, "The alias exists already or ftp.mdb cannot be opened.", Text);
				return;
			}
			module.OnVDirCreated(this, new VirtualDirectoryCreatedEventArgs(owner.Text.Trim(), domain, alias.Text.Trim(), alias.Text.Trim(), path.Text.Trim(), Flags()));
			Fill();
		}

		private void update_Click(object sender, EventArgs e)
		{
			if (vdirs.SelectedItems.Count == 0 || !Check())
				return;
			FtpAccessData row = (FtpAccessData)vdirs.SelectedItems[0].Tag;
			// The owner and the key status come from the selected row, and the folder is found by
			// its stored alias. Only the alias, path and rights from the fields are written.
			FtpAccessManager manager = new FtpAccessManager(domain, row.Name, row.IsKey);
			if (!manager.UpdateDirectoryAlias(row.Alias, alias.Text.Trim(), path.Text.Trim(), Flags()))
				MessageBox.Show(this, "The folder cannot be changed.", Text);
			// The list is reloaded even after a failure, so it shows what is stored.
			Fill();
		}

		private void remove_Click(object sender, EventArgs e)
		{
			if (vdirs.SelectedItems.Count == 0)
				return;
			FtpAccessData row = (FtpAccessData)vdirs.SelectedItems[0].Tag;
			// The deleted event is raised only when the removal succeeded; the list is refilled
			// either way.
			if (new FtpAccessManager(domain, row.Name, row.IsKey).RemoveDirectoryAlias(row.Alias))
				module.OnVDirDeleted(this, new VirtualDirectoryDeletedEventArgs(row.Name, domain, row.Alias, row.Alias, row.Path, row.Flags));
			Fill();
		}
	}
}
