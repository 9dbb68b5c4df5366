using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WBService;
using Xunit;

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

	/// <summary>Sends an HTTP request (head, then body) from a loopback address and reads the answer until the server closes the connection.</summary>
	public static string Http(int port, string head, byte[] body = null, string clientIP = "127.0.0.1")
	{
		using (var tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(clientIP), 0)))
		{
			tcp.ReceiveTimeout = 10000;
			tcp.Connect(IPAddress.Loopback, port);
			NetworkStream s = tcp.GetStream();
			byte[] data = Encoding.UTF8.GetBytes(head);
			s.Write(data, 0, data.Length);
			if (body != null) s.Write(body, 0, body.Length);
			var answer = new MemoryStream();
			s.CopyTo(answer);
			return Encoding.UTF8.GetString(answer.ToArray());
		}
	}

	/// <summary>Waits for the host's window with the title to open.</summary>
	public static Form WaitForm(string text)
	{
		Form form = null;
		for (int i = 0; i < 100 && form == null; i++)
		{
			Thread.Sleep(100);
			form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == text);
		}
		Assert.NotNull(form);
		// Let the window finish showing before the test closes it.
		Thread.Sleep(500);
		return form;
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
