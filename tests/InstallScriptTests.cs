using System.IO;
using System.Linq;
using OBDATEC.Console.Library;
using WB.Library;
using WB.Library.Service;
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
			// WB_5 x 1000 asks for more connections than the host has channels and is expected to
			// end up as Host.ChannelNumber. WB_2 gives only the address; the port comes from
			// #DEFPORT.
			File.WriteAllLines(script, new[] { "#NAME SMTP Server", "#DEFPORT " + port, "WB_5 x 1000",
				"WB_1 smtpserver.dll!OBDATEC.SMTPModule", "WB_2 x 127.0.0.1" });

			string result = t.Host.Execute("script " + script + " second.example");

			Assert.Contains("installed: SMTP Server", result);
			Assert.True(Directory.Exists(Path.Combine(t.DomainPath("second.example"), "Mailbox", "SmtpOut")));
			var plugin = t.Host.Plugins.Single(p => p.Session.Domain == "second.example");
			Assert.Equal(Host.ChannelNumber, plugin.Settings.Connections);
			using (var c = new LineClient(port))
				Assert.StartsWith("220", c.Read());
			// Only the text after '[domain second.example]' is searched, so the plugin= line must
			// sit in that domain's section.
			Assert.Contains("plugin=", File.ReadAllText(t.SettingsFile).Split(new[] { "[domain second.example]" }, 0)[1]);
		}
	}

	[Fact]
	public void WhatTheScriptSetIsHandedToThePluginAfterARestart()
	{
		using (var t = new TestHost("smtpserver.dll 127.0.0.1 " + TestHost.FreePort()))
		{
			// bob has no keys and alice holds RELAY, the key WB_0 gives the service, so after the
			// restart only alice has access.
			new Accounting("example.com").AddUser(new UserAccount { UserID = "bob", Password = "pw" });
			new Accounting("example.com").AddUser(new UserAccount { UserID = "alice", Password = "pw", Keys = new[] { "RELAY" } });
			string script = Path.Combine(t.Folder, "relay.script");
			File.WriteAllLines(script, new[] { "#NAME Message Service", "WB_0 x RELAY", "WB_5 x 3", "WB_1 messageservice.dll!OBDATEC.CMessageService" });
			Assert.Contains("installed: Message Service", t.Host.Execute("script " + script + " example.com"));
			t.Host.Stop();

			var again = new Host(t.SettingsFile);
			try
			{
				again.Start();
				WBPluginBase service = again.Plugins.Single(p => p.Info.Name == "Message Service");
				Assert.Equal(3, service.Settings.Connections);
				Assert.False(service.WB.Management.User.HasAccess(service, "bob", "example.com"));
				Assert.True(service.WB.Management.User.HasAccess(service, "alice", "example.com"));
			}
			finally
			{
				again.Stop();
			}
		}
	}

	[Fact]
	public void AnUninstalledPluginStaysGoneAfterARestart()
	{
		using (var t = new TestHost("pop3server.dll 127.0.0.1 " + TestHost.FreePort()))
		{
			int port = TestHost.FreePort();
			string script = Path.Combine(t.Folder, "smtp.script");
			File.WriteAllLines(script, new[] { "#NAME SMTP Server", "#DEFPORT " + port, "WB_1 smtpserver.dll!OBDATEC.SMTPModule", "WB_2 x 127.0.0.1" });
			t.Host.Execute("script " + script + " second.example");
			Assert.Equal("uninstalled SMTP Server from second.example", t.Host.Execute("uninstall SMTP Server second.example"));
			// The POP3 module the TestHost started with is removed as well, so the restart must
			// load no plug-ins at all.
			Assert.Equal("uninstalled POP3 Server from example.com", t.Host.Execute("uninstall POP3 Server example.com"));
			t.Host.Stop();

			var again = new Host(t.SettingsFile);
			try
			{
				again.Start();
				Assert.Empty(again.Plugins);
				Assert.Throws<System.Net.Sockets.SocketException>(() => new LineClient(port));
			}
			finally
			{
				again.Stop();
			}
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
		// An unknown command name and a WB_1 without a '!Type' part both throw.
		Assert.ThrowsAny<System.Exception>(() => installer.ExecCommand("WB_AccountKey x KEY", ref ms));
		Assert.ThrowsAny<System.Exception>(() => installer.ExecCommand("WB_1 smtpserver.dll", ref ms));
	}
}
