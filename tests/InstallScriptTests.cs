using System.IO;
using System.Linq;
using OBDATEC.Console.Library;
using WB.Library;
using WBService;
using Xunit;

public class InstallScriptTests
{
	[Fact]
	public void ScriptInstallsAndStartsThePluginInAnotherDomain()
	{
		using (var t = new TestHost())
		{
			int port = TestHost.FreePort();
			string script = Path.Combine(t.Folder, "smtp.script");
			File.WriteAllLines(script, new[] { "#NAME SMTP Server", "#DEFPORT " + port, "WB_5 x 1000",
				"WB_1 smtpserver.dll!OBDATEC.SMTPModule", "WB_2 x 127.0.0.1" });

			string result = t.Host.Execute("script " + script + " second.example");

			Assert.Contains("installed: SMTP Server", result);
			Assert.True(Directory.Exists(Path.Combine(t.DomainPath("second.example"), "Mailbox", "SmtpOut")));
			var plugin = t.Host.Plugins.Single(p => p.Session.Domain == "second.example");
			Assert.Equal(Host.ChannelNumber, plugin.Settings.Connections);
			using (var c = new LineClient(port))
				Assert.StartsWith("220", c.Read());
			Assert.Contains("plugin=", File.ReadAllText(t.SettingsFile).Split(new[] { "[domain second.example]" }, 0)[1]);
		}
	}

	[Fact]
	public void CommandsFillTheModuleSettings()
	{
		var installer = new PluginInstaller("example.com", new PluginServer(null, "example.com", null, null, null));
		var ms = new ModuleSettings();
		foreach (string line in new[] { "#DEFPORT 2525", "WB_0 x KEY1", "WB_2 x 127.0.0.1", "WB_5 x -1", "WB_12 x first",
			"WB_12 x second", "WB_14 x 0", "WB_16 x false", "WB_10 x library", "WB_3 x 2" })
			installer.ExecCommand(line, ref ms);

		Assert.Equal(new[] { "KEY1" }, ms.SettingsManager.Keys);
		Assert.Equal(new[] { "127.0.0.1:2525" }, ms.SettingsManager.IPs);
		Assert.Equal(Host.ChannelNumber, ms.Connections);
		Assert.Equal("first\r\nsecond", ms.StartCommand);
		Assert.False(ms.AutoStart);
		Assert.False(ms.Enabled);
		Assert.Equal(ModuleType.Library, ms.ModuleType);
		Assert.Equal((AuditMode)2, ms.AuditMode);

		installer.ExecCommand("WB_5 x 3", ref ms);
		Assert.Equal(3, ms.Connections);
	}

	[Fact]
	public void UnknownCommandOrMissingPluginNameStopsTheScript()
	{
		var installer = new PluginInstaller("example.com", new PluginServer(null, "example.com", null, null, null));
		var ms = new ModuleSettings();
		Assert.ThrowsAny<System.Exception>(() => installer.ExecCommand("WB_AccountKey x KEY", ref ms));
		Assert.ThrowsAny<System.Exception>(() => installer.ExecCommand("WB_1 smtpserver.dll", ref ms));
	}
}
