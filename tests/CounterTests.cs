/*
 * Starts a host whose web server listens on a fresh loopback port, installs and registers a
 * counter plug-in under "counter" for example.com, then requests pages and reads the number in the
 * span with class "counter". The tests expect separate counts per URL, including its query, and
 * one count per client address per day. Backdating the stored SQLite rows, or adding a multi-hit
 * setting, makes repeat hits count again.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xunit;

public class CounterTests
{
	/// <summary>Starts the host with the web server on example.com and installs 022 through the console under "counter".</summary>
	private static TestHost Start(out int port)
	{
		port = TestHost.FreePort();
		var t = new TestHost("webserver.dll 127.0.0.1 " + port);
		Assert.StartsWith("copied", t.Host.Execute("webcopy 022.install example.com"));
		Assert.StartsWith("registered", t.Host.Execute("webregister webcounter.dll counter example.com"));
		return t;
	}

	/// <summary>Requests a URL from a client at the given loopback address and returns the number the counter shows.</summary>
	private static int Hit(int port, string url, string clientIP = "127.0.0.1")
	{
		string page = TestHost.Http(port, "GET " + url + " HTTP/1.1\r\nHost: example.com\r\n\r\n", null, clientIP);
		Match m = Regex.Match(page, "<span class=\"counter\">(-?[0-9]+)</span>");
		Assert.True(m.Success, page);
		return int.Parse(m.Groups[1].Value);
	}

	[Fact]
	public void TheCounterPageCountsItsVisitorsPerUrl()
	{
		int port;
		using (var t = Start(out port))
		{
			Assert.Equal(1, Hit(port, "/counter"));
			Assert.Equal(2, Hit(port, "/counter", "127.0.0.2"));
			// The query makes this a different URL, so its count starts again at 1.
			Assert.Equal(1, Hit(port, "/counter?page=home"));
			Assert.True(File.Exists(Path.Combine(t.DomainPath("example.com"), "WebCounter.mdb")));
		}
	}

	[Fact]
	public void AnIpCountsOncePerDayUnlessMultiHitIsSet()
	{
		int port;
		using (var t = Start(out port))
		{
			Assert.Equal(1, Hit(port, "/counter"));
			Assert.Equal(1, Hit(port, "/counter"));

			// A day later the same IP counts again, once.
			using (var db = new SqliteConnection("Data Source=" + Path.Combine(t.DomainPath("example.com"), "WebCounter.mdb")))
			{
				db.Open();
				SqliteCommand cmd = db.CreateCommand();
				// With no WHERE clause, every row of table ip moves to yesterday, so this client's
				// earlier visit looks a day old.
				cmd.CommandText = "UPDATE [ip] SET [date]=?";
				cmd.Parameters.Add(new SqliteParameter { DbType = System.Data.DbType.DateTime, Value = DateTime.Today.AddDays(-1) });
				cmd.ExecuteNonQuery();
			}
			Assert.Equal(2, Hit(port, "/counter"));
			Assert.Equal(2, Hit(port, "/counter"));

			// The test expects multi-hit=true under [Exception] to count every hit from the same
			// address on the same day, giving 3 and then 4.
			File.WriteAllText(Path.Combine(t.DomainPath("example.com"), "WebCounter.wbmsg"), "[Exception]\nmulti-hit=true\n");
			Assert.Equal(3, Hit(port, "/counter"));
			Assert.Equal(4, Hit(port, "/counter"));
		}
	}
}
