/*
 * Runs the host executable and the watchdog as child processes. It checks that the watchdog keeps
 * running while the host runs and exits once the host has quit. TestHost only provides the
 * settings file and data folder. Its in-process host is stopped at once, and the child host reads
 * the same settings. Both processes are killed in finally if an assertion fails first.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class WatchdogTests
{
	private static Process Start(string file, string args)
	{
		// Standard input and output are redirected so the test can wait for the host's first
		// output line and send "quit" to it.
		var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		return Process.Start(info);
	}

	[Fact]
	public void WatchdogRunsWhileTheHostRunsAndEndsOnceItIsGone()
	{
		using (var t = new TestHost())
		{
			t.Host.Stop();
			Process host = Start(Path.Combine(TestHost.Bin, "wbservice"), Path.Combine(TestHost.Bin, "wbservice.exe") + " " + t.SettingsFile);
			Process watchdog = null;
			try
			{
				// The test blocks until the host prints its first line, and takes that line to
				// mean the host has started.
				host.StandardOutput.ReadLine();
				watchdog = Start("mono", Path.Combine(TestHost.Bin, "WBGO.exe") + " /w4c /ms:100");
				// WaitForExit returns false while the watchdog is still running after three
				// seconds, as expected while the host is alive.
				Assert.False(watchdog.WaitForExit(3000));
				// The host gets "quit" on standard input. Then the host and the watchdog must each
				// exit within ten seconds.
				host.StandardInput.WriteLine("quit");
				Assert.True(host.WaitForExit(10000));
				Assert.True(watchdog.WaitForExit(10000));
			}
			finally
			{
				// A failed assertion would leave child processes running, so they are killed here.
				if (!host.HasExited) host.Kill();
				if (watchdog != null && !watchdog.HasExited) watchdog.Kill();
			}
		}
	}
}
