// Stand-in for the host SDK's base form of plug-in windows.
using System.Windows.Forms;

namespace WB.Library.Control
{
	public class WBFormBase : Form
	{
		/// <summary>Shows the wait cursor and locks the window while a long action runs.</summary>
		public void MakeBusy(bool busy)
		{
			Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
			Enabled = !busy;
			if (busy) Update();
		}
	}
}
