// Stand-in for the host SDK's plug-in about window.
using System.Drawing;
using System.Windows.Forms;
using WB.Library.Service;

namespace WB.Library.Control
{
	public class WBFormPluginAbout : Form
	{
		public WBFormPluginAbout(PluginInfo info)
		{
			Text = "About " + info.Name;
			ClientSize = new Size(420, 200);
			StartPosition = FormStartPosition.CenterScreen;
			var label = new Label
			{
				Dock = DockStyle.Fill,
				Padding = new Padding(12),
				Text = info.Name + "\r\n" + info.Description + "\r\nVersion " + info.Version + "\r\n\r\n" +
					info.Company + "\r\n" + info.Copyright + "\r\n" + info.Developer
			};
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(label);
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
