/*
 * Runs a wizard that installs the checked custom plugins into a domain and registers their web
 * plugins. Pages are added in a fixed order, and the PageShowed handler keys on the page index.
 * Showing the plugin-list page rebuilds the checklist and cpFiles from the installer files.
 * Showing the installation page copies every file of each checked plugin and then registers the
 * qualifying DLLs. getMax and installAll read cpFiles, so the list page must be shown before
 * installation. setProgress and setDesc report progress to the bar, the description label and the
 * log.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using WB.Library;
using WB.Library.Control;
using WB.Library.Web;

namespace OBDATEC
{
	public class frmWizardInstaller : System.Windows.Forms.Form
	{
		private WB.Library.Control.WizardPage wizardPage1;
		private System.Windows.Forms.Panel panelStart;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panelFinish;
		private System.Windows.Forms.Label label15;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panelSetup;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Panel panelConfirm;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Panel panelCP;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ListView listCustomPlugins;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.ProgressBar prgProcess;
		private System.Windows.Forms.LinkLabel linkClearCPlugins;
		private System.Windows.Forms.LinkLabel linkSelectCPlugins;

		string _domain;
		int _prg;
		bool _installed;
		string[] cpFiles;

		public frmWizardInstaller(string domain)
		{
			_domain = domain;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The order of these calls fixes the indices that wizardPage1_PageShowed switches on:
			// 1 is the plugin list and 3 is the installation page.
			wizardPage1.AddPage(panelStart,"Welcome","This wizard helps you to setup the first settings you need for a domain.");
			wizardPage1.AddPage(panelCP,"List of custom plugins","This is list of available custom plugins on your server.");
			wizardPage1.AddPage(panelConfirm,"Confirmation","Press \"Next\" to start the installation process.");
			wizardPage1.AddPage(panelSetup,"Installation","Please wait...");
			wizardPage1.AddPage(panelFinish,"Finish","You set up the domain");			
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWizardInstaller));
			this.panelFinish = new System.Windows.Forms.Panel();
			this.label15 = new System.Windows.Forms.Label();
			this.panelSetup = new System.Windows.Forms.Panel();
			this.prgProcess = new System.Windows.Forms.ProgressBar();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.panelConfirm = new System.Windows.Forms.Panel();
			this.label22 = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.panelCP = new System.Windows.Forms.Panel();
			this.linkClearCPlugins = new System.Windows.Forms.LinkLabel();
			this.linkSelectCPlugins = new System.Windows.Forms.LinkLabel();
			this.listCustomPlugins = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.label25 = new System.Windows.Forms.Label();
			this.wizardPage1 = new WB.Library.Control.WizardPage();
			this.panelStart = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.panelFinish.SuspendLayout();
			this.panelSetup.SuspendLayout();
			this.panelConfirm.SuspendLayout();
			this.panelCP.SuspendLayout();
			this.panelStart.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelFinish
			// 
			this.panelFinish.Controls.Add(this.label15);
			this.panelFinish.Location = new System.Drawing.Point(0, 128);
			this.panelFinish.Name = "panelFinish";
			this.panelFinish.Size = new System.Drawing.Size(312, 192);
			this.panelFinish.TabIndex = 5;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(16, 16);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(285, 80);
			this.label15.TabIndex = 14;
			this.label15.Text = "You installed the web plugin on the selected domain.\r\nAlso, the wizard copied the" +
				" contents of the selected web plugins to the related folders.\r\n";
			// 
			// panelSetup
			// 
			this.panelSetup.Controls.Add(this.prgProcess);
			this.panelSetup.Controls.Add(this.txtLog);
			this.panelSetup.Controls.Add(this.lblDescription);
			this.panelSetup.Controls.Add(this.label21);
			this.panelSetup.Controls.Add(this.label17);
			this.panelSetup.Location = new System.Drawing.Point(5, 88);
			this.panelSetup.Name = "panelSetup";
			this.panelSetup.Size = new System.Drawing.Size(312, 232);
			this.panelSetup.TabIndex = 7;
			// 
			// prgProcess
			// 
			this.prgProcess.Location = new System.Drawing.Point(16, 208);
			this.prgProcess.Name = "prgProcess";
			this.prgProcess.Size = new System.Drawing.Size(280, 16);
			this.prgProcess.TabIndex = 19;
			// 
			// txtLog
			// 
			this.txtLog.Location = new System.Drawing.Point(16, 80);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(280, 120);
			this.txtLog.TabIndex = 18;
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(16, 56);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(280, 23);
			this.lblDescription.TabIndex = 17;
			this.lblDescription.Text = "Generating script...";
			this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label21
			// 
			this.label21.Location = new System.Drawing.Point(16, 32);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(288, 23);
			this.label21.TabIndex = 15;
			this.label21.Text = "Please wait... It may takes a few minutes.";
			// 
			// label17
			// 
			this.label17.Location = new System.Drawing.Point(16, 16);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(288, 23);
			this.label17.TabIndex = 14;
			this.label17.Text = "Installing and Setting up web plugins.";
			// 
			// panelConfirm
			// 
			this.panelConfirm.Controls.Add(this.label22);
			this.panelConfirm.Controls.Add(this.label24);
			this.panelConfirm.Location = new System.Drawing.Point(8, 96);
			this.panelConfirm.Name = "panelConfirm";
			this.panelConfirm.Size = new System.Drawing.Size(312, 192);
			this.panelConfirm.TabIndex = 8;
			// 
			// label22
			// 
			this.label22.Location = new System.Drawing.Point(16, 120);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(288, 32);
			this.label22.TabIndex = 15;
			this.label22.Text = "Press \"Next >\" to start the installation process.";
			// 
			// label24
			// 
			this.label24.Location = new System.Drawing.Point(16, 16);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(288, 96);
			this.label24.TabIndex = 14;
			// The text came from the form's missing .resx.
			this.label24.Text = "The wizard will copy the files of the selected custom plugins to the folders of the domain " +
				"and register their web plugins on the domain web server.";
			// 
			// panelCP
			// 
			this.panelCP.Controls.Add(this.linkClearCPlugins);
			this.panelCP.Controls.Add(this.linkSelectCPlugins);
			this.panelCP.Controls.Add(this.listCustomPlugins);
			this.panelCP.Controls.Add(this.label25);
			this.panelCP.Location = new System.Drawing.Point(13, 84);
			this.panelCP.Name = "panelCP";
			this.panelCP.Size = new System.Drawing.Size(309, 233);
			this.panelCP.TabIndex = 9;
			// 
			// linkClearCPlugins
			// 
			this.linkClearCPlugins.AutoSize = true;
			this.linkClearCPlugins.LinkArea = new System.Windows.Forms.LinkArea(0, 10);
			this.linkClearCPlugins.Location = new System.Drawing.Point(75, 213);
			this.linkClearCPlugins.Name = "linkClearCPlugins";
			this.linkClearCPlugins.Size = new System.Drawing.Size(31, 14);
			this.linkClearCPlugins.TabIndex = 3;
			this.linkClearCPlugins.TabStop = true;
			this.linkClearCPlugins.Text = "Clear";
			this.linkClearCPlugins.UseCompatibleTextRendering = true;
			this.linkClearCPlugins.Click += new System.EventHandler(this.linkPlugins_Click);
			// 
			// linkSelectCPlugins
			// 
			this.linkSelectCPlugins.AutoSize = true;
			this.linkSelectCPlugins.LinkArea = new System.Windows.Forms.LinkArea(0, 10);
			this.linkSelectCPlugins.Location = new System.Drawing.Point(16, 213);
			this.linkSelectCPlugins.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
			this.linkSelectCPlugins.Name = "linkSelectCPlugins";
			this.linkSelectCPlugins.Size = new System.Drawing.Size(47, 13);
			this.linkSelectCPlugins.TabIndex = 2;
			this.linkSelectCPlugins.TabStop = true;
			this.linkSelectCPlugins.Text = "Select All";
			this.linkSelectCPlugins.Click += new System.EventHandler(this.linkPlugins_Click);
			// 
			// listCustomPlugins
			// 
			this.listCustomPlugins.CheckBoxes = true;
			this.listCustomPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
			this.listCustomPlugins.FullRowSelect = true;
			this.listCustomPlugins.Location = new System.Drawing.Point(16, 56);
			this.listCustomPlugins.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
			this.listCustomPlugins.Name = "listCustomPlugins";
			this.listCustomPlugins.Size = new System.Drawing.Size(280, 152);
			this.listCustomPlugins.TabIndex = 1;
			this.listCustomPlugins.View = System.Windows.Forms.View.Details;
			this.listCustomPlugins.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listCustomPlugins_ItemChecked);
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Plugin";
			this.columnHeader3.Width = 79;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Description";
			this.columnHeader4.Width = 160;
			// 
			// label25
			// 
			this.label25.Location = new System.Drawing.Point(16, 16);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(280, 32);
			this.label25.TabIndex = 0;
			this.label25.Text = "This is list of custom plugins will be installing on the domain.";
			// 
			// wizardPage1
			// 
			this.wizardPage1.CancelDialogResult = System.Windows.Forms.DialogResult.None;
			this.wizardPage1.CloseDialogResult = System.Windows.Forms.DialogResult.None;
			this.wizardPage1.CloseVisible = false;
			this.wizardPage1.CurrentDescription = "(Your Description)";
			this.wizardPage1.CurrentTitle = "(Title)";
			this.wizardPage1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wizardPage1.FinishDialogResult = System.Windows.Forms.DialogResult.None;
			this.wizardPage1.FinishVisible = false;
			this.wizardPage1.Location = new System.Drawing.Point(0, 0);
			this.wizardPage1.Name = "wizardPage1";
			this.wizardPage1.Size = new System.Drawing.Size(322, 368);
			this.wizardPage1.TabIndex = 0;
			this.wizardPage1.ClosePressed += new System.EventHandler(this.wizardPage1_ClosePressed);
			this.wizardPage1.PageShowed += new System.EventHandler(this.wizardPage1_PageShowed);
			this.wizardPage1.CancelPressed += new System.EventHandler(this.wizardPage1_CancelPressed);
			// 
			// panelStart
			// 
			this.panelStart.Controls.Add(this.label2);
			this.panelStart.Controls.Add(this.label1);
			this.panelStart.Location = new System.Drawing.Point(8, 8);
			this.panelStart.Name = "panelStart";
			this.panelStart.Size = new System.Drawing.Size(312, 216);
			this.panelStart.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(288, 112);
			this.label2.TabIndex = 1;
			this.label2.Text = "several thousand more configuration options accesible through WBCNF uility but th" +
				"e factory default settings will suffice until you being customizing those settin" +
				"gs.";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 48);
			this.label1.TabIndex = 0;
			this.label1.Text = "The next few windows walk you through handfull of configuration options that pers" +
				"onalize your web plugins.";
			// 
			// frmWizardInstaller
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 368);
			this.Controls.Add(this.wizardPage1);
			this.Controls.Add(this.panelCP);
			this.Controls.Add(this.panelFinish);
			this.Controls.Add(this.panelSetup);
			this.Controls.Add(this.panelStart);
			this.Controls.Add(this.panelConfirm);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmWizardInstaller";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Web server wizard...";
			this.Load += new System.EventHandler(this.frmWizardInstaller_Load);
			this.panelFinish.ResumeLayout(false);
			this.panelSetup.ResumeLayout(false);
			this.panelSetup.PerformLayout();
			this.panelConfirm.ResumeLayout(false);
			this.panelCP.ResumeLayout(false);
			this.panelCP.PerformLayout();
			this.panelStart.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		void showError(string title,string message)
		{
			MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void frmWizardInstaller_Load(object sender, System.EventArgs e)
		{
		}

		private void wizardPage1_PageShowed(object sender, System.EventArgs e)
		{
			switch(wizardPage1.Value)
			{
				case 1:
					wizardPage1.Refresh();
					this.Cursor = Cursors.WaitCursor;
					// Rebuilding clears earlier checks, so after coming back to this page the user
					// must check plugins again. Next stays disabled until at least one item is
					// checked.
					this.makeCPList();
					this.Cursor = Cursors.Default;
					this.wizardPage1.NextButton.Enabled = this.hasAnyChecked();
					break;
				// Installation runs synchronously on the UI thread. A failure is logged and shown,
				// and _installed is still set, so a failed install also moves to "Finished" and is
				// never retried.
				case 3:
					wizardPage1.Refresh();
					if (!_installed)
					{
						VisibleBar(false);
						this.Cursor = Cursors.WaitCursor;
						try
						{
							installAll();
						}
						catch (Exception ex)
						{
							setDesc("Installation failed: " + ex.Message);
							showError("Installation failed", ex.Message);
						}
						_installed = true;
						this.Cursor = Cursors.Default;
					}
					this.wizardPage1.CurrentDescription = "Press \"Next >\" to finish.";
					this.wizardPage1.CurrentTitle = "Finished";
					this.wizardPage1.BackButton.Enabled = false;
					this.wizardPage1.CancelButton.Enabled = false;
					this.wizardPage1.NextButton.Enabled = true;
					break;
			}
		}
		/// <summary>
		/// _prg counts installed files across all plugins and is only ever incremented. With max 4,
		/// the bar reads 25, 50, 75, 100, and with max 3 integer division gives 33, 66, 100. It is
		/// called only after a file is installed, so max is at least 1 here.
		/// </summary>
		void setProgress(int max)
		{
			_prg++;
			prgProcess.Value = (_prg*100/max);
			prgProcess.Refresh();
		}
		/// <summary>
		/// The total is the sum of SourceTarget entries over the checked plugins. It rereads each
		/// installer file with the same check that installAll applies.
		/// </summary>
		int getMax()
		{
			int max = 0;
			CustomPluginInstaller installer = new CustomPluginInstaller();
			for(int i=0;i<cpFiles.Length;i++)
			{
				CustomPluginInstallerInfo info = installer.ReadFile(cpFiles[i]);
				if (isCPPluginChecked(info.PluginName))
				{
					max += info.SourceTarget.Length;
				}
			}
			return max;
		}
		void installAll()
		{
			if (_installed)
				return;
			string domain = _domain;
			int max = getMax();

			ArrayList checkedPlugins = new ArrayList();

			if (listCustomPlugins.CheckedIndices.Count>0)
				setDesc("Installing custom plugin files...");
			CustomPluginInstaller cpinstaller = new CustomPluginInstaller();
			for(int j=0;j<cpFiles.Length;j++)
			{
				// A plugin is installed when a checked row's text equals its PluginName, ignoring
				// case. Each SourceTarget entry is then installed by its index.
				CustomPluginInstallerInfo info = cpinstaller.ReadFile(cpFiles[j]);
				if (this.isCPPluginChecked(info.PluginName))
				{
					checkedPlugins.Add(info);
					setDesc(String.Format("Custom plugin - Name: {0}   Mother: {1}",info.PluginName,info.Mother));
					for(int i=0;i<info.SourceTarget.Length;i++)
					{
						setDesc("File: " + info.SourceTarget[i].Source);
						cpinstaller.Install(i,info,domain);
						this.setProgress(max);
					}
				}
			}
			// Registration sees only the plugins checked above, and it runs after all of their
			// files have been installed.
			registerWebPlugins(domain, (CustomPluginInstallerInfo[])checkedPlugins.ToArray(typeof(CustomPluginInstallerInfo)));
			setDesc("Finished.");
		}
		/// <summary>
		/// Only checked rows are compared, so an unchecked row with the same name does not count.
		/// The first checked match returns true.
		/// </summary>
		bool isCPPluginChecked(string name)
		{
			for(int i=0;i<this.listCustomPlugins.Items.Count;i++)
			{
				if(this.listCustomPlugins.Items[i].Checked == true)
				{
					if (this.listCustomPlugins.Items[i].Text.ToLower() == name.ToLower())
						return true;
				}
			}
			return false;
		}

		#region hasAnyChecked
		bool hasAnyChecked()
		{
			return this.listCustomPlugins.CheckedItems.Count > 0;
		}
		#endregion

		/// <summary>
		/// Collects VDirDll and Name for each plugin whose Mother is "webserver.dll" in any case
		/// and whose NeedToRegister is set. The two lists stay index-aligned. A DLL missing from
		/// the domain's WebApp folder is skipped without a log line.
		/// </summary>
		void registerWebPlugins(string domain,CustomPluginInstallerInfo[] infos)
		{
			ArrayList dlls = new ArrayList();
			ArrayList names = new ArrayList();
			for(int i=0;i<infos.Length;i++)
			{
				CustomPluginInstallerInfo info = infos[i];
				if (info.Mother.ToLower() == "webserver.dll" && info.NeedToRegister)
				{
					dlls.Add(info.VDirDll);
					names.Add(info.Name);
				}
			}

			VDirConfigurationFile file = new VDirConfigurationFile(domain);
			for(int i=0;i<dlls.Count;i++)
			{
				string fileName = WB.Library.DomainUtility.GetDomainPath(domain) + "\\WebApp\\" + dlls[i];
				if (!System.IO.File.Exists(fileName))
					continue;
				string[] urls;
				bool result = file.RegisterDLL(fileName,names[i].ToString(),out urls);
				if (result)
				{
					this.setDesc(string.Format("WebPlugin registered. File: {0}  VDir: {1}  Urls: {2}",dlls[i],names[i],urls.Length));
					// As the Web Plugin Manager does after registering (frmWebPlugin.menuInstall_Click).
					try
					{
						foreach (Type t in System.Reflection.Assembly.LoadFile(fileName).GetTypes())
						{
							// Only a type whose direct base is WebApplicationGlobal matches. The
							// first match is created, given the DLL name and notified of the
							// domain. Any exception from loading, creating or notifying is
							// swallowed.
							if (t.BaseType == typeof(WebApplicationGlobal))
							{
								WebApplicationGlobal wpGlobal = (WebApplicationGlobal)Activator.CreateInstance(t);
								wpGlobal.ApplicationFile = dlls[i].ToString();
								wpGlobal.WebPluginRegistered(domain);
								break;
							}
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// A null text clears the label without logging. Otherwise the text goes to the label and
		/// to a new log line. The Refresh calls and the short sleep let the controls repaint while
		/// installation keeps the UI thread busy.
		/// </summary>
		void setDesc(string txt)
		{
			if (txt == null)
			{
				this.lblDescription.Text="";
				return;
			}
			this.lblDescription.Text = txt;
			this.wizardPage1.Refresh();
			this.txtLog.AppendText(txt + "\r\n");
			this.txtLog.Refresh();
			System.Threading.Thread.Sleep(2);
		}

		#region VisibleBar
		/// <summary>
		/// Called with false before installation so the user cannot leave mid-install. Case 3
		/// re-enables Next afterwards.
		/// </summary>
		void VisibleBar(bool en)
		{
			this.wizardPage1.NextButton.Enabled = en;
			this.wizardPage1.BackButton.Enabled = en;
			this.wizardPage1.CancelButton.Enabled = en;
		}
		#endregion
		
		#region makeCPList
		void makeCPList()
		{
			this.listCustomPlugins.Items.Clear();
			CustomPluginInstaller installer = new CustomPluginInstaller();
			string[] infosFiles = installer.GetAllInstallerFiles();
			this.cpFiles = infosFiles;
			for(int i=0;i<infosFiles.Length;i++)
			{
				CustomPluginInstallerInfo info = installer.ReadFile(infosFiles[i]);
				ListViewItem item = new ListViewItem(new string[]{info.PluginName,info.PluginDescription});
				item.Checked = false;
				this.listCustomPlugins.Items.Add(item);
			}
		}
		#endregion

		#region getHashtable
		/// <summary>
		/// Splits each command at its first space: "port 8080" gives port → "8080", and "a b c"
		/// gives a → "b c". Commands without a space are skipped, and for a repeated name the first
		/// value is kept.
		/// </summary>
		Hashtable getHashtable(string[] cmds)
		{
			Hashtable table = new Hashtable();
			foreach(string cmd in cmds)
			{
				int et = cmd.IndexOf(" ");
				if (et == -1)
					continue;
				string name = cmd.Substring(0,et);
				string value = cmd.Substring(et + 1);
				if (!table.Contains(name))
					table.Add(name,value);
			}
			return table;
		}
		#endregion

		private void wizardPage1_ClosePressed(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void wizardPage1_CancelPressed(object sender, System.EventArgs e)
		{
			this.Close();
		}

		static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			// Shows the exception message and stack trace in an error box, then exits the
			// application.
			MessageBox.Show("There is an error with Mivenia .NET Setup Wizard application.\r\n" +
				"The common reason for this problem is that the wizard\r\n" +
				"could not find the Mivenia .NET running object.\r\n\r\n" +
				"This error closes the wizard application.\r\n" +
				"For further information contact: support@vendor.example\r\n\r\n" +
				"Error Message: " + e.Exception.Message + "\r\nStack:" + e.Exception.StackTrace,
				"Error: " + e.Exception.Message,
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
			Application.Exit();
		}

		private void linkPlugins_Click(object sender, System.EventArgs e)
		{
			LinkLabel lnk = sender as LinkLabel;
			int i = 0;
			// Both links share this handler and are told apart by control Name. Each Checked
			// change raises ItemChecked, which updates the Next button.
			switch(lnk.Name)
			{
				case "linkSelectCPlugins":
					for(;i<this.listCustomPlugins.Items.Count;i++)
						this.listCustomPlugins.Items[i].Checked = true;
					break;
				case "linkClearCPlugins":
					for(;i<this.listCustomPlugins.Items.Count;i++)
						this.listCustomPlugins.Items[i].Checked = false;
					break;
			}
		}

		private void listCustomPlugins_ItemChecked(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
		{
			this.wizardPage1.NextButton.Enabled = this.hasAnyChecked();
		}
	}
}
