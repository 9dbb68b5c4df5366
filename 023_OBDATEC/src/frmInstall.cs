/*
 * A wizard form that lists the plugin DLLs in a domain's WebApp folder that are valid and not yet
 * installed, lets the user pick one and previews the URLs it will register. Pages are added in a
 * fixed order, and NextPressed acts on the page index: at 1 it rebuilds the plugin list, and at 2
 * it reads the chosen DLL's WebApplication subclasses into URLs. Picking a DLL sets txtURL to its
 * file name, which is copied into txtWebAppURL and put in place of "vdir" in each URL. Next stays
 * disabled until a plugin is selected and the name is not blank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using WB.Library;
using WB.Library.Web;
using WB.Library.Control;

namespace OBDATEC
{
	public class frmInstall : Form
	{
		private Panel panel2;
		public WBTextBox txtURL;
		public ListBox listWebPlugin;
		private Label label3;
		private Panel panel1;
		private Label label2;
		private Label label1;
		private Panel panel5;
		private Label label8;
		private Label label7;
        private WizardPage wizardPage1;
		private Container components;
		/// <summary>
		/// The domain name from the constructor, used to find the domain's folder, to open its
		/// message file and as the first segment of every listed URL.
		/// </summary>
		private string domain;
		private Panel panel3;
		private Label label5;
		private Label label6;
		public WBTextBox txtWebAppURL;
		public ListBox listURLs;
		private Label lblTotalURL;
        /// <summary>
        /// Namespace-qualified names of the WebApplication subclasses found by GetURLsFromDLL, in
        /// the same order as the URLs it returns; null until a DLL with types is read.
        /// </summary>
        public List<string> FullTypeAddress;

        public frmInstall(string dom)
        {
            InitializeComponent();
            this.wizardPage1.AutoShowCurrentPage = true;
            // NextPressed depends on this order: index 0 is the welcome page, 1 the plugin list, 2
            // the URL list and 3 the finish page.
            this.wizardPage1.AddPage(this.panel1, "Web Plugin Installer", "Welcome to Web Plugin Installer wizard.");
            this.wizardPage1.AddPage(this.panel2, "Web Plugin Installer", "Select the plugin you want to install on " + dom + " domain web server.");
            this.wizardPage1.AddPage(this.panel3, "Web Plugin Installer", "List of available URLs in this DLL.");
            this.wizardPage1.AddPage(this.panel5, "Web Plugin Installer", "Finished.");
            domain = dom;
            this.Text += " - " + this.domain;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInstall));
            this.panel2 = new System.Windows.Forms.Panel();
            this.txtURL = new WB.Library.Control.WBTextBox();
            this.listWebPlugin = new System.Windows.Forms.ListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.wizardPage1 = new WB.Library.Control.WizardPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblTotalURL = new System.Windows.Forms.Label();
            this.listURLs = new System.Windows.Forms.ListBox();
            this.txtWebAppURL = new WB.Library.Control.WBTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.txtURL);
            this.panel2.Controls.Add(this.listWebPlugin);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Location = new System.Drawing.Point(8, 56);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(304, 224);
            this.panel2.TabIndex = 7;
            // 
            // txtURL
            // 
            this.txtURL.InvalidStrings = "!@#$%^&*()~{}[];\':\",.<>?|\\ ";
            this.txtURL.Location = new System.Drawing.Point(16, 192);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new System.Drawing.Size(272, 20);
            this.txtURL.TabIndex = 3;
            this.txtURL.Visible = false;
            this.txtURL.TextChanged += new System.EventHandler(this.txtURL_TextChanged);
            // 
            // listWebPlugin
            // 
            this.listWebPlugin.FormattingEnabled = true;
            this.listWebPlugin.Location = new System.Drawing.Point(16, 72);
            this.listWebPlugin.Name = "listWebPlugin";
            this.listWebPlugin.Size = new System.Drawing.Size(272, 134);
            this.listWebPlugin.TabIndex = 1;
            this.listWebPlugin.SelectedIndexChanged += new System.EventHandler(this.listWebPlugin_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(280, 56);
            this.label3.TabIndex = 0;
            this.label3.Text = "Select the plugin(s) you want to install it on the current domain. after installi" +
                "ng them, you can user the plugin properties window to assign IP to it or configu" +
                "re the plugin.";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(36, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(304, 144);
            this.panel1.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(272, 32);
            this.label2.TabIndex = 3;
            this.label2.Text = "Press \"Next >\" to start installing your web plugin to domain.";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(272, 88);
            this.label1.TabIndex = 2;
            this.label1.Text = "This wizard will help you to install new web plugin for your domain on Webblaster" +
                " .NET server. Each domain can have it\'s own Web Plugin.";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.label8);
            this.panel5.Controls.Add(this.label7);
            this.panel5.Location = new System.Drawing.Point(36, 51);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(304, 177);
            this.panel5.TabIndex = 8;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(16, 88);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(272, 80);
            this.label8.TabIndex = 3;
            this.label8.Text = "After installing the web plugins they will be activated immediatlly, and will be" +
                " ready to use.";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(16, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(272, 56);
            this.label7.TabIndex = 2;
            this.label7.Text = "You have successfully selected the web plugins of your domian. Press \"Finish\" but" +
                "ton to install it, otherwise press \"Cancel\" to cancel.";
            // 
            // wizardPage1
            // 
            this.wizardPage1.CancelDialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.wizardPage1.CloseDialogResult = System.Windows.Forms.DialogResult.OK;
            this.wizardPage1.CloseVisible = false;
            this.wizardPage1.CurrentDescription = "(Your Description)";
            this.wizardPage1.CurrentTitle = "(Title)";
            this.wizardPage1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardPage1.FinishDialogResult = System.Windows.Forms.DialogResult.None;
            this.wizardPage1.FinishVisible = false;
            this.wizardPage1.Location = new System.Drawing.Point(0, 0);
            this.wizardPage1.Name = "wizardPage1";
            this.wizardPage1.Size = new System.Drawing.Size(306, 368);
            this.wizardPage1.TabIndex = 9;
            this.wizardPage1.NextPressed += new System.EventHandler(this.wizardPage1_NextPressed);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lblTotalURL);
            this.panel3.Controls.Add(this.listURLs);
            this.panel3.Controls.Add(this.txtWebAppURL);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Location = new System.Drawing.Point(1, 72);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(304, 224);
            this.panel3.TabIndex = 10;
            // 
            // lblTotalURL
            // 
            this.lblTotalURL.Location = new System.Drawing.Point(16, 208);
            this.lblTotalURL.Name = "lblTotalURL";
            this.lblTotalURL.Size = new System.Drawing.Size(272, 23);
            this.lblTotalURL.TabIndex = 4;
            this.lblTotalURL.Text = "label4";
            // 
            // listURLs
            // 
            this.listURLs.FormattingEnabled = true;
            this.listURLs.Location = new System.Drawing.Point(16, 96);
            this.listURLs.Name = "listURLs";
            this.listURLs.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.listURLs.Size = new System.Drawing.Size(272, 108);
            this.listURLs.TabIndex = 1;
            // 
            // txtWebAppURL
            // 
            this.txtWebAppURL.InvalidStrings = "!@#$%^&*()+=[]{};\':\",./<>?\\| ";
            this.txtWebAppURL.Location = new System.Drawing.Point(16, 64);
            this.txtWebAppURL.Name = "txtWebAppURL";
            this.txtWebAppURL.Size = new System.Drawing.Size(272, 20);
            this.txtWebAppURL.TabIndex = 3;
            this.txtWebAppURL.TextChanged += new System.EventHandler(this.txtWebAppURL_TextChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(272, 24);
            this.label5.TabIndex = 2;
            this.label5.Text = "Select the plugin main URL.";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(16, 16);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(280, 32);
            this.label6.TabIndex = 0;
            this.label6.Text = "The following URL will register by the selected web plugin.";
            // 
            // frmInstall
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(306, 368);
            this.Controls.Add(this.wizardPage1);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInstall";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Web Plugin Installer";
            this.Load += new System.EventHandler(this.frmInstall_Load);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }

        private void wizardPage1_NextPressed(object sender, EventArgs e)
        {
            if (this.wizardPage1.Value == 1)
            {
                // Repaint before the scan, which loads every DLL in the folder and can be slow.
                this.Refresh();
                this.Cursor = Cursors.WaitCursor;
                this.listWebPlugin.Items.Clear();
                string webAppPath = DomainUtility.GetDomainPath(domain);
                // Creating a missing WebApp folder keeps GetFiles from throwing, so an empty
                // folder just gives an empty list.
                if (!Directory.Exists(webAppPath + "\\WebApp"))
                {
                    Directory.CreateDirectory(webAppPath + "\\WebApp");
                }
                string[] webApps = Directory.GetFiles(webAppPath + "\\WebApp", "*.dll");
                FileInfo fi;
                foreach (string webApp in webApps)
                {
                    fi = new FileInfo(webApp);
                    // Names are lowercased before they are listed, and isDllInstalledBefore
                    // compares against the lowercased name.
                    if (!isDllInstalledBefore(fi.Name) && isValidWebPlugin(webApp))
                    {
                        this.listWebPlugin.Items.Add(fi.Name.ToLower());
                    }
                }
                // The list was just cleared and refilled, which leaves nothing selected, so this
                // branch disables Next until the user picks a plugin.
                if ((this.listWebPlugin.SelectedItem == null) || (this.txtURL.Text.Trim().Length == 0))
                {
                    this.wizardPage1.NextButton.Enabled = false;
                }
                else
                {
                    this.wizardPage1.NextButton.Enabled = true;
                }
                this.Cursor = Cursors.Default;
                return;
            }
            if (this.wizardPage1.Value == 2)
            {
                this.listURLs.Items.Clear();
                string webAppPath = DomainUtility.GetDomainPath(domain);
                // Relies on Next having been enabled only while a plugin was selected.
                string webAppFullName = webAppPath + "\\WebApp\\" + this.listWebPlugin.SelectedItem.ToString();
                string[] urls = GetURLsFromDLL(webAppFullName);
                this.txtWebAppURL.Text = this.txtURL.Text;
                for (int i = 0; i < urls.Length; i++)
                {
                    // Example: namespace "Shop.Vdir.Admin" becomes "shop/vdir/admin", and with the
                    // name "store" and domain "d" the item is "d/shop/store/admin".
                    this.listURLs.Items.Add(domain + "/" + urls[i].Replace("vdir", this.txtWebAppURL.Text.ToLower()));
                }
                this.lblTotalURL.Text = "URLs: " + this.listURLs.Items.Count.ToString();
                return;
            }
            if (this.wizardPage1.Value == this.wizardPage1.Pages - 1)
            {
                this.wizardPage1.CancelVisible = true;
            }
        }

        private bool isDllInstalledBefore(string dll)
        {
            // A domain with no "Installed VDirs" dictionary has nothing installed. The match is
            // exact, so only lowercase stored values can match.
            MessageFile msg = new MessageFile(domain, "webserver.webplugin.wbmsg");
            Dictionary URLList = msg.GetDictionary(OptionType.Triple, "Installed VDirs");
            if (URLList == null)
            {
                return false;
            }
            for (int i = 0; i < URLList.Count; i++)
            {
                if (URLList.Values[i] == dll.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        private string[] GetURLsFromDLL(string dll)
        {
            // Unlike isValidWebPlugin, this has no try, so a load or GetTypes exception reaches
            // NextPressed.
            Assembly assembly = Assembly.LoadFile(dll);
            Type[] types = assembly.GetTypes();
            List<string> result = new List<string>();
            if ((types != null) && (types.Length > 0))
            {
                this.FullTypeAddress = new List<string>();
                foreach (Type type in types)
                {
                    // Only direct subclasses count; a type that derives from WebApplication
                    // through another class is not listed.
                    if (type.BaseType == typeof(WebApplication))
                    {
                        result.Add(type.Namespace.ToLower().Replace(".", "/"));
                        this.FullTypeAddress.Add(type.Namespace + "." + type.Name);
                    }
                }
            }
            return result.ToArray();
        }

        private bool isValidWebPlugin(string fileName)
        {
            // A native DLL or one whose types fail to load is no web plugin; the other DLLs are
            // still listed.
            Type[] types;
            try
            {
                types = Assembly.LoadFile(fileName).GetTypes();
            }
            catch
            {
                return false;
            }
            if (types != null)
            {
                foreach (Type type in types)
                {
                    if (type.BaseType == typeof(WebApplication))
                    {
                        // Only the first direct subclass decides, through its parameterless
                        // constructor. A Component plugin is rejected, and so is one that cannot
                        // be created.
                        WebApplication app;
                        try
                        {
                            app = Activator.CreateInstance(type) as WebApplication;
                        }
                        catch
                        {
                            return false;
                        }
                        return !app.Component;
                    }
                }
            }
            return false;
        }

        private void frmInstall_Load(object sender, EventArgs e)
        {
            // Maps Esc to the wizard's own Cancel button.
            this.CancelButton = wizardPage1.CancelButton;
        }

        private void txtURL_TextChanged(object sender, EventArgs e)
        {
            // Next needs both a selected plugin and a non-blank name.
            if ((this.listWebPlugin.SelectedItem == null) || (this.txtURL.Text.Trim().Length == 0))
            {
                this.wizardPage1.NextButton.Enabled = false;
                return;
            }
            this.wizardPage1.NextButton.Enabled = true;
        }

        private void listWebPlugin_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((this.listWebPlugin.SelectedItem == null) || (this.txtURL.Text.Trim().Length == 0))
            {
                this.wizardPage1.NextButton.Enabled = false;
            }
            else
            {
                this.wizardPage1.NextButton.Enabled = true;
            }
            if (this.listWebPlugin.SelectedItem != null)
            {
                string webAppPath = DomainUtility.GetDomainPath(domain);
                if (!Directory.Exists(webAppPath + "\\WebApp"))
                {
                    Directory.CreateDirectory(webAppPath + "\\WebApp");
                }
                FileInfo fi = new FileInfo(webAppPath + "\\WebApp\\" + this.listWebPlugin.SelectedItem.ToString());
                // "shop.dll" gives "shop". txtURL is hidden, so it gets its text only here and in
                // the clearing below. Setting it raises txtURL_TextChanged, which rechecks Next.
                this.txtURL.Text = fi.Name.Replace(".dll", "");
                return;
            }
            // With no selection the name is cleared, and txtURL_TextChanged then disables Next.
            this.txtURL.Text = "";
        }

        private void txtWebAppURL_TextChanged(object sender, EventArgs e)
        {
            // Next follows the name alone on this page, and a blank name leaves the list as it is.
            this.wizardPage1.NextButton.Enabled = this.txtWebAppURL.Text.Trim().Length > 0;
            if (this.txtWebAppURL.Text.Trim().Length == 0)
            {
                return;
            }
            for (int i = 0; i < this.listURLs.Items.Count; i++)
            {
                string item= this.listURLs.Items[i].ToString();
                // An item with two parts is "domain/name" and is rebuilt in full. Otherwise the
                // second segment is replaced and the rest is kept, so "d/shop/store/admin" with
                // the text "web" becomes "d/web/store/admin".
                string[] urls = item.Split('/');
                if (urls.Length == 2)
                {
                    this.listURLs.Items[i] = domain + "/" + txtWebAppURL.Text;
                }
                else
                {
                    this.listURLs.Items[i] = domain + "/" + this.txtWebAppURL.Text + "/" + string.Join("/", urls, 2, urls.Length - 2);
                }
            }
            this.listURLs.Refresh();
        }
    }
}
