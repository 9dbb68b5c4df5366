// Stand-in for the host SDK's config file editor (HelperUtility.LoadWbCnf): the text of a .wbmsg
// file in a text box, written back with Save.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WB.Utility
{
	public class ConfigEditor : Form
	{
		private readonly string path;
		private readonly TextBox text;

		public ConfigEditor(string path)
		{
			this.path = path;
			Text = Path.GetFileName(path);
			ClientSize = new Size(520, 400);
			StartPosition = FormStartPosition.CenterScreen;
			text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, AcceptsReturn = true };
			text.Text = File.Exists(path) ? File.ReadAllText(path) : "";
			var save = new Button { Text = "Save", Dock = DockStyle.Bottom };
			save.Click += (s, e) => Save();
			Controls.Add(text);
			Controls.Add(save);
		}

		public void Save()
		{
			File.WriteAllText(path, text.Text);
			Close();
		}
	}
}
