/*
 * Shows a read-only properties dialog for one installed web plugin of a domain. The constructor
 * loads the plugin assembly from the domain's WebApp folder and reads its description and version.
 * It fills the URL tab from the passed array and gives a WebPluginInfoShow snapshot to the
 * property grid on the Info tab.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using WB.Library.Web;

namespace OBDATEC
{
	internal class frmProperty : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.TabControl tabProperty;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.ListView listUrl;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Label lblUrls;

		private string url;
		private string domain;
		private string file;

		public frmProperty(string domain,WebPluginInfo info,string[] urls)
		{
			this.InitializeComponent();
			this.domain = domain;
			file = info.File;
			url = info.Url;
			this.lblUrls.Text = urls.Length.ToString() + " Urls have registered.";
			// The path is the domain path plus "\WebApp\" plus the plugin's file name. This call
			// sits outside the try blocks, so a load failure propagates out of the constructor.
			Assembly asm = Assembly.LoadFile(WB.Library.DomainUtility.GetDomainPath(domain) + "\\WebApp\\" + file);
			string desc = "[No Description]";
			string ver = "[No Version]";
			try
			{
				// Indexing [0] throws when the assembly has no description attribute, and the
				// empty catch then keeps the "[No Description]" placeholder. The version read
				// below falls back to "[No Version]" the same way.
				desc = ((AssemblyDescriptionAttribute)asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute),true)[0]).Description;
			}
			catch{}
			try
			{
				ver = asm.GetName().Version.ToString();
			}
			catch{}
			for (int i=0;i<urls.Length;i++)
				this.listUrl.Items.Add(urls[i]);
			
			// The grid's URL count comes from the list just filled, so it matches the label text
			// built from urls.Length.
			WebPluginInfoShow infoShow = new WebPluginInfoShow(domain,info.File,desc,ver,info.Url,listUrl.Items.Count);
			this.propertyGrid1.SelectedObject = infoShow;
		}

		/// <summary>
		/// Every property has only a getter, so the PropertyGrid shows these values read-only. Each
		/// Description attribute supplies the help text for its row.
		/// </summary>
		private class WebPluginInfoShow
		{
			string _file;
			string _domain;
			string _desc;
			string _ver;
			string _vdir;
			int _urls;

			public WebPluginInfoShow(string domain,string file,string desc,string ver,string vdir,int urls)
			{
				_file = file;
				_desc = desc;
				_ver = ver;
				_domain = domain;
				_vdir = vdir;
				_urls = urls;
			}

			[Description("Starter url of web application")]
			public string VDir
			{get{return _vdir;}}

			[Description("DLL of web plugin")]
			public string File
			{get{return _file;}}

			[Description("The web plugin description")]
			public string Description
			{get{return _desc;}}

			[Description("Version of web plugin")]
			public string Version
			{get{return _ver;}}

			[Description("The domain that web plugin has been installed into it")]
			public string Domain
			{get{return _domain;}}

			[Description("Number of registered URLs by this web plugin")]
			public int URLs
			{get{return _urls;}}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProperty));
			this.tabProperty = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.lblUrls = new System.Windows.Forms.Label();
			this.listUrl = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.btnOK = new System.Windows.Forms.Button();
			this.tabProperty.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabProperty
			// 
			this.tabProperty.Controls.Add(this.tabPage1);
			this.tabProperty.Controls.Add(this.tabPage2);
			this.tabProperty.Location = new System.Drawing.Point(6, 4);
			this.tabProperty.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
			this.tabProperty.Name = "tabProperty";
			this.tabProperty.SelectedIndex = 0;
			this.tabProperty.Size = new System.Drawing.Size(276, 287);
			this.tabProperty.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.propertyGrid1);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(268, 261);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Info";
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.Location = new System.Drawing.Point(3, 3);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(262, 255);
			this.propertyGrid1.TabIndex = 0;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.lblUrls);
			this.tabPage2.Controls.Add(this.listUrl);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(268, 261);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Url";
			// 
			// lblUrls
			// 
			this.lblUrls.AutoSize = true;
			this.lblUrls.Location = new System.Drawing.Point(7, 234);
			this.lblUrls.Name = "lblUrls";
			this.lblUrls.Size = new System.Drawing.Size(31, 13);
			this.lblUrls.TabIndex = 2;
			this.lblUrls.Text = "label1";
			// 
			// listUrl
			// 
			this.listUrl.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.listUrl.Location = new System.Drawing.Point(3, 3);
			this.listUrl.Name = "listUrl";
			this.listUrl.Size = new System.Drawing.Size(262, 219);
			this.listUrl.TabIndex = 0;
			this.listUrl.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Registered URL of plugin";
			this.columnHeader1.Width = 256;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(207, 297);
			this.btnOK.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// frmProperty
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(286, 324);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tabProperty);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmProperty";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties";
			this.tabProperty.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
