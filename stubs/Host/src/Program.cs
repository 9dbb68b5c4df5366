// Stand-in for the host service (wbservice.exe): starts the host with the settings file given as
// the first argument, then runs the console commands read from standard input, one per line.
// "quit", the end of standard input or Ctrl-C stop every plug-in and end the program.
using System;

namespace WBService
{
	static class Program
	{
		static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: wbservice.exe SETTINGS-FILE");
				return;
			}
			var host = new Host(args[0]);
			Console.CancelKeyPress += (sender, e) => host.Stop();
			host.Start();
			Console.WriteLine("wbservice ready; " + host.Execute("help"));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string result = host.Execute(line);
				if (result.Length > 0) Console.WriteLine(result);
				if (line.Trim().ToLowerInvariant() == "quit") break;
			}
			host.Stop();
			// Threads a plug-in left running must not keep the process alive.
			Environment.Exit(0);
		}
	}
}
