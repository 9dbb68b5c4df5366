using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WBService;

/// <summary>A host stand-in started on a fresh data root, as the start command starts it.</summary>
public sealed class TestHost : IDisposable
{
	public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "wbtest-" + Guid.NewGuid().ToString("N"));
	public readonly Host Host;

	/// <param name="plugins">Lines of the domain example.com, e.g. "smtpserver.dll 127.0.0.1 2525".</param>
	public TestHost(params string[] plugins) : this(null, plugins) { }

	/// <param name="prepare">Fills the folder of example.com before the host starts.</param>
	public TestHost(Action<string> prepare, params string[] plugins)
	{
		Directory.CreateDirectory(DomainPath("example.com"));
		if (prepare != null) prepare(DomainPath("example.com"));
		var settings = new StringBuilder("root=" + Path.Combine(Folder, "data") + "\n[domain example.com]\n");
		foreach (string p in plugins) settings.Append("plugin=" + Path.Combine(Bin, p) + "\n");
		File.WriteAllText(SettingsFile, settings.ToString());
		Host = new Host(SettingsFile);
		Host.Start();
	}

	public string SettingsFile { get { return Path.Combine(Folder, "host.settings"); } }

	public string DomainPath(string domain) { return Path.Combine(Folder, "data", domain); }

	private static readonly System.Collections.Generic.HashSet<int> given = new System.Collections.Generic.HashSet<int>();

	/// <summary>A free port never handed out before in this run, so no two listeners share one.</summary>
	public static int FreePort()
	{
		while (true)
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			lock (given) if (given.Add(port)) return port;
		}
	}

	public void Dispose()
	{
		Host.Stop();
		try { Directory.Delete(Folder, true); } catch { }
	}
}

/// <summary>A line-based client for the text protocols (SMTP, POP3, FTP).</summary>
public sealed class LineClient : IDisposable
{
	private readonly TcpClient tcp;
	private readonly StreamReader reader;
	private readonly Stream stream;

	public LineClient(int port)
	{
		tcp = new TcpClient("127.0.0.1", port);
		tcp.ReceiveTimeout = 10000;
		stream = tcp.GetStream();
		reader = new StreamReader(stream, Encoding.ASCII);
	}

	/// <summary>Reads one reply, joining the lines of a multi-line SMTP reply; null once closed.</summary>
	public string Read()
	{
		string line = reader.ReadLine();
		string all = line;
		while (line != null && line.Length > 3 && line[3] == '-')
		{
			line = reader.ReadLine();
			all += "\n" + line;
		}
		return all;
	}

	public void Write(string text)
	{
		byte[] data = Encoding.ASCII.GetBytes(text);
		stream.Write(data, 0, data.Length);
	}

	public string Send(string line)
	{
		Write(line + "\r\n");
		return Read();
	}

	public void Dispose() { tcp.Close(); }
}
