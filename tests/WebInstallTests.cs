/*
 * Tests installing web plug-ins through host console commands and the Web Plugin Manager windows.
 * One test copies and registers an install package. Others compile a shop assembly from ShopSource
 * at run time and register and unregister it under "store". The registered state is read back
 * through VDirConfigurationFile. The shop's Global writes or deletes registered.txt, which shows
 * it was told of each change. The last test uses reflection on private form fields to click
 * through the manager, the installer and the set-up wizard.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OBDATEC;
using WB.Library;
using WB.Library.Control;
using WB.Library.Web;
using Xunit;

public class WebInstallTests
{
	// A web plug-in whose Global records its registration in the domain folder.
	private const string ShopSource = @"
using System.IO;
using WB.Library;
using WB.Library.Web;
namespace VDir { public class Home : WebApplication { } public class Global : WebApplicationGlobal {
	public override void WebPluginRegistered(string domain) { File.WriteAllText(DomainUtility.GetDomainPath(domain) + ""\\registered.txt"", ApplicationFile); }
	public override void WebPluginUnregistered(string domain) { File.Delete(DomainUtility.GetDomainPath(domain) + ""\\registered.txt""); } } }
namespace VDir.Admin.Users { public class List : WebApplication { } }
namespace VDir.Parts { public class Part : WebApplication { } public class Deeper : Part { } }";

	/// <summary>Compiles the shop plug-in into the WebApp folder of example.com.</summary>
	private static void BuildShop(TestHost t)
	{
		string webApp = Path.Combine(t.DomainPath("example.com"), "WebApp");
		Directory.CreateDirectory(webApp);
		// The assembly is built into WebApp/shop.dll and references System.dll and WB.Library.dll
		// from the test binaries.
		var options = new CompilerParameters(new[] { "System.dll", Path.Combine(TestHost.Bin, "WB.Library.dll") }, Path.Combine(webApp, "shop.dll"));
		CompilerResults result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, ShopSource);
		// Any compile errors are joined into the assertion message.
		Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>().Select(e => e.ToString())));
	}

	[Fact]
	public void LoginPagesAreCopiedAndRegisteredThroughTheConsole()
	{
		using (var t = new TestHost())
		{
			string dom = t.DomainPath("example.com");
			// The package file supplies the dll name and plug-in name, so the assertions below use
			// its values and do not hard-code them.
			CustomPluginInstallerInfo info = new CustomPluginInstaller().ReadFile(Path.Combine(CustomPluginInstaller.InstallerFolder, "017.install"));

			Assert.StartsWith("copied", t.Host.Execute("webcopy 017.install example.com"));
			Assert.True(File.Exists(Path.Combine(dom, "WebApp", info.VDirDll)));
			// The page templates go under WebPluginTemplate, in a folder named after the main URL.
			Assert.True(File.Exists(Path.Combine(dom, "WebPluginTemplate", "session", "login.htm")));

			Assert.StartsWith("registered", t.Host.Execute("webregister " + info.VDirDll + " " + info.Name + " example.com"));
			var config = new VDirConfigurationFile("example.com");
			Assert.Equal(info.VDirDll, config.GetInstalledWebPlugins(info.VDirDll).File);
			Assert.Contains("session/login", config.GetUrlsOfVDir("session"));
			Assert.Contains("session/logoff", config.GetUrlsOfVDir("session"));
			string mainUrl;
			// A URL resolves to "dll!type", and the out parameter receives its main URL.
			Assert.Equal(info.VDirDll + "!VDir.Login.Login", config.GetWebPlugin("session/login", out mainUrl));
		}
	}

	[Fact]
	public void RegisteringNamesUrlsFromNamespacesAndTellsTheGlobal()
	{
		using (var t = new TestHost())
		{
			BuildShop(t);
			t.Host.Execute("webregister shop.dll store example.com");

			var config = new VDirConfigurationFile("example.com");
			// Sorting makes the comparison independent of the order in which URLs are returned.
			Assert.Equal(new[] { "store", "store/admin/users", "store/parts" }, config.GetUrlsOfVDir("store").OrderBy(u => u).ToArray());
			Assert.Equal("store", config.GetInstalledWebPlugins("shop.dll").Url);
			// The Global received the registration and wrote the plug-in's file name.
			Assert.Equal("shop.dll", File.ReadAllText(Path.Combine(t.DomainPath("example.com"), "registered.txt")));
		}
	}

	[Fact]
	public void UnregisteringRemovesTheUrlsAndTellsTheGlobal()
	{
		using (var t = new TestHost())
		{
			BuildShop(t);
			t.Host.Execute("webregister shop.dll store example.com");
			Assert.StartsWith("unregistered", t.Host.Execute("webunregister store example.com"));

			var config = new VDirConfigurationFile("example.com");
			Assert.Empty(config.GetUrlsOfVDir("store"));
			// Called with no argument, it returns null once no web plug-in is installed.
			Assert.Null(config.GetInstalledWebPlugins());
			Assert.False(File.Exists(Path.Combine(t.DomainPath("example.com"), "registered.txt")));
		}
	}

	[Fact]
	public void TheWebPluginManagerShowsAFileThatIsNoAssemblyAndItsWizardsGoOnOrTellAFailure()
	{
		// InstallerFolder is static, so it is saved here and restored in finally for the other
		// tests.
		string installers = CustomPluginInstaller.InstallerFolder;
		using (var t = new TestHost("webserver.dll 127.0.0.1 " + TestHost.FreePort()))
		{
			BuildShop(t);
			string webApp = Path.Combine(t.DomainPath("example.com"), "WebApp");
			File.WriteAllText(Path.Combine(webApp, "broken.dll"), "no assembly");
			// broken.dll is not an assembly. Saving it directly to the configuration makes the
			// manager list it.
			new VDirConfigurationFile("example.com").Save("broken", "broken.dll", "broken", "VDir.Home");
			CustomPluginInstaller.InstallerFolder = t.Folder;
			// The only package in the redirected folder names a lost.htm that is never created, so
			// its copy fails.
			File.WriteAllText(Path.Combine(t.Folder, "lost.install"), "name=Lost\nmother=webserver.dll\nfile=lost.htm|WebHome\\lost.htm\n");
			// Reads a private instance field of a form by name, which gives the test the controls
			// the designer created.
			Func<Form, string, object> field = (f, name) => f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
			try
			{
				Assert.StartsWith("showing", t.Host.Execute("setting webserver.dll example.com"));
				Form manager = TestHost.WaitForm("Web Plugin Manager - example.com");
				// The manager's controls belong to the host's UI thread, so they are read through
				// Invoke.
				manager.Invoke((Action)(() => Assert.Equal("Error", ((ListView)field(manager, "listWebPlugin")).Items[0].SubItems[3].Text)));

				// Registration > Register: the installer lists the web plugins and skips what is no assembly.
				manager.BeginInvoke((Action)(() => ((MenuItem)field(manager, "menuWebPluginReg")).PerformClick()));
				var install = (frmInstall)TestHost.WaitForm("Web Plugin Installer - example.com");
				install.Invoke((Action)(() =>
				{
					((WizardPage)field(install, "wizardPage1")).NextButton.PerformClick();
					// broken.dll is skipped, so shop.dll is the only web plug-in listed, and the
					// cursor is back to Default afterwards.
					Assert.Equal(new object[] { "shop.dll" }, install.listWebPlugin.Items.Cast<object>().ToArray());
					Assert.Equal(Cursors.Default, install.Cursor);
					install.Close();
				}));

				// The set-up wizard tells of a file that could not be copied.
				manager.BeginInvoke((Action)(() => ((MenuItem)field(manager, "menuWizardInstaller")).PerformClick()));
				Form wizard = TestHost.WaitForm("Web server wizard...");
				var page = (WizardPage)field(wizard, "wizardPage1");
				wizard.Invoke((Action)(() =>
				{
					page.NextButton.PerformClick();
					((ListView)field(wizard, "listCustomPlugins")).Items[0].Checked = true;
					page.NextButton.PerformClick();
				}));
				// The last Next opens an "Installation failed" window, so it is posted with
				// BeginInvoke. The test can then find and close that window.
				wizard.BeginInvoke((Action)page.NextButton.PerformClick);
				Form error = TestHost.WaitForm("Installation failed");
				error.Invoke((Action)error.Close);
				// The wizard's log records the failure as well.
				wizard.Invoke((Action)(() => Assert.Contains("Installation failed: ", ((TextBox)field(wizard, "txtLog")).Text)));
				wizard.Invoke((Action)wizard.Close);
				manager.Invoke((Action)manager.Close);
			}
			finally
			{
				CustomPluginInstaller.InstallerFolder = installers;
			}
		}
	}
}
