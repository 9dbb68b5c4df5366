/*
 * Runs a hidden message loop while a background thread checks each second for a process named
 * wbservice. When none is found, it waits the /ms: delay, tries to start the service, and exits.
 * Without /w4c it also exits after the first check that finds the process running.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;

namespace WBGO
{
	static class Program
	{
		static bool _waitForCrash = false;
		static double _waitTime = 0;
		[STAThread]
		static void Main(string[] args)
		{
			for (int x = 0; args != null && x < args.Length; x++)
			{
				if (args[x].ToLower() == "/w4c")
				{
					_waitForCrash = true;
				}
				else if (args[x].ToLower().StartsWith("/ms:"))
				{
					// A non-numeric value after /ms: makes double.Parse throw before the thread
					// starts.
					_waitTime = double.Parse(args[x].Substring(4));
				}
			}
			Thread t = new Thread(new ThreadStart(waitForCrash));
			t.IsBackground = true;
			t.Start();
			Application.Run();
		}
		static void waitForCrash()
		{
			bool loop = true;
			while (loop)
			{
				Thread.Sleep(1000);
				Process[] ps = Process.GetProcessesByName(@"wbservice");
				if (ps != null && ps.Length == 0)
				{
					try
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(_waitTime));
						System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController();
						sc.ServiceName = "Webblaster .NET Data Communication Server";
						sc.Start();
					}
					catch { }
					finally
					{
						// Runs even if the start attempt throws, so at most one restart is ever
						// tried.
						loop = false;
					}
				}
				else
				{
					loop = _waitForCrash;
				}
			}
			// Ends the Application.Run call on the main thread, which ends the program.
			Application.Exit();
		}
	}
}
