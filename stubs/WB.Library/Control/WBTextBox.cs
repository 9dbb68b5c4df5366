// Stand-in for the host SDK's text box that refuses characters.
using System.Windows.Forms;

namespace WB.Library.Control
{
	public class WBTextBox : TextBox
	{
		public enum EWBType { None, NoHTTP, Alpha }

		/// <summary>Characters that cannot be typed into the box.</summary>
		public string InvalidStrings { get; set; } = "";

		/// <summary>Alpha takes letters and digits only; NoHTTP takes no "http://" prefix.</summary>
		public EWBType WBType { get; set; } = EWBType.None;

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar))
			{
				if (InvalidStrings != null && InvalidStrings.IndexOf(e.KeyChar) >= 0)
					e.Handled = true;
				else if (WBType == EWBType.Alpha && !char.IsLetterOrDigit(e.KeyChar))
					e.Handled = true;
			}
			base.OnKeyPress(e);
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			if (WBType == EWBType.NoHTTP && Text.ToLower().StartsWith("http://"))
			{
				Text = Text.Substring(7);
				return;
			}
			base.OnTextChanged(e);
		}
	}
}
