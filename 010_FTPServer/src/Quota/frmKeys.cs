/*
 * A fixed-size dialog that adds or edits one quota record. The caller's Hashtable supplies "new",
 * "key", an optional "quota" and, for an existing record, "id". The constructor builds the fields
 * and fills in key and quota from that table; when the record is not new, it also fills in the
 * user flag and description from the manager's row. OK checks the input, then calls the manager's
 * add or update. The dialog closes with DialogResult.OK only when that call reports success.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace FTPServer.Quota
{
	/// <summary>
	/// Adds ("new" true) or edits (the row "id") one quota: a key's or a user's, in megabytes.
	/// </summary>
	public class frmKeys : Form
	{
		/// <summary>
		/// Read by both the constructor and ok_Click. The casts of "new" to bool throw if that
		/// entry is missing or is not a bool.
		/// </summary>
		private readonly Hashtable list;
		private readonly CQuotaManager qm;
		private readonly TextBox key = new TextBox();
		private readonly CheckBox isUser = new CheckBox();
		private readonly TextBox descr = new TextBox();
		private readonly TextBox quota = new TextBox();

		public frmKeys(Hashtable list, CQuotaManager qm, CPermission p)
		{
			this.list = list;
			this.qm = qm;
			ClientSize = new Size(360, 170);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			// y is the top of the next row. AddField and the check-box row each advance it by 28,
			// so rows stay 28 pixels apart and the buttons land below the last one.
			int y = 10;
			AddField("Key or user", key, "key", ref y);
			isUser.Name = "isuser";
			isUser.Text = "A user";
			isUser.Location = new Point(110, y);
			Controls.Add(isUser);
			y += 28;
			AddField("Description", descr, "descr", ref y);
			AddField("Quota (M)", quota, "quota", ref y);

			Button ok = new Button();
			ok.Name = "ok";
			ok.Text = "OK";
			ok.Location = new Point(190, y + 4);
			ok.Click += new EventHandler(ok_Click);
			Controls.Add(ok);
			Button cancel = new Button();
			cancel.Name = "cancel";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(274, y + 4);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;

			key.Text = Convert.ToString(list["key"]);
			if (list.ContainsKey("quota"))
				quota.Text = Convert.ToString(list["quota"]);
			// "id" is read only for an existing record. If no row comes back, the user flag and
			// description stay blank.
			if (!(bool)list["new"])
			{
				DataRow row = qm.GetQuota(Convert.ToInt32(list["id"]));
				if (row != null)
				{
					isUser.Checked = Convert.ToBoolean(row["isuser"]);
					descr.Text = Convert.ToString(row["descr"]);
				}
			}
		}

		private void AddField(string text, TextBox box, string name, ref int y)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(8, y + 3);
			label.Width = 100;
			Controls.Add(label);
			box.Name = name;
			box.Location = new Point(110, y);
			box.Width = 240;
			Controls.Add(box);
			y += 28;
		}

		private void ok_Click(object sender, EventArgs e)
		{
			int size;
			// The quota must parse as a whole number of at least 0 megabytes. "12.5", "-1" or ""
			// is refused, and the dialog stays open.
			if (key.Text.Trim().Length == 0 || !int.TryParse(quota.Text.Trim(), out size) || size < 0)
			{
				MessageBox.Show(this, "A key or user and a quota in megabytes are needed.", Text);
				return;
			}
			bool done = (bool)list["new"]
				? qm.AddQuota(key.Text.Trim(), isUser.Checked, size, descr.Text.Trim())
				: qm.UpdateQuota(Convert.ToInt32(list["id"]), key.Text.Trim(), isUser.Checked, size, descr.Text.Trim());
			// On failure DialogResult is left unset, so the modal dialog stays open for another
			// try.
			if (!done)
			{
				MessageBox.Show(this, "ftp.quota.mdb cannot be written.", Text);
				return;
			}
			// Setting DialogResult closes the modal dialog. Cancel closes it the same way through
			// its own DialogResult.
			DialogResult = DialogResult.OK;
		}
	}
}
