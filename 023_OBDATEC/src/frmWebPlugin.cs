/*
 * Lists the web plugins registered for a domain, or for one of its aliases picked in the combo
 * box, and runs the menu actions on them: register, unregister, update URLs, administration,
 * properties and the copier wizard. getWebPlugins builds each row from the virtual-directory
 * configuration and the plugin DLL in the domain's WebApp folder. The rows then feed the other
 * handlers: the first column holds the DLL file name and the second holds the URL with a leading
 * slash. Most actions end by calling getWebPlugins, so the rows match the configuration again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using WB.Library;
using WB.Library.Web;
using System.IO;
using System.Reflection;

namespace OBDATEC
{
  public class frmWebPlugin : WB.Library.Control.WBFormBase
  {
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.MenuItem menuAction;
    private System.Windows.Forms.MenuItem menuClose;
    private System.Windows.Forms.Button btnClose;
    private System.Windows.Forms.StatusBar statusBar1;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ListView listWebPlugin;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.ColumnHeader columnHeader3;
    private System.Windows.Forms.ColumnHeader columnHeader4;
    private System.Windows.Forms.ComboBox cmbDomain;
    private System.Windows.Forms.MenuItem menuProperty;
    private System.Windows.Forms.MenuItem menuConfig;
    private System.Windows.Forms.MenuItem menuItem2;
    private System.Windows.Forms.MenuItem menuItem1;
    private System.Windows.Forms.MenuItem menuWizardInstaller;
    private System.Windows.Forms.MenuItem menuItem4;
    private System.Windows.Forms.MenuItem menuWebPlugin;
    private System.Windows.Forms.MenuItem menuWebPluginReg;
    private System.Windows.Forms.MenuItem menuWebPluginUnreg;
    private System.Windows.Forms.MenuItem menuItem10;
    private System.Windows.Forms.MenuItem menuWebPluginRereg;
    /// <summary>
    /// Handlers take the domain from cmbDomain, not from this field, so they act on whichever alias
    /// is selected.
    /// </summary>
    private string domain;

    public frmWebPlugin(string dom)
    {
      InitializeComponent();

      domain = dom;
      statusBar1.Text = "Domain: " + dom;
      this.Text = this.Text + " - " + dom;

      // The given domain is always the first combo entry, and its aliases (if any) follow it.
      string[] list = WB.Library.DomainUtility.GetDomainAliasesList(dom);
      cmbDomain.Items.Add(dom);
      if (list != null)
        cmbDomain.Items.AddRange(list);

      // Setting the index raises SelectedIndexChanged, whose handler already loads the list. The
      // explicit call after it is harmless because getWebPlugins clears the rows before filling
      // them.
      cmbDomain.SelectedIndex = 0;
      getWebPlugins();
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
    /// <summary>
    /// This method is required for Windows Form Designer support.
    /// Do not change the method contents inside the source code editor. The Forms designer might
    /// not be able to load this method if it was changed manually.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWebPlugin));
      this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuWizardInstaller = new System.Windows.Forms.MenuItem();
      this.menuItem4 = new System.Windows.Forms.MenuItem();
      this.menuConfig = new System.Windows.Forms.MenuItem();
      this.menuProperty = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.menuClose = new System.Windows.Forms.MenuItem();
      this.menuWebPlugin = new System.Windows.Forms.MenuItem();
      this.menuWebPluginReg = new System.Windows.Forms.MenuItem();
      this.menuWebPluginUnreg = new System.Windows.Forms.MenuItem();
      this.menuItem10 = new System.Windows.Forms.MenuItem();
      this.menuWebPluginRereg = new System.Windows.Forms.MenuItem();
      this.btnClose = new System.Windows.Forms.Button();
      this.statusBar1 = new System.Windows.Forms.StatusBar();
      this.listWebPlugin = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
      this.cmbDomain = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuWebPlugin});
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 0;
      this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuWizardInstaller,
            this.menuItem4,
            this.menuConfig,
            this.menuProperty,
            this.menuItem2,
            this.menuClose});
      this.menuItem1.Text = "Action";
      // 
      // menuWizardInstaller
      // 
      this.menuWizardInstaller.Index = 0;
      this.menuWizardInstaller.Text = "Web Plugin Copyer";
      this.menuWizardInstaller.Click += new System.EventHandler(this.menuWizardInstaller_Click);
      // 
      // menuItem4
      // 
      this.menuItem4.Index = 1;
      this.menuItem4.Text = "-";
      // 
      // menuConfig
      // 
      this.menuConfig.Index = 2;
      this.menuConfig.Text = "Administration";
      this.menuConfig.Click += new System.EventHandler(this.menuConfig_Click);
      // 
      // menuProperty
      // 
      this.menuProperty.Index = 3;
      this.menuProperty.Text = "Properties";
      this.menuProperty.Click += new System.EventHandler(this.menuProperty_Click);
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 4;
      this.menuItem2.Text = "-";
      // 
      // menuClose
      // 
      this.menuClose.Index = 5;
      this.menuClose.Text = "Close";
      this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
      // 
      // menuWebPlugin
      // 
      this.menuWebPlugin.Index = 1;
      this.menuWebPlugin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuWebPluginReg,
            this.menuWebPluginUnreg,
            this.menuItem10,
            this.menuWebPluginRereg});
      this.menuWebPlugin.Text = "Registration";
      // 
      // menuWebPluginReg
      // 
      this.menuWebPluginReg.Index = 0;
      this.menuWebPluginReg.Text = "Register";
      this.menuWebPluginReg.Click += new System.EventHandler(this.menuInstall_Click);
      // 
      // menuWebPluginUnreg
      // 
      this.menuWebPluginUnreg.Index = 1;
      this.menuWebPluginUnreg.Text = "Un-register";
      this.menuWebPluginUnreg.Click += new System.EventHandler(this.menuUninstall_Click);
      // 
      // menuItem10
      // 
      this.menuItem10.Index = 2;
      this.menuItem10.Text = "-";
      // 
      // menuWebPluginRereg
      // 
      this.menuWebPluginRereg.Index = 3;
      this.menuWebPluginRereg.Text = "Update Urls";
      this.menuWebPluginRereg.Click += new System.EventHandler(this.menuReininstall_Click);
      // 
      // btnClose
      // 
      this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnClose.Location = new System.Drawing.Point(424, 208);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(75, 23);
      this.btnClose.TabIndex = 0;
      this.btnClose.Text = "Close";
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // statusBar1
      // 
      this.statusBar1.Location = new System.Drawing.Point(0, 225);
      this.statusBar1.Name = "statusBar1";
      this.statusBar1.Size = new System.Drawing.Size(504, 16);
      this.statusBar1.TabIndex = 1;
      this.statusBar1.Text = "statusBar1";
      // 
      // listWebPlugin
      // 
      this.listWebPlugin.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.listWebPlugin.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
      this.listWebPlugin.FullRowSelect = true;
      this.listWebPlugin.Location = new System.Drawing.Point(8, 32);
      this.listWebPlugin.Name = "listWebPlugin";
      this.listWebPlugin.Size = new System.Drawing.Size(488, 168);
      this.listWebPlugin.TabIndex = 2;
      this.listWebPlugin.View = System.Windows.Forms.View.Details;
      this.listWebPlugin.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listWebPlugin_ColumnClick);
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Filename";
      this.columnHeader1.Width = 93;
      // 
      // columnHeader2
      // 
      this.columnHeader2.Text = "URL";
      this.columnHeader2.Width = 85;
      // 
      // columnHeader3
      // 
      this.columnHeader3.Text = "Description";
      this.columnHeader3.Width = 238;
      // 
      // columnHeader4
      // 
      this.columnHeader4.Text = "Version";
      this.columnHeader4.Width = 65;
      // 
      // cmbDomain
      // 
      this.cmbDomain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.cmbDomain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbDomain.FormattingEnabled = true;
      this.cmbDomain.Location = new System.Drawing.Point(8, 8);
      this.cmbDomain.Name = "cmbDomain";
      this.cmbDomain.Size = new System.Drawing.Size(488, 21);
      this.cmbDomain.TabIndex = 3;
      this.cmbDomain.SelectedIndexChanged += new System.EventHandler(this.cmbDomain_SelectedIndexChanged);
      // 
      // frmWebPlugin
      // 
      this.ClientSize = new System.Drawing.Size(504, 241);
      this.Controls.Add(this.cmbDomain);
      this.Controls.Add(this.listWebPlugin);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.statusBar1);
      this.Menu = this.mainMenu1;
      this.Name = "frmWebPlugin";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Web Plugin Manager";
      this.ResumeLayout(false);

    }
    #endregion

    private void btnClose_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private void menuClose_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private void getWebPlugins()
    {
      // Returns with the rows unchanged when nothing is selected, which can happen before the
      // constructor sets the index.
      if (cmbDomain.SelectedItem == null)
        return;

      string dom = cmbDomain.SelectedItem.ToString();
      
      listWebPlugin.Items.Clear();
      VDirConfigurationFile vdirCfg = new VDirConfigurationFile(dom);
      WebPluginInfo[] wpi = vdirCfg.GetInstalledWebPlugins();

      if (wpi != null)
      {
        foreach (WebPluginInfo wpInfo in wpi)
        {
          string file = wpInfo.File;
          string url = wpInfo.Url;

          // Open Assembly
          string description = "[No Description]";
          string version = "[No Version]";

          // The DLL is looked up as domain path + \WebApp\ + file name. A missing file puts the
          // error text in both the Description and Version columns.
          if (File.Exists(DomainUtility.GetDomainPath(dom) + "\\WebApp\\" + file) == false)
          {
            description = "Error in getting WebPlugin";
            version = "Error";
          }
          else
          {
            Assembly asm = null;
            try
            {
              asm = Assembly.LoadFile(DomainUtility.GetDomainPath(dom) + "\\WebApp\\" + file);
            }
            catch
            {
              description = "Error in getting WebPlugin";
              version = "Error";
            }

            // Missing attributes are expected: indexing [0] on an empty attribute array throws and
            // the placeholder text stays (as does the error text of a file that is no assembly).
            try
            {
              description = ((AssemblyDescriptionAttribute)asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true)[0]).Description;
            }
            catch
            {
            }

            try
            {
              version = asm.GetName().Version.ToString();
            }
            catch
            {
            }

          }

          // Row columns follow the header order. A stored URL "shop" is shown as "/shop", and
          // "/shop" stays as it is. Unregister and Update Urls rely on this and strip the first
          // character again.
          listWebPlugin.Items.Add(new ListViewItem(new string[] { file, ((url.StartsWith("/") == false) ? "/" + url : url), description, version }));
        }
      }
    }

    /// <summary>
    /// Returns the first type whose direct base class is WebApplication, or null. A type that
    /// derives through an intermediate class is not matched.
    /// </summary>
    private System.Type GetWebPlugin(System.Reflection.Assembly asm)
    {
      System.Type[] types = asm.GetTypes();
      if (types != null)
      {
        foreach (System.Type t in types)
        {
          if (t.BaseType == typeof(WebApplication))
          {
            return t;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Instantiates the plugin's global object for the selected domain through its parameterless
    /// constructor and tags it with the bare file name. It returns null when the file or such a
    /// type is absent, and creates the WebApp folder first if missing. Load and GetTypes errors are
    /// not caught here.
    /// </summary>
    public WebApplicationGlobal getWebPluginGlobal(string fileName)
    {
      string dom = cmbDomain.SelectedItem.ToString();

      string domainPath = DomainUtility.GetDomainPath(dom);

      if (Directory.Exists(domainPath + @"\WebApp") == false)
        Directory.CreateDirectory(domainPath + @"\WebApp");

      string file = domainPath + @"\WebApp\" + fileName;
      if (File.Exists(file) == false)
        return null;

      System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFile(file);
      System.Type[] list = asm.GetTypes();
      if (list == null || list.Length == 0)
        return null;

      foreach (System.Type t in list)
      {
        // Only a direct subclass of WebApplicationGlobal counts, and the first one found wins.
        if (t.BaseType == typeof(WebApplicationGlobal))
        {
          WebApplicationGlobal wp = (WebApplicationGlobal)Activator.CreateInstance(t);
          wp.ApplicationFile = fileName;
          return wp;
        }
      }

      return null;
    }

    /// <summary>
    /// Loads the named type from the plugin DLL by its full name and instantiates it. It returns
    /// null when the file is absent or the assembly has no type of that name.
    /// </summary>
    public WebApplication getWebPluginInfo(string fileName, string typeName)
	  {
		  string dom = cmbDomain.SelectedItem.ToString();

		  string domainPath = DomainUtility.GetDomainPath(dom);

		  if (Directory.Exists(domainPath+@"\WebApp") == false)
			  Directory.CreateDirectory(domainPath+@"\WebApp");

		  string file = domainPath+@"\WebApp\"+fileName;
		  if (File.Exists(file) == false)
			  return null;

          System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFile(file);
      System.Type type = asm.GetType(typeName);

      if (type == null)
        return null;

      return (WebApplication)Activator.CreateInstance(type);
	  }	

    private void menuInstall_Click(object sender, System.EventArgs e)
    {
      string dom = cmbDomain.SelectedItem.ToString();

      frmInstall frm = new frmInstall(dom);
      string filename = null;
      // Cancelling the dialog skips registration, but the list is still reloaded below.
      if (frm.ShowDialog(this) == DialogResult.OK)
      {
        VDirConfigurationFile vdirCfg = new VDirConfigurationFile(dom);

        try
        {
          for (int i = 0; i < frm.listURLs.Items.Count; i++)
          {
            filename = frm.listWebPlugin.SelectedItem.ToString();
            // The dialog's URLs carry the domain prefix, which is removed. For domain d, the entry
            // "d/shop" is saved as "shop". The URL at index i is paired with FullTypeAddress[i].
            string url = frm.listURLs.Items[i].ToString().Replace(dom + "/", "");
            vdirCfg.Save(frm.txtWebAppURL.Text, filename, url, frm.FullTypeAddress[i].ToString());
          }
        }
        catch (Exception ex)
        {
          // The first failing Save stops the remaining URLs. Entries saved before it stay in the
          // configuration.
          MessageBox.Show(this, ex.Message, "Registration error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
          // filename is set only once the loop has run at least once, so the plugin is told it was
          // registered only when some URL was attempted. Exceptions from that notification are
          // swallowed.
          if (filename != null)
          {
            WebApplicationGlobal wpGlobal = getWebPluginGlobal(filename);
            try
            {
              if (wpGlobal != null)
                wpGlobal.WebPluginRegistered(dom);
            }
            catch
            {
            }
          }
        }
      }
      getWebPlugins();
    }

    private void menuUninstall_Click(object sender, System.EventArgs e)
    {
      string dom = cmbDomain.SelectedItem.ToString();

      // The prompt text depends on whether one or several rows are selected.
      if (listWebPlugin.SelectedItems.Count == 0)
        return;
      else if (listWebPlugin.SelectedItems.Count == 1)
      {
        if (MessageBox.Show(this, "You want to uninstall this web plugin?", "Uninstall", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
          return;
      }
      else
      {
        if (MessageBox.Show(this, "You want to uninstall these web plugins?", "Uninstall a group", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
          return;
      }

      MakeBusy(true);

      for (int i = 0; i < listWebPlugin.SelectedItems.Count; i++)
      {
        VDirConfigurationFile vdirCfg = new VDirConfigurationFile(dom);

        try
        {
          // The plugin is notified before its entry is removed. If the notification throws, the
          // removal still runs.
          WebApplicationGlobal wpGlobal = getWebPluginGlobal(listWebPlugin.SelectedItems[i].Text);
          if (wpGlobal != null)
            wpGlobal.WebPluginUnregistered(dom);
        }
        catch
        {
        }

        // Removes by URL without the leading slash that getWebPlugins added, for example "/shop"
        // becomes "shop".
        vdirCfg.Remove(listWebPlugin.SelectedItems[i].SubItems[1].Text.Substring(1));
      }

      // The list is reloaded only after the loop, so SelectedItems keeps its indexes while entries
      // are removed.
      getWebPlugins();

      MakeBusy(false);
    }

    private void listWebPlugin_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
    {
      // Set the ListViewItemSorter property to a new ListViewItemComparer
      // object. Setting this property immediately sorts the 
      // ListView using the ListViewItemComparer object.
      listWebPlugin.Sorting = SortOrder.Ascending;
      listWebPlugin.ListViewItemSorter = new ListViewItemComparer(e.Column);
      listWebPlugin.Sort();
    }

    // Implements the manual sorting of items by columns.
    class ListViewItemComparer : IComparer
    {
      private int col;
      public ListViewItemComparer()
      {
        col = 0;
      }
      public ListViewItemComparer(int column)
      {
        col = column;
      }
      public int Compare(object x, object y)
      {
        // Both objects are cast to ListViewItem and the same column index is read from each. Every
        // row gets four sub-items in getWebPlugins, so indexes 0–3 exist.
        return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
      }
    }

    private void cmbDomain_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      getWebPlugins();
    }

    private void menuConfig_Click(object sender, System.EventArgs e)
    {
      // Administration needs exactly one selected row.
      if (listWebPlugin.SelectedItems.Count != 1)
        return;

      string file = listWebPlugin.SelectedItems[0].Text;
      // With a DropDownList combo, Text equals the selected entry, so this is the same domain that
      // getWebPlugins used.
      string dom = cmbDomain.Text;

      System.Reflection.Assembly asm;
      string path = DomainUtility.GetDomainPath(dom);
      path = path + @"\WebApp\" + file;

      try
      {
        asm = System.Reflection.Assembly.LoadFile(path);
      }
      catch
      {
        MessageBox.Show("Could not load the DLL.\r\nFile: " + file, "Loading error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      System.Type[] types = asm.GetTypes();
      WebAdministration webApp = null;
      foreach (System.Type t in types)
      {
        // The first direct subclass of WebAdministration is instantiated and its Config is run for
        // the domain. Errors inside Config are swallowed, and the loop stops there.
        if (t.BaseType == typeof(WebAdministration))
        {
          webApp = Activator.CreateInstance(t) as WebAdministration;
          
          try
          {
            webApp.Config(dom);
          }
          catch
          {
          }
          
          break;
        }
      }

      // The warning appears only when the DLL has no such type. A failing Config shows no message.
      if (webApp == null)
      {
        MessageBox.Show("No administration option found for this web plugin.", "No administration menu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private void menuProperty_Click(object sender, System.EventArgs e)
    {
      if (listWebPlugin.SelectedItems.Count != 1)
        return;

      try
      {
        string file = listWebPlugin.SelectedItems[0].Text;
        string dom = cmbDomain.Text;

        string path = DomainUtility.GetDomainPath(dom);
        path = path + @"\WebApp\" + file;

        VDirConfigurationFile vdirCfg = new VDirConfigurationFile(dom);
        // Looks up the single plugin entry by file name, then every URL of its virtual directory,
        // for the properties dialog. Any failure, including a missing entry, closes nothing and
        // shows nothing.
        WebPluginInfo wpInfo = vdirCfg.GetInstalledWebPlugins(file);

        string [] urls = vdirCfg.GetUrlsOfVDir(wpInfo.Url);

        frmProperty newFrm = new frmProperty(dom, wpInfo, urls);

        newFrm.ShowDialog(this);
      }
      catch
      {
      }
    }

    private void menuWizardInstaller_Click(object sender, System.EventArgs e)
    {
      // The wizard is modal without an owner. The list is reloaded after it closes, whatever it
      // returned.
      frmWizardInstaller frm = new frmWizardInstaller(cmbDomain.Text);
      frm.ShowDialog();
      getWebPlugins();
    }

    private void menuReininstall_Click(object sender, System.EventArgs e)
    {
      // Check if items are selected
      if (listWebPlugin.SelectedItems.Count == 0)
        return;

      MakeBusy(true);

      // Get Web plugin and URL informations
      string url = listWebPlugin.SelectedItems[0].SubItems[1].Text.Substring(1);
      string file = listWebPlugin.SelectedItems[0].Text;
      string dom = cmbDomain.Text;

      string path = DomainUtility.GetDomainPath(dom);
      path = path + @"\WebApp\" + file;

      // Fix the plugin's config file.
      VDirConfigurationFile vdirCfg = new VDirConfigurationFile(dom);
      // UpdateDLL returns the number of URLs rewritten for this DLL, or -1 on failure. The list is
      // reloaded only on failure, because the entry may have been lost.
      int urlAffected = vdirCfg.UpdateDLL(path, url);

      // Send messages.
      if (urlAffected == -1)
      {
        MessageBox.Show("The WebPlugin '" + file + "' did not update as '/" + url + "'.\r\n\r\nThis error may cuase the web plugin to be unregistered from the server.\r\nPlease register the plugin again. Make sure you have a back up of the plugin resources.\r\nIt may overwrite default settings and database to your recent one.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        getWebPlugins();
      }
      else
      {
        MessageBox.Show(urlAffected.ToString() + " Url(s) of WebPlugin '" + file + "' updated successfully as '/" + url + "'.", "Updated", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      MakeBusy(false);
    }

  }
}
