/*
 * Installs the chat package 002 under /chat for example.com in a test host with the web server and
 * stores the accounts bob and alice. The login link and the buddy page are then run over HTTP, and
 * the chat database managers are called directly. Each test starts its own host on a free port.
 * The HTTP helpers send the port in the Host header and pass the sign-in as a WebLiteAuth cookie.
 * The manager calls take a user and the domain and work on what the installation put in place.
 */
using System;
using System.Linq;
using System.Text;
using IMServer;
using IMServer.Data;
using IMServer.DB;
using WB.Library;
using Xunit;

/// <summary>The chat pages (002) installed through the console's webcopy/webregister under "chat" and
/// driven over HTTP, and the public calls of the chat database library (003) on the installed chitchatter.mdb.</summary>
public class ChatTests
{
	/// <summary>
	/// The accounts are stored directly through Accounting, so no sign-up pages are needed before
	/// chatting.
	/// </summary>
	private static TestHost Start(out int port)
	{
		port = TestHost.FreePort();
		var t = new TestHost("webserver.dll 127.0.0.1 " + port);
		Assert.StartsWith("copied", t.Host.Execute("webcopy 002.install example.com"));
		Assert.StartsWith("registered", t.Host.Execute("webregister chitchatter.dll chat example.com"));
		var accounting = new Accounting("example.com");
		accounting.AddUser(new UserAccount { UserID = "bob", Password = "b1" });
		accounting.AddUser(new UserAccount { UserID = "alice", Password = "a1" });
		return t;
	}

	private static string Cookie(string user, string pw)
	{
		// Same cookie form as the account tests, but encoded as UTF-8; for ASCII credentials the
		// bytes are the same.
		return "Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pw)) + "\r\n";
	}

	private static string Get(int port, string path, string cookie = "")
	{
		// The Host header carries the port, so an absolute redirect back to "example.com:port"
		// counts as the same host.
		return TestHost.Http(port, "GET " + path + " HTTP/1.1\r\nHost: example.com:" + port + "\r\n" + cookie + "\r\n");
	}

	private static string Post(int port, string body, string cookie)
	{
		// Every post goes to the buddy page; only the form body changes.
		return TestHost.Http(port, "POST /chat/buddy HTTP/1.1\r\nHost: example.com:" + port + "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " +
			Encoding.UTF8.GetByteCount(body) + "\r\n" + cookie + "\r\n" + body);
	}

	/// <summary>A log-in link parameter as the chat client packs it: the text reversed, then Base64.</summary>
	private static string Pack(string text)
	{
		char[] chars = text.ToCharArray();
		Array.Reverse(chars);
		// For example, "b1" becomes "1b" before Base64. The result is escaped because Base64 can
		// contain '+', '/' and '='.
		return Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(new string(chars))));
	}

	private static string Login(int port, string url)
	{
		// The target url is escaped so that its own ':', '/' and '?' do not split the query.
		return Get(port, "/chat/dologin?uid=" + Pack("bob") + "&pw=" + Pack("b1") + "&url=" + Uri.EscapeDataString(url));
	}

	[Fact]
	public void TheLogInLinkSetsTheCookieAndRedirectsOnlyToTheSameHost()
	{
		int port;
		using (var t = Start(out port))
		{
			// The expected cookie is plain Base64 of "bob:b1", so the link page must undo the
			// packing before it signs the user in.
			string cookie = "Set-Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("bob:b1")) + "; path=/";
			string answer = Login(port, "/chat/buddy");
			Assert.StartsWith("HTTP/1.1 302", answer);
			Assert.Contains("Location: /chat/buddy\r\n", answer);
			Assert.Contains(cookie, answer);
			// An absolute URL on the same host and port is accepted as the redirect target.
			Assert.Contains("Location: http://example.com:" + port + "/chat/buddy\r\n", Login(port, "http://example.com:" + port + "/chat/buddy"));

			// A URL on another host gives no redirect and sets no cookie. An ftp URL, even on the
			// same host, gives no Location either.
			string foreign = Login(port, "http://elsewhere.test/chat/buddy");
			Assert.DoesNotContain("302", foreign.Split('\n')[0]);
			Assert.DoesNotContain("Location:", foreign);
			Assert.DoesNotContain("WebLiteAuth", foreign);
			Assert.DoesNotContain("Location:", Login(port, "ftp://example.com/"));
		}
	}

	[Fact]
	public void TheBuddyPageAddsIgnoresAllowsAndRemovesBuddiesAndSendsOfflineMessages()
	{
		int port;
		using (var t = Start(out port))
		{
			string bob = Cookie("bob", "b1");
			Assert.Contains("401", Get(port, "/chat/buddy").Split('\n')[0]);
			Assert.Contains("Buddy list (0)", Get(port, "/chat/buddy", bob));

			// "Alice" is listed as the user ID "alice". Adding a name that has no account leaves
			// the count at 1.
			string page = Post(port, "cmd=add&person=Alice", bob);
			Assert.Contains("Buddy list (1)", page);
			Assert.Contains("<td class=\"buddy\">alice</td><td class=\"ignored\">false</td>", page);
			Assert.Contains("Buddy list (1)", Post(port, "cmd=add&person=nobody", bob));

			// ignore and allow flip the flag in the same row; the buddy stays listed.
			Assert.Contains("<td class=\"ignored\">true</td>", Post(port, "cmd=ignore&person=alice", bob));
			Assert.Contains("<td class=\"ignored\">false</td>", Post(port, "cmd=allow&person=alice", bob));

			// The CRLF in the message is sent escaped and must come back stored as "<br>" in
			// alice's inbox.
			Post(port, "cmd=offline&person=alice&offline=" + Uri.EscapeDataString("Hello\r\nAlice"), bob);
			OfflineMessage[] inbox = new OfflineMessageManager("alice", "example.com").GetNewMessagesHeader();
			Assert.Single(inbox);
			Assert.Equal("bob", inbox[0].From);
			Assert.Equal("alice", inbox[0].To);
			Assert.Equal("Hello<br>Alice", inbox[0].Message);

			page = Post(port, "cmd=del&person=alice", bob);
			Assert.Contains("Buddy list (0)", page);
			Assert.DoesNotContain("<td class=\"buddy\">", page);
		}
	}

	[Fact]
	public void TheLibrarySendsListsReadsAndDeletesOfflineMessages()
	{
		int port;
		using (var t = Start(out port))
		{
			var alice = new OfflineMessageManager("alice", "example.com");
			// An empty inbox gives null from GetNewMessagesHeader, not an empty array.
			Assert.False(alice.HasNewOffline);
			Assert.Null(alice.GetNewMessagesHeader());
			// SendMessage takes from, to and text, and the message lands with the recipient
			// whatever user the manager was made for; "to bob" shows up in bob's inbox.
			Assert.True(alice.SendMessage("bob", "alice", "first"));
			Assert.True(alice.SendMessage("bob", "alice", "second"));
			Assert.True(alice.SendMessage("alice", "bob", "to bob"));

			Assert.True(alice.HasNewOffline);
			OfflineMessage[] inbox = alice.GetNewMessagesHeader();
			Assert.Equal(new[] { "first", "second" }, inbox.Select(m => m.Message).ToArray());
			Assert.False(inbox[0].Read);
			// The date is checked against local time to within a minute.
			Assert.True((DateTime.Now - inbox[0].Date).TotalMinutes < 1);

			// Reading a message takes it out of the new-message list. Reading it again still
			// returns it, now marked Read. Once it is removed, ReadMessage gives null.
			OfflineMessage read = alice.ReadMessage(inbox[0].MsgID);
			Assert.Equal("first", read.Message);
			Assert.Equal("second", alice.GetNewMessagesHeader().Single().Message);
			Assert.True(alice.ReadMessage(inbox[0].MsgID).Read);
			Assert.True(alice.RemoveMessage(inbox[1].MsgID));
			Assert.Null(alice.GetNewMessagesHeader());
			Assert.Null(alice.ReadMessage(inbox[1].MsgID));
			Assert.Equal("to bob", new OfflineMessageManager("bob", "example.com").GetNewMessagesHeader().Single().Message);
		}
	}

	[Fact]
	public void TheLibraryKeepsPublicRoomsWithUniqueNames()
	{
		int port;
		using (var t = Start(out port))
		{
			var rooms = new TeleRoomManager("example.com");
			// With no rooms GetRooms gives null. Names must be unique regardless of case, and a
			// blank name is refused.
			Assert.Null(rooms.GetRooms());
			Assert.True(rooms.Add(new TeleRoom { Name = "Lobby", Description = "Everyone", ListKey = "ACCOUNT", Date = new DateTime(2026, 1, 2, 3, 4, 5) }));
			Assert.True(rooms.Add(new TeleRoom { Name = "Staff", ListKey = "MASTER", Password = "x" }));
			Assert.False(rooms.Add(new TeleRoom { Name = "lobby" }));
			Assert.False(rooms.Add(new TeleRoom { Name = " " }));
			Assert.True(rooms.Exist("Lobby"));
			Assert.False(rooms.Exist("Garden"));

			TeleRoom lobby = rooms.GetRooms(new[] { "ACCOUNT" }).Single();
			Assert.Equal("Everyone", lobby.Description);
			// The date must come back exactly, to the second.
			Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), lobby.Date);
			// GetRooms with keys returns the rooms whose ListKey is among them; keys that match
			// nothing give null.
			Assert.Equal(2, rooms.GetRooms(new[] { "ACCOUNT", "MASTER" }).Length);
			Assert.Null(rooms.GetRooms(new[] { "NONE" }));

			lobby.Description = "All users";
			lobby.EnterKey = "CHAT";
			// Update must store both the changed description and the new EnterKey, as GetRoom by
			// ID shows.
			Assert.True(rooms.Update(lobby));
			TeleRoom again = rooms.GetRoom(lobby.ID);
			Assert.Equal("All users", again.Description);
			Assert.Equal("CHAT", again.EnterKey);

			// Remove succeeds once; a second call and a lookup of the removed ID both fail.
			Assert.True(rooms.Remove(lobby.ID));
			Assert.False(rooms.Remove(lobby.ID));
			Assert.Null(rooms.GetRoom(lobby.ID));
			Assert.Equal("Staff", rooms.GetRooms().Single().Name);
		}
	}

	[Fact]
	public void TheLibraryBlocksPerChannelAndType()
	{
		int port;
		using (var t = Start(out port))
		{
			// The third argument is the channel. A block counts only on its own channel and for
			// its own type, so channel 2 and the IP type do not see the user block.
			var channel1 = new BlocksManager("bob", "example.com", 1);
			Assert.True(channel1.Block(BlockType.UserID, "alice", "spam"));
			// A repeated block is refused, and so is the type None.
			Assert.False(channel1.Block(BlockType.UserID, "alice", "again"));
			Assert.False(channel1.Block(BlockType.None, "alice", "none"));
			Assert.True(channel1.Block(BlockType.IP, "127.0.0.9", "flood"));

			Assert.True(channel1.IsBlocked(BlockType.UserID, "alice"));
			Assert.False(channel1.IsBlocked(BlockType.IP, "alice"));
			Assert.False(new BlocksManager("bob", "example.com", 2).IsBlocked(BlockType.UserID, "alice"));
			Assert.True(channel1.IsBlocked(BlockType.IP, "127.0.0.9"));

			// UnBlock succeeds once and leaves the channel's other blocks in place.
			Assert.True(channel1.UnBlock(BlockType.UserID, "alice"));
			Assert.False(channel1.UnBlock(BlockType.UserID, "alice"));
			Assert.False(channel1.IsBlocked(BlockType.UserID, "alice"));
			Assert.True(channel1.IsBlocked(BlockType.IP, "127.0.0.9"));
		}
	}

	[Fact]
	public void BuddyAndIgnoreListsAreSeparateListsOfOneStore()
	{
		int port;
		using (var t = Start(out port))
		{
			var bob = new BuddyManager("bob", "example.com");
			var ignored = new IgnoredManager("bob", "example.com");
			// A buddy must be an account and is stored under its user ID; a duplicate is refused.
			Assert.False(bob.AddBuddy("nobody"));
			Assert.True(bob.AddBuddy("ALICE"));
			Assert.False(bob.AddBuddy("alice"));
			Assert.Equal(new[] { "alice" }, bob.GetUserBuddies());
			// GetUserWhoIAmBuddy gives the reverse view: the users who listed alice.
			Assert.Equal(new[] { "bob" }, new BuddyManager("alice", "example.com").GetUserWhoIAmBuddy());

			// The ignore list takes any name, and the same person may be on both lists.
			Assert.True(ignored.AddIgnored("nobody"));
			Assert.True(ignored.AddIgnored("alice"));
			Assert.False(ignored.AddIgnored("alice"));
			Assert.True(bob.IsBuddyExist("alice"));
			Assert.True(ignored.IsIgnoredExist("alice"));
			Assert.False(ignored.RemoveIgnored("carol"));
			Assert.True(ignored.RemoveIgnored("nobody"));
			Assert.Equal(new[] { "alice" }, ignored.GetUserIgnored());
			// A user with nothing ignored gets an empty array, not null.
			Assert.Empty(new IgnoredManager("alice", "example.com").GetUserIgnored());

			Assert.True(bob.RemoveBuddy("alice"));
			Assert.False(bob.RemoveBuddy("alice"));
			Assert.Empty(bob.GetUserBuddies());
			// Removing the buddy does not touch the ignore entry for the same person.
			Assert.True(ignored.IsIgnoredExist("alice"));

			// update moves an entry between the two lists.
			using (var cm = new ConnectionManager("example.com"))
			{
				// The connection must open before BuddyDB uses it. The nested usings dispose the
				// BuddyDB before the connection.
				Assert.True(cm.Open());
				using (var db = new BuddyDB("bob", cm))
					Assert.True(db.update("alice", true));
			}
			Assert.Equal(new[] { "alice" }, bob.GetUserBuddies());
			Assert.Empty(ignored.GetUserIgnored());
		}
	}
}
