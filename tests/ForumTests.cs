/*
 * Exercises the forum web application end to end. Each test starts a fresh host with a seeded
 * account and class store, installs and registers the forum under /forum, and then drives it with
 * raw HTTP requests. Answers are checked by status text, redirect Location and HTML fragments.
 * Helpers build the requests (Get, and Post with a cookie from Auth), create data through the
 * admin pages (AddProfile, MakeForum, NewThread, Reply) and pull ids out of pages by regex
 * (Threads, Messages). The tests rely on category, thread and message ids starting at 1 in each
 * new host and rising with each creation. The last test checks the syntax-highlighting styles and
 * editors through two small subclasses.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CodeHtmler;
using Forum.Data;
using Forum.Manager;
using Xunit;

/// <summary>The forum (006), installed through the console's webcopy/webregister into a host with the
/// web server under "forum", and driven over HTTP by users of the domain's account store.</summary>
public class ForumTests
{
	// admin holds SYSOP, carol the moderator key MOD, bob and dave no key; dave is in the class WRITERS.
	private const string Accounts = "<ArrayOfUserAccount>" +
		"<UserAccount><UserID>admin</UserID><Password>a</Password><Keys><string>SYSOP</string></Keys></UserAccount>" +
		"<UserAccount><UserID>bob</UserID><Password>b</Password></UserAccount>" +
		"<UserAccount><UserID>carol</UserID><Password>c</Password><Keys><string>MOD</string></Keys></UserAccount>" +
		"<UserAccount><UserID>dave</UserID><Password>d</Password><CurrentClass>WRITERS</CurrentClass></UserAccount>" +
		"</ArrayOfUserAccount>";
	/// <summary>
	/// The WRITERS class grants the key WRITE, so dave, whose current class is WRITERS, holds WRITE
	/// although his account lists no keys.
	/// </summary>
	private const string Classes = "<ArrayOfUserClass><UserClass><Name>WRITERS</Name><Keys><string>WRITE</string></Keys></UserClass></ArrayOfUserClass>";

	/// <summary>
	/// These are the form fields of a permission profile, each posted as Field=KEY. AddProfile and
	/// the profile updates in TheSysopKeepsCategoriesForumsAndPermissionProfiles send one field per
	/// entry, so this list must match the fields the profile action reads.
	/// </summary>
	private static readonly string[] KeyFields = { "Moderator", "EditForumConfig", "EditForumModerators", "EditRestrictedAccess",
		"EditForumPermission", "CreateNewThread", "ReplyThreadSame", "ReplyThreadOthers", "HaveForumAccess", "ViewForum",
		"EditOwnMessages", "EditOthersMessages", "DeleteOwnMessages", "DeleteOthersMessages", "FreezeThread", "DeleteThread",
		"StickyThread", "CanAttachFile" };

	/// <summary>
	/// The port is taken once per instance, and xUnit makes a new instance for each test, so every
	/// test's host listens on its own port.
	/// </summary>
	private readonly int port = TestHost.FreePort();

	/// <summary>
	/// Builds a host whose setup callback writes the account and class stores into its folder, and
	/// loads the web server on this port. It then copies the forum install into the test domain and
	/// registers forum.dll under the path forum. Both console answers are asserted, so a failed
	/// install stops the test here. Callers dispose the host.
	/// </summary>
	private TestHost Start()
	{
		var t = new TestHost(d =>
		{
			File.WriteAllText(Path.Combine(d, "accounts.xml"), Accounts);
			File.WriteAllText(Path.Combine(d, "classes.xml"), Classes);
		}, "webserver.dll 127.0.0.1 " + port);
		Assert.StartsWith("copied", t.Host.Execute("webcopy 006.install example.com"));
		Assert.StartsWith("registered", t.Host.Execute("webregister forum.dll forum example.com"));
		return t;
	}

	/// <summary>
	/// Builds the cookie the server takes as sign-in: Base64 of "user:password", where the password
	/// is the user's first letter as in the seeded accounts. For example, bob gives "bob:b", which
	/// encodes to Ym9iOmI=. A null user sends no header, which the tests use for guests and for the
	/// 401 checks.
	/// </summary>
	private static string Auth(string user)
	{
		return user == null ? "" : "Cookie: WebLiteAuth=" + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + user.Substring(0, 1))) + "\r\n";
	}

	/// <summary>
	/// Sends one GET with the Host header set to the test domain, ending the headers with a blank
	/// line. The raw response, headers included, is returned, so Location can read redirects from
	/// it.
	/// </summary>
	private string Get(string path, string user = null)
	{
		return TestHost.Http(port, "GET " + path + " HTTP/1.1\r\nHost: example.com\r\n" + Auth(user) + "\r\n");
	}

	private string Post(string path, string body, string user)
	{
		// Content-Length counts UTF-8 bytes rather than characters, so a body with non-ASCII text
		// is read in full. Callers must URL-encode the body themselves.
		return TestHost.Http(port, "POST " + path + " HTTP/1.1\r\nHost: example.com\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " +
			Encoding.UTF8.GetByteCount(body) + "\r\n" + Auth(user) + "\r\n" + body);
	}

	/// <summary>The Location a response redirects to, or null.</summary>
	private static string Location(string response)
	{
		// Multiline makes ^ and $ match at each line. Header lines end in \r\n, so the pattern
		// takes the \r before the newline and the group leaves it out. Only the first Location
		// header is taken.
		Match m = Regex.Match(response, "^Location: (.*)\r$", RegexOptions.Multiline);
		return m.Success ? m.Groups[1].Value : null;
	}

	/// <summary>Adds a permission profile through the admin page; the moderator key is MOD unless given, other keys not
	/// given are "" (every signed-in user).</summary>
	private void AddProfile(string name, params string[] keys)
	{
		// The name is inserted unescaped, so callers pass names without & or =.
		string body = "cmd=add&name=" + name + "&desc=d";
		foreach (string f in KeyFields)
		{
			// A caller entry "Field=KEY" wins. Otherwise Moderator falls back to MOD and every
			// other field to null. For example, keys "StickyThread=MOD" yields
			// ...&Moderator=MOD&...&StickyThread=MOD&CanAttachFile=.
			string k = keys.FirstOrDefault(x => x.StartsWith(f + "=")) ?? (f == "Moderator" ? "Moderator=MOD" : null);
			// A null k becomes "Field=" with an empty value, so every field is posted even when
			// the caller did not give it.
			body += "&" + (k ?? f + "=");
		}
		// Success is a redirect to the profile list. Any other Location, such as an errmsg, fails
		// the test here.
		Assert.Equal("/forum/config/permission/list", Location(Post("/forum/config/permission/action", body, "admin")));
	}

	/// <summary>A category, a profile and a forum made by the admin; returns the forum's id.</summary>
	private int MakeForum(string name, params string[] keys)
	{
		// The category is posted on every call. From the second call on, the answer is a
		// name-exists error that goes unchecked, and every forum lands in category 1.
		Post("/forum/config/category/action", "cmd=add&name=General&desc=talk", "admin");
		AddProfile("p" + name, keys);
		string profiles = Get("/forum/config/permission/list", "admin");
		// The new profile's id is read from its row in the list, matched by the name "p"+name. A
		// missing row leaves pid empty.
		string pid = Regex.Match(profiles, "id=\"permission-([0-9]+)\"><td>p" + name + "<").Groups[1].Value;
		Assert.Equal("/forum/config/forum/list", Location(Post("/forum/config/forum/action", "cmd=add&name=" + name + "&desc=d&category=1&permission=" + pid, "admin")));
		// The forum id is read the same way from the forum list. int.Parse throws if the row is
		// missing, which fails the test.
		return int.Parse(Regex.Match(Get("/forum/config/forum/list", "admin"), "id=\"forum-([0-9]+)\"><td>" + name + "<").Groups[1].Value);
	}

	private string NewThread(int forum, string subject, string user, string text = "text")
	{
		// The tick comes from the clock, and the subject and text are URL-escaped. The redirect
		// target is returned: the thread list on success, or an errmsg URL on refusal.
		return Location(Post("/forum/thread/write", "forumid=" + forum + "&catid=1&threadtick=" + DateTime.Now.Ticks +
			"&subject=" + Uri.EscapeDataString(subject) + "&richeditor:text=" + Uri.EscapeDataString(text), user));
	}

	private string Reply(int forum, int thread, int repto, string subject, string user)
	{
		// repto names the message being answered, and an empty msgid makes this a new reply. Edits
		// elsewhere send msgid with repto empty instead.
		return Location(Post("/forum/message/write", "forumid=" + forum + "&threadid=" + thread + "&repto=" + repto + "&msgid=&tick=" +
			DateTime.Now.Ticks + "&subject=" + Uri.EscapeDataString(subject) + "&richeditor:text=body", user));
	}

	/// <summary>The ids of the thread rows of a thread list page, in order.</summary>
	private static int[] Threads(string page)
	{
		// Takes every thread row id in page order, so the result follows the list's sorting
		// (sticky threads first) and paging.
		return Regex.Matches(page, "id=\"thread-([0-9]+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
	}

	/// <summary>The ids and levels of the messages of a thread page, in order ("id:level").</summary>
	private static string Messages(string page)
	{
		// Each message id is paired with its data-level. A starter, a reply to it and a reply to
		// that reply give "1:0 2:1 3:2".
		return string.Join(" ", Regex.Matches(page, "id=\"message-([0-9]+)\" data-level=\"([0-9]+)\"").Cast<Match>().Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value));
	}

	private string Show(int forum, int thread, string user = null, string rest = "&page=0&pagesize=15&view=1")
	{
		// The default tail asks for the first 15 messages in view 1, the tree view. Tests pass
		// their own tail to try other views or pages.
		return Get("/forum/message/show?forumid=" + forum + "&threadid=" + thread + rest, user);
	}

	[Fact]
	public void TheForumListShowsGuestsTheForumsTheyMayReadWithLastPostAndCategory()
	{
		using (Start())
		{
			int open = MakeForum("Lobby");
			// Staff needs MOD to enter, so the guest does not see it and carol, who holds MOD,
			// does.
			int closed = MakeForum("Staff", "HaveForumAccess=MOD");
			Assert.Equal("/forum/thread/list?forumid=" + open, NewThread(open, "Hello all", "bob"));

			string guest = Get("/forum");
			Assert.Contains("id=\"forum-" + open + "\"><td>General</td>", guest);
			Assert.Contains("Hello all by bob", guest);
			Assert.DoesNotContain("forum-" + closed, guest);
			// The show-0 and show-1 classes mark the Administration link as hidden for the guest
			// and shown for the sysop.
			Assert.Contains("class=\"show-0\">Administration", guest);
			Assert.Contains("forum-" + closed, Get("/forum", "carol"));
			Assert.Contains("class=\"show-1\">Administration", Get("/forum", "admin"));
		}
	}

	[Fact]
	public void TheThreadListIsPagedWithStickyThreadsFirst()
	{
		using (Start())
		{
			int f = MakeForum("Lobby", "StickyThread=MOD");
			NewThread(f, "one", "bob");
			NewThread(f, "two", "bob");
			NewThread(f, "three", "bob");
			string all = Get("/forum/thread/list?forumid=" + f);
			int[] ids = Threads(all);
			Assert.Equal(3, ids.Length);

			// carol (moderator) makes the last thread sticky: it comes first.
			int last = ids.Max();
			// The thread is addressed by mid, its starter message id. Here that equals the thread
			// id because each thread holds only its starter. The action redirects to the list with
			// page 0 and size 15.
			Assert.Equal("/forum/thread/list?forumid=" + f + "&page=0&pagesize=15", Location(Get("/forum/message/action?cmd=sticky&mid=" + last + "&fid=" + f, "carol")));
			Assert.Equal(last, Threads(Get("/forum/thread/list?forumid=" + f))[0]);

			// With page size 2, the three threads split 2 + 1. Page 0's next link is marked shown
			// and page 1's hidden, and the two pages share no thread.
			string page0 = Get("/forum/thread/list?forumid=" + f + "&page=0&pagesize=2");
			string page1 = Get("/forum/thread/list?forumid=" + f + "&page=1&pagesize=2");
			Assert.Equal(2, Threads(page0).Length);
			Assert.Single(Threads(page1));
			Assert.Contains("class=\"show-True\" href=\"/forum/thread/list?forumid=" + f + "&amp;page=1&amp;pagesize=2\">next", page0);
			Assert.Contains("class=\"show-False\"", page1);
			Assert.Empty(Threads(page0).Intersect(Threads(page1)));

			// bob is no moderator: sticky is refused.
			Assert.Contains("errmsg=You have no access to this.", Location(Get("/forum/message/action?cmd=unsticky&mid=" + last + "&fid=" + f, "bob")));
			// The refused unsticky leaves the sticky thread first.
			Assert.Equal(last, Threads(Get("/forum/thread/list?forumid=" + f))[0]);
		}
	}

	[Fact]
	public void StartingAThreadNeedsAnAccountASubjectAndTheKey()
	{
		using (Start())
		{
			int f = MakeForum("Lobby", "CreateNewThread=WRITE");
			// Without a cookie, the write endpoint answers 401 rather than redirecting.
			Assert.Contains("401 Unauthorized", Post("/forum/thread/write", "forumid=" + f + "&catid=1&threadtick=1&subject=x", null));
			// bob lacks WRITE, so both the form and the post redirect to the forum root with the
			// access error, and his thread is not stored.
			Assert.Equal("/forum?errmsg=You have no access to this.", Location(Get("/forum/thread/write?forumid=" + f, "bob")));
			Assert.Equal("/forum?errmsg=You have no access to this.", NewThread(f, "by bob", "bob"));

			string form = Get("/forum/thread/write?forumid=" + f, "dave");
			Assert.Contains("name=\"threadtick\"", form);
			Assert.Contains("<input type=\"hidden\" name=\"forumid\" value=\"" + f + "\">", form);
			// An empty subject is refused as a missing field.
			Assert.StartsWith("/forum?errmsg=A field is missing", NewThread(f, "", "dave"));
			Assert.Equal("/forum/thread/list?forumid=" + f, NewThread(f, "by dave", "dave"));
			string list = Get("/forum/thread/list?forumid=" + f);
			Assert.Contains(">by dave</a></td>\n<td>dave</td>", list);
			Assert.DoesNotContain("by bob", list);
			// For a guest the new-thread link is marked hidden. For dave, who holds WRITE, it is
			// shown.
			Assert.Contains("class=\"show-False\"><a href=\"/forum/thread/write", list);
			Assert.Contains("class=\"show-True\"><a href=\"/forum/thread/write", Get("/forum/thread/list?forumid=" + f, "dave"));
		}
	}

	[Fact]
	public void ReadingAThreadCountsViewsAndShowsTheReplyTree()
	{
		using (Start())
		{
			int f = MakeForum("Lobby");
			NewThread(f, "tree", "bob");
			int t = Threads(Get("/forum/thread/list?forumid=" + f))[0];
			// 1 starter; 2 and 3 reply to 1; 4 replies to 2.
			Reply(f, t, 1, "a", "carol");
			Reply(f, t, 1, "b", "dave");
			Reply(f, t, 2, "c", "bob");
			// view=0 lists the messages flat in id order, all at level 0. Views 1 and 2 walk the
			// reply tree depth first, so 4, the reply to 2, comes before 3.
			Assert.Equal("1:0 2:0 3:0 4:0", Messages(Show(f, t, null, "&view=0")));
			Assert.Equal("1:0 2:1 4:2 3:1", Messages(Show(f, t)));
			Assert.Equal("1:0 2:1 4:2 3:1", Messages(Show(f, t, null, "&view=2")));
			// Paging cuts the tree order, not the id order: with size 2, page 0 holds 1 and 2, and
			// page 1 holds 4 and 3.
			Assert.Equal("1:0 2:1", Messages(Show(f, t, null, "&view=1&page=0&pagesize=2")));
			Assert.Equal("4:2 3:1", Messages(Show(f, t, null, "&view=1&page=1&pagesize=2")));
			// The row shows 5, matching the five Show calls above, and 3, matching the three
			// replies.
			Assert.Contains("<td>5</td><td>3</td>", Get("/forum/thread/list?forumid=" + f));
		}
	}

	[Fact]
	public void RepliesAndEditsFollowTheReplyAndEditKeys()
	{
		using (Start())
		{
			// Replying in one's own threads is for every user, in others' threads for WRITE holders.
			int f = MakeForum("Lobby", "Moderator=BOSS", "ReplyThreadOthers=WRITE", "EditOthersMessages=MOD");
			NewThread(f, "bob's", "bob");
			int t = Threads(Get("/forum/thread/list?forumid=" + f))[0];
			Assert.Equal("/forum?errmsg=You have no access to this.", Reply(f, t, 1, "no", "carol"));
			Assert.Equal("/forum/thread/list?forumid=" + f, Reply(f, t, 1, "Re: yes", "dave"));
			// bob answers dave's reply inside his own thread.
			Assert.Equal("/forum/thread/list?forumid=" + f, Reply(f, t, 2, "Re: Re: mine", "bob"));
			Assert.Equal("1:0 2:1 3:2", Messages(Show(f, t)));

			// Opening the form with a msgid loads that message for editing, with its subject
			// filled in.
			string form = Get("/forum/message/write?forumid=" + f + "&threadid=" + t + "&msgid=2", "dave");
			Assert.Contains("name=\"subject\" value=\"Re: yes\"", form);
			string edit = "forumid=" + f + "&threadid=" + t + "&repto=&msgid=2&tick=1&subject=Re:+edited&richeditor:text=new+text";
			// bob owns the thread but not message 2, and he lacks MOD for EditOthersMessages, so
			// he is refused. dave may edit his own message.
			Assert.Equal("/forum?errmsg=You have no access to this.", Location(Post("/forum/message/write", edit, "bob")));
			Assert.Equal("/forum/thread/list?forumid=" + f, Location(Post("/forum/message/write", edit, "dave")));
			string page = Show(f, t);
			// The edited message names its author as user@domain.
			Assert.Contains("<b>Re: edited</b> by dave@example.com", page);
			Assert.Contains("new text", page);
		}
	}

	[Fact]
	public void ModeratorsFreezeEmptyAndDeleteThreadsAndFrozenThreadsTakeNoReplies()
	{
		using (Start())
		{
			int f = MakeForum("Lobby", "FreezeThread=MOD", "DeleteOthersMessages=MOD");
			NewThread(f, "first", "bob");
			NewThread(f, "second", "bob");
			int[] ids = Threads(Get("/forum/thread/list?forumid=" + f));
			// Thread ids rise with creation, so Min is the thread "first" and Max the thread
			// "second".
			int t = ids.Min(), u = ids.Max();
			Reply(f, t, 1, "Re: first", "dave");

			Assert.Contains("no access", Location(Get("/forum/message/action?cmd=freeze&mid=" + t + "&fid=" + f, "bob")));
			Assert.Contains("frozen: false", Show(f, t));
			Get("/forum/message/action?cmd=freeze&mid=" + t + "&fid=" + f, "carol");
			string shown = Show(f, t, "dave");
			Assert.Contains("frozen: true", shown);
			// In the frozen thread, the reply link is not shown to dave, and both the form and a
			// post are refused.
			Assert.DoesNotContain("show-True\" href=\"/forum/message/write", shown);
			Assert.Equal("/forum?errmsg=The thread is frozen.", Location(Get("/forum/message/write?forumid=" + f + "&threadid=" + t + "&repto=1", "dave")));
			Assert.Equal("/forum?errmsg=The thread is frozen.", Reply(f, t, 1, "late", "dave"));
			// carol holds MOD, the profile's moderator key, and may still reply while the thread
			// is frozen.
			Assert.Equal("/forum/thread/list?forumid=" + f, Reply(f, t, 1, "moderator", "carol"));
			Get("/forum/message/action?cmd=unfreeze&mid=" + t + "&fid=" + f, "carol");
			Assert.Equal("/forum/thread/list?forumid=" + f, Reply(f, t, 1, "again", "dave"));

			// Deleting a reply goes back to the thread; emptying keeps only the starter; deleting a starter removes the thread.
			// Messages: 1 and 2 start the threads, 3 (dave), 4 (carol) and 5 (dave) reply in the first.
			Assert.Contains("no access", Location(Get("/forum/message/action?cmd=delete&mid=3&fid=" + f, "bob")));
			// Deleting a reply redirects back to the thread page with the default paging and view.
			Assert.Equal("/forum/message/show?forumid=" + f + "&threadid=" + t + "&page=0&pagesize=15&view=1", Location(Get("/forum/message/action?cmd=delete&mid=3&fid=" + f, "dave")));
			Assert.Equal("1:0 4:1 5:1", Messages(Show(f, t)));
			// empty needs MOD here, so dave is refused. carol's empty leaves only the starter.
			Assert.Contains("no access", Location(Get("/forum/message/action?cmd=empty&mid=1&fid=" + f, "dave")));
			Get("/forum/message/action?cmd=empty&mid=1&fid=" + f, "carol");
			Assert.Equal("1:0", Messages(Show(f, t)));
			// A starter alone in its thread may be deleted by its author.
			Assert.Contains("no access", Location(Get("/forum/message/action?cmd=delete&mid=2&fid=" + f, "dave")));
			// bob may delete his own starter of the second thread, which is alone in it, and this
			// removes that thread. dave, who is not its author, was refused.
			Get("/forum/message/action?cmd=delete&mid=2&fid=" + f, "bob");
			Assert.Equal(new[] { t }, Threads(Get("/forum/thread/list?forumid=" + f)));
		}
	}

	[Fact]
	public void RightsInOneForumReachNoThreadOfAnother()
	{
		using (Start())
		{
			int staff = MakeForum("Staff", "HaveForumAccess=MOD", "ViewForum=MOD");
			int lobby = MakeForum("Lobby");
			NewThread(staff, "plans", "carol", "secret plan");
			Reply(staff, 1, 1, "Re: plans", "carol");
			NewThread(lobby, "hello", "bob");
			// Thread 1 (messages 1, 2) is in Staff, thread 2 (message 3) in Lobby, where bob may delete and edit every message.
			Assert.DoesNotContain("secret", Show(lobby, 1, "bob"));
			Assert.DoesNotContain("secret", Get("/forum/message/write?forumid=" + lobby + "&threadid=2&msgid=1", "bob"));
			// The edit of message 2 is posted through Lobby. Staff's message keeps its text, and
			// the later delete through Lobby leaves Staff's tree whole.
			Post("/forum/message/write", "forumid=" + lobby + "&threadid=2&repto=&msgid=2&tick=1&subject=mine&richeditor:text=gone", "bob");
			Assert.DoesNotContain("gone", Show(staff, 1, "carol"));
			Get("/forum/message/action?cmd=delete&mid=2&fid=" + lobby, "bob");
			Assert.Equal("1:0 2:1", Messages(Show(staff, 1, "carol")));

			// An unknown thread or forum is a wrong id, not a crash.
			Assert.StartsWith("/forum?errmsg=A field is missing", Location(Show(lobby, 99)));
			// With forum 99 unknown, the reply form redirects with the not-found error.
			Assert.Equal("/forum?errmsg=The forum or its permission profile was not found.", Location(Get("/forum/message/write?forumid=99&threadid=2&repto=3", "bob")));
		}
	}

	[Fact]
	public void AFrozenForumTakesNoNewThreadsExceptFromTheSysop()
	{
		using (Start())
		{
			int f = MakeForum("Lobby");
			// On refusal the status action redirects to /forum/ with a trailing slash. On success
			// it redirects to /forum without one.
			Assert.Equal("/forum/?errmsg=You have no access to this.", Location(Get("/forum/status/action?cmd=freeze&fid=" + f, "bob")));
			Assert.Contains("frozen: false", Get("/forum"));
			Assert.Equal("/forum", Location(Get("/forum/status/action?cmd=freeze&fid=" + f, "carol")));
			Assert.Contains("frozen: true", Get("/forum"));
			Assert.Equal("/forum?errmsg=The forum is frozen.", Location(Get("/forum/thread/write?forumid=" + f, "bob")));
			Assert.Contains("class=\"show-False\"><a href=\"/forum/thread/write", Get("/forum/thread/list?forumid=" + f, "bob"));
			// The sysop may still start a thread in the frozen forum, while bob's reply is
			// refused.
			Assert.Equal("/forum/thread/list?forumid=" + f, NewThread(f, "sysop", "admin"));
			int t = Threads(Get("/forum/thread/list?forumid=" + f))[0];
			Assert.Equal("/forum?errmsg=The forum is frozen.", Reply(f, t, 1, "no", "bob"));
			Get("/forum/status/action?cmd=unfreeze&fid=" + f, "carol");
			Get("/forum/status/action?cmd=sticky&fid=" + f, "carol");
			Assert.Contains("frozen: false, sticky: true", Get("/forum"));
			// An unknown cmd is answered as a missing field.
			Assert.StartsWith("/forum/?errmsg=A field is missing", Location(Get("/forum/status/action?cmd=melt&fid=" + f, "carol")));
		}
	}

	[Fact]
	public void TheSysopKeepsCategoriesForumsAndPermissionProfiles()
	{
		using (var t = Start())
		{
			int f = MakeForum("Lobby");
			// Not a sysop: the admin pages answer nothing.
			Assert.Equal("", Get("/forum/config/category/list", "bob"));
			Assert.Contains("401 Unauthorized", Get("/forum/config/category/list"));

			// Adding a category or forum under a name already in use is refused with an errmsg
			// redirect.
			Assert.Contains("errmsg=A category of this name exists.", Location(Post("/forum/config/category/action", "cmd=add&name=General&desc=x", "admin")));
			Post("/forum/config/category/action", "cmd=update&id=1&name=Main&desc=main+talk", "admin");
			Assert.Contains("<td>Main</td><td>main talk</td>", Get("/forum/config/category/list", "admin"));
			Assert.Contains("name=\"name\" value=\"Main\"", Get("/forum/config/category/edit?id=1", "admin"));

			Assert.Contains("errmsg=A forum of this name exists.", Location(Post("/forum/config/forum/action", "cmd=add&name=Lobby&desc=d&category=1&permission=1", "admin")));
			Post("/forum/config/forum/action", "cmd=update&id=" + f + "&name=Hall&desc=big&category=1&permission=1", "admin");
			// Updating an unknown forum id redirects with the not-found error.
			Assert.Contains("errmsg=The forum was not found.", Location(Post("/forum/config/forum/action", "cmd=update&id=99&name=X&desc=d&category=1&permission=1", "admin")));
			string detail = Get("/forum/config/forum/detail?id=" + f, "admin");
			Assert.Contains("<h1>Hall</h1>", detail);
			Assert.Contains("<a href=\"/forum/config/category/edit?id=1\">Main</a>", detail);

			// Profiles: rename, copy, and a rename onto another profile's name is refused.
			Post("/forum/config/permission/action", "cmd=update&id=1&name=renamed&desc=d&" + string.Join("&", KeyFields.Select(k => k + "=")) , "admin");
			Assert.Contains("<td>renamed</td>", Get("/forum/config/permission/list", "admin"));
			// copy duplicates profile 1 under a new name, and the copy gets id 2.
			Assert.Equal("/forum/config/permission/list", Location(Post("/forum/config/permission/action", "cmd=copy&id=1&name=copied&desc=c", "admin")));
			Assert.Contains("<td>copied</td>", Get("/forum/config/permission/list", "admin"));
			// Renaming profile 2 to "renamed" is refused because profile 1 already has that name.
			Assert.Contains("errmsg=The permission profile could not be changed.",
				Location(Post("/forum/config/permission/action", "cmd=update&id=2&name=renamed&desc=d&" + string.Join("&", KeyFields.Select(k => k + "=")), "admin")));
			// After the rename, the forum's edit page still selects profile 1.
			Assert.Contains("option value=\"1\" selected", Get("/forum/config/forum/edit?id=" + f, "admin"));

			NewThread(f, "gone soon", "bob");
			// empty removes the forum's threads but keeps the forum, and delete then removes the
			// forum.
			Assert.Equal("/forum/config/forum/list", Location(Get("/forum/config/forum/action?cmd=empty&id=" + f, "admin")));
			Assert.Empty(Threads(Get("/forum/thread/list?forumid=" + f)));
			Get("/forum/config/forum/action?cmd=delete&id=" + f, "admin");
			Assert.DoesNotContain("forum-" + f, Get("/forum"));
			// The copied profile is deleted, then the category.
			Get("/forum/config/permission/action?cmd=delete&id=2", "admin");
			Assert.DoesNotContain("<td>copied</td>", Get("/forum/config/permission/list", "admin"));
			Get("/forum/config/category/action?cmd=delete&id=1", "admin");
			Assert.DoesNotContain("category-1", Get("/forum/config/category/list", "admin"));
		}
	}

	[Fact]
	public void AttachmentsAreUploadedListedReadAndRemoved()
	{
		using (var t = Start())
		{
			int f = MakeForum("Lobby");
			NewThread(f, "with file", "bob");
			string file = Path.Combine(t.Folder, "notes.txt");
			File.WriteAllText(file, "hello file");

			// The attachment manager is used directly rather than over HTTP, for the test domain
			// and forum f.
			var attachments = new CAttachmentManager("example.com", f);
			Assert.True(attachments.Upload(1, file));
			// A second upload of the same file to message 1 is refused, as is a path that does not
			// exist.
			Assert.False(attachments.Upload(1, file));
			Assert.False(attachments.Upload(1, Path.Combine(t.Folder, "missing.txt")));
			CAttachment[] list = attachments.GetAttachments(1);
			Assert.Single(list);
			Assert.Equal("notes.txt", list[0].Filename);
			// FileSize is the byte count of "hello file", which is 10.
			Assert.Equal(10, list[0].FileSize);
			CAttachment read = attachments.GetAttachment(list[0].AttachmentID);
			Assert.Equal("hello file", Encoding.ASCII.GetString(read.File));
			// Reading the attachment counts a download, so the count is 1 after this first read.
			Assert.Equal(1, read.DownloadCount);
			Assert.True(attachments.Remove(read.AttachmentID));
			// Once its only attachment is removed, message 1's list is null rather than empty.
			Assert.Null(attachments.GetAttachments(1));
		}
	}

	[Fact]
	public void ANewReplyNeverGetsTheIdAndAttachmentsOfADeletedOne()
	{
		using (var t = Start())
		{
			int f = MakeForum("Lobby");
			NewThread(f, "start", "bob");
			int th = Threads(Get("/forum/thread/list?forumid=" + f))[0];
			Reply(f, th, 1, "Re: with file", "bob");
			string file = Path.Combine(t.Folder, "notes.txt");
			File.WriteAllText(file, "bob's file");
			var attachments = new CAttachmentManager("example.com", f);
			// The attachment is tied to message 2, bob's reply, which is deleted next.
			Assert.True(attachments.Upload(2, file));
			Get("/forum/message/action?cmd=delete&mid=2&fid=" + f, "bob");

			// The next reply gets id 3 rather than the freed 2, so it picks up none of message 2's
			// attachments.
			Reply(f, th, 1, "Re: dave's", "dave");
			Assert.Equal("1:0 3:1", Messages(Show(f, th)));
			Assert.Null(attachments.GetAttachments(3));
		}
	}

	[Fact]
	public void CodeHtmlerStylesTheMatchesOfALanguage()
	{
		var keyword = new CodeElement { Name = "keyword", Pattern = @"\b(int|return)\b", Color = "#0000FF", Bold = true };
		var comment = new CodeElement { Name = "comment", Pattern = "//.*$", Color = "green", BackColor = "#EEEEEE", Italics = true };
		var csharp = new Language { Name = "C#" };
		csharp.Elements.Add(keyword);
		csharp.Elements.Add(comment);

		string code = "return 1; // done";
		// "return" matches at index 0. From index 1 there is no word boundary inside "return", and
		// no keyword follows, so the match fails.
		Assert.True(keyword.TryMatch(code, 0).Success);
		Assert.False(keyword.TryMatch(code, 1).Success);
		// The comment marker begins at index 10, after "return 1; ", and the pattern runs from
		// there to the end of the string.
		Assert.Equal("// done", comment.TryMatch(code, 10).Value);

		// InlineStyles writes the color, then the background, then bold or italic as one style
		// attribute. InlineTags nests bold and font tags. GlobalStyles only names the element as a
		// CSS class.
		Assert.Equal("<span style='color:#0000FF;font-weight:bold;'>return</span>", StyleFactory.Create(StyleType.InlineStyles).GetStyledElement("return", keyword));
		Assert.Equal("<span style='color:green;background-color:#EEEEEE;font-style:italic;'>// x</span>", StyleFactory.Create(StyleType.InlineStyles).GetStyledElement("// x", comment));
		Assert.Equal("<b><font color='#0000FF'>int</font></b>", StyleFactory.Create(StyleType.InlineTags).GetStyledElement("int", keyword));
		Assert.Equal("<span class='keyword'>int</span>", StyleFactory.Create(StyleType.GlobalStyles).GetStyledElement("int", keyword));

		// The design-time editors make the collection items and keep colors as HTML strings.
		Assert.IsType<Language>(new LanguageEditor().Make());
		// Make creates an item through the editor's collection-item type, as a designer would.
		Assert.IsType<CodeElement>(new ElementEditor().Make());
		// With no context or service provider, EditValue hands back the given color string.
		Assert.Equal("#123456", new HtmlColorEditor().EditValue(null, null, "#123456"));
		// The language is round-tripped through XmlSerializer, and its first element comes back
		// readable as a CodeElement.
		var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Language));
		var text = new StringWriter();
		serializer.Serialize(text, csharp);
		var back = (Language)serializer.Deserialize(new StringReader(text.ToString()));
		Assert.Equal("C#", back.Name);
		Assert.Equal("keyword", ((CodeElement)back.Elements[0]).Name);
	}
}

/// <summary>
/// Exposes the protected collection-editor steps: CreateCollectionItemType supplies the item type,
/// and CreateInstance makes one.
/// </summary>
public class LanguageEditor : LanguageCollectionEditor
{
	public object Make() { return CreateInstance(CreateCollectionItemType()); }
}

/// <summary>
/// Does the same for the editor of code elements.
/// </summary>
public class ElementEditor : CodeElementCollectionEditor
{
	public object Make() { return CreateInstance(CreateCollectionItemType()); }
}
