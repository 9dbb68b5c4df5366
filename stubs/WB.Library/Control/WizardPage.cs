// Stand-in for the host SDK's wizard control: shows one of its pages (a Panel of the form) at a time
// under a title and a description, with Back, Next, Finish, Cancel and Close buttons. Next and Back
// move between the pages; on the last page Next and Cancel give way to Close (captioned "Finish"
// there). Cancel and Close raise their events; Finish, Cancel and Close end the dialog with their
// DialogResult when it is not None.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WB.Library.Control
{
	public class WizardPage : UserControl
	{
		private class Page
		{
			public Panel Panel;
			public string Title;
			public string Description;
		}

		private readonly List<Page> pages = new List<Page>();
		private readonly Panel header = new Panel();
		private readonly Label lblTitle = new Label();
		private readonly Label lblDescription = new Label();
		private readonly Panel body = new Panel();
		private readonly Panel buttons = new Panel();
		private readonly Button btnBack = new Button();
		private readonly Button btnNext = new Button();
		private readonly Button btnFinish = new Button();
		private readonly Button btnCancel = new Button();
		private readonly Button btnClose = new Button();
		private int current = -1;
		private bool cancelVisible = true;
		private bool closeVisible;
		private bool finishVisible;

		public event EventHandler NextPressed;
		public event EventHandler PageShowed;
		public event EventHandler CancelPressed;
		public event EventHandler ClosePressed;

		public WizardPage()
		{
			header.Dock = DockStyle.Top;
			header.Height = 56;
			header.BackColor = Color.White;
			lblTitle.Font = new Font(Font, FontStyle.Bold);
			header.Padding = new Padding(12, 8, 8, 0);
			lblTitle.Dock = DockStyle.Top;
			lblTitle.Height = 18;
			lblDescription.Dock = DockStyle.Fill;
			lblDescription.Padding = new Padding(12, 0, 0, 0);
			header.Controls.Add(lblDescription);
			header.Controls.Add(lblTitle);

			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 40;
			btnBack.Text = "< Back";
			btnNext.Text = "Next >";
			btnFinish.Text = "Finish";
			btnCancel.Text = "Cancel";
			btnClose.Text = "Close";
			foreach (Button b in new[] { btnBack, btnNext, btnFinish, btnCancel, btnClose })
			{
				b.Size = new Size(68, 23);
				b.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				buttons.Controls.Add(b);
			}
			btnBack.Click += delegate { Move(-1); };
			btnNext.Click += delegate { Move(1); if (NextPressed != null) NextPressed(this, EventArgs.Empty); };
			btnFinish.Click += delegate { Press(null, FinishDialogResult); };
			btnCancel.Click += delegate { Press(CancelPressed, CancelDialogResult); };
			btnClose.Click += delegate { Press(ClosePressed, CloseDialogResult); };

			body.Dock = DockStyle.Fill;
			Controls.Add(body);
			Controls.Add(header);
			Controls.Add(buttons);
			Size = new Size(306, 368);
			AutoShowCurrentPage = true;
			CancelDialogResult = DialogResult.Cancel;
			CloseDialogResult = DialogResult.None;
			FinishDialogResult = DialogResult.None;
			PlaceButtons();
		}

		/// <summary>Shows the first page as soon as it is added.</summary>
		public bool AutoShowCurrentPage { get; set; }

		public DialogResult CancelDialogResult { get; set; }
		public DialogResult CloseDialogResult { get; set; }
		public DialogResult FinishDialogResult { get; set; }

		public Button NextButton { get { return btnNext; } }
		public Button BackButton { get { return btnBack; } }
		public Button CancelButton { get { return btnCancel; } }

		/// <summary>The index of the page shown.</summary>
		public int Value
		{
			get { return current; }
			set { ShowPage(value); }
		}

		public int Pages { get { return pages.Count; } }

		public string CurrentTitle
		{
			get { return lblTitle.Text; }
			set { lblTitle.Text = value; }
		}

		public string CurrentDescription
		{
			get { return lblDescription.Text; }
			set { lblDescription.Text = value; }
		}

		public bool CancelVisible
		{
			get { return cancelVisible; }
			set { cancelVisible = value; PlaceButtons(); }
		}

		public bool CloseVisible
		{
			get { return closeVisible; }
			set { closeVisible = value; PlaceButtons(); }
		}

		public bool FinishVisible
		{
			get { return finishVisible; }
			set { finishVisible = value; PlaceButtons(); }
		}

		public void AddPage(Panel panel, string title, string description)
		{
			panel.Visible = false;
			if (panel.Parent != null) panel.Parent.Controls.Remove(panel);
			panel.Location = new Point(0, 0);
			body.Controls.Add(panel);
			pages.Add(new Page { Panel = panel, Title = title, Description = description });
			if (AutoShowCurrentPage && current < 0)
				ShowPage(0);
			else if (current >= 0)
			{
				cancelVisible = current < pages.Count - 1;
				PlaceButtons();
			}
		}

		private void Move(int step)
		{
			ShowPage(current + step);
		}

		private void ShowPage(int index)
		{
			if (index < 0 || index >= pages.Count) return;
			if (current >= 0 && current < pages.Count) pages[current].Panel.Visible = false;
			current = index;
			Page page = pages[index];
			page.Panel.Visible = true;
			lblTitle.Text = page.Title;
			lblDescription.Text = page.Description;
			btnBack.Enabled = index > 0;
			btnNext.Enabled = true;
			btnCancel.Enabled = true;
			cancelVisible = index < pages.Count - 1;
			PlaceButtons();
			if (PageShowed != null) PageShowed(this, EventArgs.Empty);
		}

		private void Press(EventHandler handler, DialogResult result)
		{
			if (handler != null) handler(this, EventArgs.Empty);
			Form form = FindForm();
			if (result != DialogResult.None && form != null) form.DialogResult = result;
		}

		/// <summary>Shows and lines up the buttons from the right edge.</summary>
		private void PlaceButtons()
		{
			bool last = current >= 0 && current == pages.Count - 1;
			btnBack.Visible = true;
			btnNext.Visible = !last;
			btnFinish.Visible = finishVisible;
			btnCancel.Visible = cancelVisible;
			btnClose.Visible = closeVisible || last;
			// The pages' texts call the button that ends the wizard on its last page "Finish".
			btnClose.Text = last ? "Finish" : "Close";
			int x = buttons.Width - 8;
			foreach (Button b in new[] { btnClose, btnCancel, btnFinish, btnNext, btnBack })
			{
				if (b == btnClose && !(closeVisible || last)) continue;
				if (b == btnCancel && !cancelVisible) continue;
				if (b == btnFinish && !finishVisible) continue;
				if (b == btnNext && last) continue;
				x -= b.Width;
				b.Location = new Point(x, 9);
				x -= 6;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			PlaceButtons();
		}
	}
}
