/*
 * Drives the profile web application over raw HTTP. Start writes an account store into the host's
 * data folder, with an admin holding MASTER, bob holding VIP and carol holding BANNED, then copies
 * and registers the profile module for example.com. Get, Post and PostParts build HTTP/1.1
 * requests with Basic credentials from Auth and return the whole answer, headers included.
 * Location pulls the redirect target out of that answer. SetUp builds category 1 and its
 * questions; BobsAnswers fills them validly, and the question and item ids the tests use depend on
 * SetUp's order of steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The profile (015), installed through the console's webcopy/webregister into a host with the
/// web server, and driven over HTTP by an admin (MASTER key) and by users of the account store.</summary>
public class ProfileTests
{
	/// <summary>
	/// All three accounts have the password pw, which Auth relies on when it builds credentials.
	/// </summary>
	private const string Accounts = "<ArrayOfUserAccount>" +
		"<UserAccount><UserID>admin</UserID><Password>pw</Password><Keys><string>MASTER</string></Keys></UserAccount>" +
		"<UserAccount><UserID>bob</UserID><Password>pw</Password><FirstName>Bob</FirstName><LastName>Brown</LastName><Keys><string>VIP</string></Keys></UserAccount>" +
		"<UserAccount><UserID>carol</UserID><Password>pw</Password><FirstName>Carol</FirstName><LastName>White</LastName><Keys><string>BANNED</string></Keys></UserAccount>" +
		"</ArrayOfUserAccount>";

	// An 8x6 red PNG.
	private static readonly byte[] Picture = Convert.FromBase64String(
		"iVBORw0KGgoAAAANSUhEUgAAAAgAAAAGCAIAAABxZ0isAAAAEklEQVR4nGP4z8CAFWEXpZMEADMoL9HswQX5AAAAAElFTkSuQmCC");

	private static TestHost Start(out int port)
	{
		port = TestHost.FreePort();
		// The callback is given the data folder and writes accounts.xml into it; the web server
		// plug-in listens on the free port.
		var t = new TestHost(d => File.WriteAllText(Path.Combine(d, "accounts.xml"), Accounts), "webserver.dll 127.0.0.1 " + port);
		// The console answers are checked only by their first word.
		Assert.StartsWith("copied", t.Host.Execute("webcopy 015.install example.com"));
		Assert.StartsWith("registered", t.Host.Execute("webregister profile.dll profile example.com"));
		return t;
	}

	private static string Auth(string user)
	{
		// A null user sends no Authorization header, making the request anonymous. Otherwise the
		// header line carries its own CRLF, so the caller's final "\r\n" still makes the blank
		// line that ends the headers.
		return user == null ? "" : "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":pw")) + "\r\n";
	}

	private static string Get(int port, string user, string path)
	{
		return TestHost.Http(port, "GET " + path + " HTTP/1.1\r\nHost: example.com\r\n" + Auth(user) + "\r\n");
	}

	private static string Post(int port, string user, string path, string form)
	{
		// Content-Length must count UTF-8 bytes, not characters, so the body is encoded first.
		byte[] body = Encoding.UTF8.GetBytes(form);
		return TestHost.Http(port, "POST " + path + " HTTP/1.1\r\nHost: example.com\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " +
			body.Length + "\r\n" + Auth(user) + "\r\n", body);
	}

	/// <summary>Posts a multipart form as the fill page's form does; a byte[] value is a file (empty: none chosen).</summary>
	private static string PostParts(int port, string user, string path, params object[] nameValues)
	{
		var body = new MemoryStream();
		Action<string> w = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
		// Arguments alternate name and value. A string value becomes a plain field. A byte[]
		// becomes a file part sent as pic.png with type image/png, and an empty array gets
		// filename="" with no content, like a file input with nothing chosen.
		for (int i = 0; i < nameValues.Length; i += 2)
		{
			var file = nameValues[i + 1] as byte[];
			w("--XyZ\r\nContent-Disposition: form-data; name=\"" + nameValues[i] + "\"" + (file == null ? "" : file.Length == 0 ? "; filename=\"\"" : "; filename=\"pic.png\"\r\nContent-Type: image/png") + "\r\n\r\n");
			if (file != null) body.Write(file, 0, file.Length);
			else w((string)nameValues[i + 1]);
			w("\r\n");
		}
		// The closing boundary adds "--" so the server knows no more parts follow.
		w("--XyZ--\r\n");
		return TestHost.Http(port, "POST " + path + " HTTP/1.1\r\nHost: example.com\r\nContent-Type: multipart/form-data; boundary=XyZ\r\nContent-Length: " +
			body.Length + "\r\n" + Auth(user) + "\r\n", body.ToArray());
	}

	private static string Location(string answer)
	{
		// Multiline lets ^ and $ match at each line; each header line ends in \r before \n, so the
		// group captures the value without the \r.
		Match m = Regex.Match(answer, "^Location: (.*)\r$", RegexOptions.Multiline);
		Assert.True(m.Success, answer);
		return m.Groups[1].Value;
	}

	/// <summary>A Location as a browser requests it (spaces and the like encoded).</summary>
	private static string Follow(string location)
	{
		// Only spaces, <, >, ' and " are escaped, so &, ?, = and / keep the query string working;
		// for example "a b" becomes "a%20b".
		return Regex.Replace(location, "[ <>'\"]", m => Uri.EscapeDataString(m.Value));
	}

	/// <summary>
	/// What the admin sets up through the pages: the category "About" (id 1, no access key) with one
	/// question of each type, all required but the checkbox list, and the searchable questions.
	/// Question ids: 1 of each type, and the checkbox list "Hobbies" is List 2.
	/// </summary>
	private static void SetUp(int port)
	{
		// A successful add redirects to the list page, so the Location check proves the category
		// was made.
		Assert.Equal("/profile/management/category/list",
			Location(Post(port, "admin", "/profile/management/category/action", "cmd=add&name=About&desc=About+you&access=&noaccess=&sysop=&priority=1")));
		// Each entry holds the type followed by its min and max; Split('&')[0] yields the type,
		// used both in the question text "Your <type>" and in the expected redirect. obl=on makes
		// each one required, under subcategory "me".
		foreach (string q in new[] { "DateTime&min=1/1/1900&max=12/31/2020", "List&min=1&max=1", "Number&min=0&max=150", "Object", "Text&min=2&max=20", "YesNo" })
			Assert.Equal("/profile/management/question/list?type=" + q.Split('&')[0],
				Location(Post(port, "admin", "/profile/management/question/action", "cmd=add&question=Your+" + q.Split('&')[0] + "&obl=on&subc=me&quesType=" + q)));
		// Hobbies is posted without obl, so it is optional, and allows from 0 to 3 chosen items.
		Post(port, "admin", "/profile/management/question/action", "cmd=add&question=Hobbies&subc=&quesType=List&min=0&max=3");
		foreach (string item in new[] { "Red", "Green", "Blue" })
			Post(port, "admin", "/profile/management/question/action", "cmd=addlistitem&quesType=List&id=1&item=" + item + "&priority=0");
		foreach (string item in new[] { "Chess", "Golf", "Music" })
			Post(port, "admin", "/profile/management/question/action", "cmd=addlistitem&quesType=List&id=2&item=" + item);
		// Seven questions are linked to category 1, which is why the category list later shows the
		// count 7.
		foreach (string q in new[] { "DateTime&id=1", "List&id=1", "List&id=2", "Number&id=1", "Object&id=1", "Text&id=1", "YesNo&id=1" })
			Assert.StartsWith("/profile/management/question/list?type=",
				Location(Get(port, "admin", "/profile/management/question/action?cmd=sendto&cid=1&quesType=" + q)));
		// These questions become searchable under the labels Name, Hobby, Smoker and Age.
		foreach (string q in new[] { "Text&id=1&value=Name", "List&id=2&value=Hobby", "YesNo&id=1&value=Smoker", "Number&id=1&value=Age" })
			Get(port, "admin", "/profile/management/question/sendto?to=find&type=" + q);
	}

	/// <summary>Bob's answers as the fill form posts them (items: Red 1, Green 2, Blue 3, Chess 4, Golf 5, Music 6).</summary>
	private static object[] BobsAnswers(string number = "42", string text = "Bobby")
	{
		// List 1 gets item 2 (Green); List 2 itself is sent empty and its choices come as the
		// checkboxes listitem_2.4 and 2.6 (Chess and Music). YesNo "2" is shown as No. The number
		// and text arguments let a test post invalid answers.
		return new object[] { "id", "1", "question_DateTime_1", "5/17/1990", "question_List_1", "2", "question_List_2", "",
			"question_listitem_2.4", "on", "question_listitem_2.6", "on", "question_Number_1", number,
			"question_Object_1", Picture, "question_Text_1", text, "question_YesNo_1", "2" };
	}

	[Fact]
	public void TheAdminMakesACategoryWithAQuestionOfEachType()
	{
		int port;
		using (var t = Start(out port))
		{
			// The admin's MASTER key makes the main page carry class sysop-true.
			Assert.Contains("class=\"sysop-true\"", Get(port, "admin", "/profile"));
			Assert.Contains("name=\"access\"", Get(port, "admin", "/profile/management/category/add"));
			SetUp(port);

			string categories = Get(port, "admin", "/profile/management/category/list");
			Assert.Contains("<td>About</td><td>About you</td>", categories);
			// The link to the category's question list shows the seven questions linked by SetUp.
			Assert.Contains("/profile/management/category/question/list?id=1\">7</a>", categories);
			Assert.Contains("<input name=\"desc\" value=\"About you\">", Get(port, "admin", "/profile/management/category/edit?id=1"));
			// An update replaces the name, which the edit page then shows.
			Post(port, "admin", "/profile/management/category/action", "cmd=update&id=1&name=About+me&desc=About+you&access=&noaccess=&sysop=&priority=3");
			Assert.Contains("value=\"About me\"", Get(port, "admin", "/profile/management/category/edit?id=1"));

			string linked = Get(port, "admin", "/profile/management/category/question/list?id=1");
			foreach (string type in new[] { "DateTime", "List", "Number", "Object", "Text", "YesNo" })
				Assert.Contains("<td>Your " + type + "</td><td>me</td><td>" + type + " 1</td><td>True</td>", linked);
			// Linking a question twice redirects with the message in the Location.
			Assert.Contains("The question was already exist in this category.",
				Location(Get(port, "admin", "/profile/management/question/action?cmd=sendto&cid=1&quesType=Text&id=1")));

			string items = Get(port, "admin", "/profile/management/question/list/items?id=1");
			Assert.Contains("<td>Red</td>", items);
			Assert.Contains("3 items", items);
			Assert.Contains("Number 1", Get(port, "admin", "/profile/management/search/list"));
			Assert.Contains("<input name=\"min\" value=\"0\">", Get(port, "admin", "/profile/management/question/edit?type=Number&id=1"));

			// Deleting a question of another type leaves the list items of List 1.
			Get(port, "admin", "/profile/management/question/action?cmd=remove&quesType=YesNo&id=1");
			// List 1 still shows its items after the YesNo question is removed.
			Assert.Contains("<td>Red</td>", Get(port, "admin", "/profile/management/question/list/items?id=1"));
			Assert.DoesNotContain("Your YesNo", Get(port, "admin", "/profile/management/question/list?type=YesNo"));
			// The removed YesNo question is also gone from the user's fill form.
			string form = Get(port, "bob", "/profile/fill?id=1");
			Assert.Contains("name=\"question_Text_1\"", form);
			Assert.DoesNotContain("question_YesNo_1", form);
		}
	}

	[Fact]
	public void AUserFillsInACategoryAndUploadsAPicture()
	{
		int port;
		using (var t = Start(out port))
		{
			SetUp(port);
			Assert.Contains("href=\"/profile/fill?id=1\"", Get(port, "bob", "/profile"));
			string form = Get(port, "bob", "/profile/fill?id=1");
			Assert.Contains("enctype=\"multipart/form-data\"", form);
			Assert.Contains("name=\"question_Object_1\" type=\"file\"", form);
			Assert.Contains("name=\"question_listitem_2.6\"", form);

			// A bad number and a missing required answer: back to the form with the errors and what was typed.
			string back = Location(PostParts(port, "bob", "/profile/fill/update", BobsAnswers("abc", "")));
			// Failed answers redirect back to the form with the errors and the typed values in the
			// query.
			Assert.StartsWith("/profile/fill?id=1&", back);
			// Follow is needed because the Location carries raw spaces and quotes.
			string again = Get(port, "bob", Follow(back));
			Assert.Contains("<li>Invalid type: on 'Your Number': Number only</li><li>Required: Your Text</li>", again);
			Assert.Contains("value=\"abc\"", again);
			// Typed values holding a double quote must come back HTML-encoded as &quot;, both in
			// the value attributes and in the remove link.
			string typed = Get(port, "bob", "/profile/fill?id=1&question_DateTime_1=5/17/90%22&question_Number_1=6%22&question_Object_1=me%22.png");
			foreach (string value in new[] { "value=\"5/17/90&quot;\"", "value=\"6&quot;\"", "value=\"me&quot;.png\"", "remove?id=me&quot;.png&" })
				Assert.Contains(value, typed);
			// The failed post stored nothing, so no picture link appears yet.
			Assert.DoesNotContain("picture/get", Get(port, "bob", "/profile/fill?id=1"));

			Assert.Equal("/profile", Location(PostParts(port, "bob", "/profile/fill/update", BobsAnswers())));
			string filled = Get(port, "bob", "/profile/fill?id=1");
			Assert.Contains("value=\"5/17/1990\"", filled);
			Assert.Contains("<option value=\"2\" selected>Green</option>", filled);
			Assert.Contains("name=\"question_listitem_2.4\" type=\"checkbox\" class=\"bbscheckbox\" CHECKED", filled);
			Assert.Contains("value=\"Bobby\"", filled);
			// The picture is stored under a hex id in Profile/Objects with its bytes unchanged;
			// the 50x50 thumbnail is served as JPEG.
			string guid = Regex.Match(filled, "picture/get\\?id=([0-9a-f-]+)&w=50&h=50").Groups[1].Value;
			string file = Path.Combine(t.DomainPath("example.com"), "Profile", "Objects", guid);
			Assert.Equal(Picture, File.ReadAllBytes(file));
			string thumb = Get(port, "bob", "/profile/picture/get?id=" + guid + "&w=50&h=50");
			Assert.Contains("Content-Type: image/jpeg", thumb);

			// Updated later: the stored picture stays.
			Assert.Equal("/profile", Location(PostParts(port, "bob", "/profile/fill/update", "id", "1", "question_Text_1", "Robert", "question_Object_1", guid)));
			Assert.Contains("value=\"Robert\"", Get(port, "bob", "/profile/fill?id=1"));
			Assert.True(File.Exists(file));
			// The new file is Picture plus one zero byte; posting it overwrites the same stored
			// file, so the id is reused.
			byte[] other = new byte[Picture.Length + 1];
			Picture.CopyTo(other, 0);
			Assert.Equal("/profile", Location(PostParts(port, "bob", "/profile/fill/update", "id", "1", "question_Object_1", other)));
			Assert.Equal(other, File.ReadAllBytes(file));

			// An id naming a file outside the pictures' folder is neither sent nor deleted.
			Assert.DoesNotContain("<UserID>", Get(port, null, "/profile/picture/get?id=..%5C..%5Caccounts.xml&w=0&h=0"));
			Get(port, "bob", "/profile/picture/remove?id=..%5C..%5Caccounts.xml&qid=1");
			Assert.True(File.Exists(Path.Combine(t.DomainPath("example.com"), "accounts.xml")));

			// Removing the picture deletes its file and redirects to /profile, and the form offers
			// a file input again.
			Assert.Equal("/profile", Location(Get(port, "bob", "/profile/picture/remove?id=" + guid + "&qid=1")));
			Assert.False(File.Exists(file));
			Assert.Contains("name=\"question_Object_1\" type=\"file\"", Get(port, "bob", "/profile/fill?id=1"));
		}
	}

	[Fact]
	public void AnotherUserSearchesFindsAndViewsTheFirst()
	{
		int port;
		using (var t = Start(out port))
		{
			SetUp(port);
			PostParts(port, "bob", "/profile/fill/update", BobsAnswers());
			Assert.Contains("<option value=\"question_Text_1\">Name</option>", Get(port, "carol", "/profile"));

			// Searching the Name question for "bob" finds the answer "Bobby" and links to bob's
			// view of category 1.
			string found = Get(port, "carol", "/profile/find?item=question_Text_1&value=bob");
			Assert.Contains("<tr><td>Bobby</td><td><a href=\"/profile/view?id=1&userid=bob\">bob</a></td></tr>", found);
			Assert.Contains("<td><a href=\"/profile/view?id=1&userid=bob\">bob</a></td><td>About</td>", Get(port, "carol", "/profile/users"));

			string view = Get(port, "carol", "/profile/view?id=1&userid=bob");
			// The heading joins the category name with the user's first and last name from the
			// account store.
			Assert.Contains("<h1>About: Bob Brown</h1>", view);
			Assert.Contains("<td>Your Number <small>me</small></td><td>42</td>", view);
			Assert.Contains("<td>Green</td>", view);
			// The two checked items, Chess and Music, appear in neighbouring cells.
			Assert.Contains("Chess</td><td nowarp width=\"50%\">Music", view);
			Assert.Contains("<td>No</td>", view);
			Assert.Matches("picture/get\\?id=[0-9a-f-]+&w=0&h=0", view);
			// A view without a userid redirects with the error Missing.
			Assert.Contains("Location: /profile?error=Missing", Get(port, "carol", "/profile/view?id=1"));
		}
	}

	[Fact]
	public void EachQuestionTypeChecksItsAnswerAndRequiredAnswers()
	{
		int port;
		using (var t = Start(out port))
		{
			SetUp(port);
			Post(port, "admin", "/profile/management/question/action", "cmd=add&question=Nick&subc=&quesType=Text&min=2&max=5");
			Get(port, "admin", "/profile/management/question/action?cmd=sendto&cid=1&quesType=Text&id=2");
			// errors unescapes the redirect for plain-text checks. with replaces the value after
			// the named field in BobsAnswers, or appends the pair when the field is absent, as for
			// question_Text_2.
			Func<object[], string> errors = answers => Uri.UnescapeDataString(Location(PostParts(port, "bob", "/profile/fill/update", answers)));
			Func<string, object, object[]> with = (name, value) =>
			{
				var list = new List<object>(BobsAnswers());
				int at = list.IndexOf(name);
				if (at < 0) { list.Add(name); list.Add(value); }
				else list[at + 1] = value;
				return list.ToArray();
			};

			// 5/17/2021 is past the max of 12/31/2020 and is reported as a length error; 17.5.1990
			// is not in mm/dd/yyyy form.
			Assert.Contains("Not a valid length on 'Your DateTime'", errors(with("question_DateTime_1", "5/17/2021")));
			Assert.Contains("<li>Required on 'Your DateTime': mm/dd/yyyy</li>", errors(with("question_DateTime_1", "17.5.1990")));
			Assert.Contains("<li>Invalid range on 'Your Number': Min:0 Max:150</li>", errors(with("question_Number_1", "151")));
			Assert.Contains("<li>Not a valid length on 'Your Text': Min:2 Max:20</li>", errors(with("question_Text_1", "B")));
			Assert.Contains("<li>Not a valid length on 'Nick': Min:2 Max:5</li>", errors(with("question_Text_2", "Roberto")));
			Assert.Contains("<li>Required: Your List</li>", errors(with("question_List_1", "")));
			Assert.Contains("<li>Required: Your YesNo</li>", errors(with("question_YesNo_1", "")));
			// An empty byte array is a file part with no file chosen, which fails the required
			// Object question.
			Assert.Contains("<li>Required: Your Object</li>", errors(with("question_Object_1", new byte[0])));
			// Nick was added without obl, so an empty answer passes and the save redirects to
			// /profile.
			Assert.Equal("/profile", errors(with("question_Text_2", "")));
		}
	}

	[Fact]
	public void ANewQuestionNeverGetsTheIdAndAnswersOfADeletedOne()
	{
		int port;
		using (var t = Start(out port))
		{
			Post(port, "admin", "/profile/management/category/action", "cmd=add&name=About&desc=d&access=&noaccess=&sysop=&priority=1");
			Post(port, "admin", "/profile/management/question/action", "cmd=add&question=Nick&subc=&quesType=Text&min=0&max=20");
			Get(port, "admin", "/profile/management/question/action?cmd=sendto&cid=1&quesType=Text&id=1");
			Assert.Equal("/profile", Location(PostParts(port, "bob", "/profile/fill/update", "id", "1", "question_Text_1", "Bobby")));
			Get(port, "admin", "/profile/management/question/action?cmd=remove&quesType=Text&id=1");

			// Nick had Text id 1 and was removed; Town gets id 2, so Bob's old answer "Bobby"
			// cannot show up under it.
			Post(port, "admin", "/profile/management/question/action", "cmd=add&question=Town&subc=&quesType=Text&min=0&max=20");
			Get(port, "admin", "/profile/management/question/action?cmd=sendto&cid=1&quesType=Text&id=2");
			string form = Get(port, "bob", "/profile/fill?id=1");
			Assert.Contains("name=\"question_Text_2\"", form);
			Assert.DoesNotContain("Bobby", form);
		}
	}

	[Fact]
	public void SearchMatchesTheSearchableAnswers()
	{
		int port;
		using (var t = Start(out port))
		{
			SetUp(port);
			PostParts(port, "bob", "/profile/fill/update", BobsAnswers());
			Func<string, string, string> find = (item, value) => Get(port, "carol", "/profile/find?item=" + item + "&value=" + value);
			// Text search matches a part of the answer regardless of case: "OBB" finds Bobby.
			Assert.Contains("<td>Bobby</td>", find("question_Text_1", "OBB"));
			Assert.DoesNotContain("<td>Bobby</td>", find("question_Text_1", "alice"));
			// List search matches only checked items: Music was checked, Golf was not.
			Assert.Contains("<td>Music</td>", find("question_List_2", "mus"));
			Assert.DoesNotContain("<td>Golf</td>", find("question_List_2", "golf"));
			// YesNo searches match the shown word, and Bob answered No.
			Assert.Contains("<td>No</td>", find("question_YesNo_1", "no"));
			Assert.DoesNotContain("userid=bob", find("question_YesNo_1", "yes"));
			// "4" finds 42; an empty search value redirects to /profile.
			Assert.Contains("<td>42</td>", find("question_Number_1", "4"));
			Assert.Contains("Location: /profile\r", find("question_Number_1", ""));
		}
	}

	[Fact]
	public void AccessKeysGuardTheCategoriesAndTheAdminPages()
	{
		int port;
		using (var t = Start(out port))
		{
			SetUp(port);
			// Club (id 2) needs the VIP key, and Open (id 3) refuses the BANNED key; Text 1 is
			// also linked to Club.
			Post(port, "admin", "/profile/management/category/action", "cmd=add&name=Club&desc=Members&access=VIP&noaccess=&sysop=&priority=0");
			Post(port, "admin", "/profile/management/category/action", "cmd=add&name=Open&desc=All&access=&noaccess=BANNED&sysop=&priority=0");
			Get(port, "admin", "/profile/management/question/action?cmd=sendto&cid=2&quesType=Text&id=1");

			string bob = Get(port, "bob", "/profile"), carol = Get(port, "carol", "/profile");
			Assert.Contains("fill?id=2\">Club", bob);
			Assert.Contains("fill?id=3\">Open", bob);
			// carol has BANNED but not VIP, so she sees neither category, while bob, who has VIP,
			// sees both.
			Assert.DoesNotContain("fill?id=2\"", carol);
			Assert.DoesNotContain("fill?id=3\"", carol);
			Assert.Contains("class=\"sysop-false\"", bob);
			Assert.StartsWith("HTTP/1.1 200", Get(port, "bob", "/profile/fill?id=2"));
			Assert.StartsWith("HTTP/1.1 403", Get(port, "carol", "/profile/fill?id=2"));
			Assert.StartsWith("HTTP/1.1 403", Get(port, "carol", "/profile/fill?id=3"));
			Assert.StartsWith("HTTP/1.1 200", Get(port, "carol", "/profile/fill?id=1"));

			// A refused save stores nothing.
			Assert.StartsWith("HTTP/1.1 403", PostParts(port, "carol", "/profile/fill/update", "id", "2", "question_Text_1", "Caro"));
			Assert.DoesNotContain("userid=carol", Get(port, "bob", "/profile/find?item=question_Text_1&value=caro"));

			// A request without credentials gets 401; a signed-in user without MASTER gets 403 on
			// every admin page and action.
			Assert.StartsWith("HTTP/1.1 401", Get(port, null, "/profile"));
			foreach (string page in new[] { "/profile/management/category/list", "/profile/management/category/add", "/profile/management/category/edit?id=1",
				"/profile/management/question/list", "/profile/management/question/add?type=Text", "/profile/management/question/edit?type=Text&id=1",
				"/profile/management/question/list/items?id=1", "/profile/management/question/sendto?type=Text&id=1&to=category",
				"/profile/management/question/action?cmd=remove&quesType=Text&id=1", "/profile/management/category/action?cmd=remove&id=2" })
				Assert.StartsWith("HTTP/1.1 403", Get(port, "bob", page));
			// Anonymous removal is refused too, and both categories still exist afterwards.
			Assert.StartsWith("HTTP/1.1 401", Get(port, null, "/profile/management/category/action?cmd=remove&id=3"));
			Assert.Contains("<td>Club</td>", Get(port, "admin", "/profile/management/category/list"));
			Assert.Contains("<td>Open</td>", Get(port, "admin", "/profile/management/category/list"));
			// A page written into WebHome must not be served through a type value with ..\
			// segments.
			Directory.CreateDirectory(Path.Combine(t.DomainPath("example.com"), "WebHome"));
			File.WriteAllText(Path.Combine(t.DomainPath("example.com"), "WebHome", "home.htm"), "home page");
			Assert.DoesNotContain("home page", Get(port, "admin", "/profile/management/question/add?type=..%5C..%5C..%5C..%5C..%5CWebHome%5Chome"));
			// bob may not make the Object question searchable, the search list stays without it,
			// and Text 1 is still linked to category 1 after bob's refused remove.
			Assert.StartsWith("HTTP/1.1 403", Get(port, "bob", "/profile/management/question/sendto?type=Object&id=1&to=find&value=x"));
			Assert.DoesNotContain("Object 1", Get(port, "admin", "/profile/management/search/list"));
			Assert.Contains("<td>Your Text</td>", Get(port, "admin", "/profile/management/category/question/list?id=1"));
		}
	}
}
