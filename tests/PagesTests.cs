/*
 * Drives the running site over HTTP and checks its HTML text. Each test delivers mail into the
 * reader's mailbox with Site.Deliver, fetches inbox, message or compose pages with Site.Get, and
 * reads UIDLs back out of inbox links with Site.Uidl. Subjects come from Site.Unique, so messages
 * left in the shared mailbox by earlier runs do not match, and the assertions look only for their
 * own subjects. Sent mail is checked by polling the recipient's POP3 box with Site.Arrived, and
 * tests that need other settings wrap their requests in Site.WithSettings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;
using static Site;

public class PagesTests
{
	[Fact]
	public void ClientPageShowsCallersHostName()
	{
		Assert.Contains("<span id=\"Label1\">localhost</span>", Get("client.aspx"));
	}

	[Fact]
	public void InboxListsNewestFirst()
	{
		string older = Unique(), newer = Unique();
		// Deliver spaces messages at least a second apart, so the newer one has the later Date;
		// the returned date is matched to the older entry by minutes and seconds.
		DateTimeOffset date = Deliver("plain@localhost", older, "one");
		Deliver("Named Sender <named@localhost>", newer, "two");
		string page = Get("inbox.aspx?pw=" + Password);

		Assert.StartsWith($"<html><body><span id=\"Label1\"><b>{Count("mobile")} messages</b> <a href=\"compose.aspx?pw={Password}\">[New]</a><br><br>", page);
		Assert.Contains($"<br><i>Named Sender</i><br><a href=\"message.aspx?uidl={Uidl(newer)}&pw={Password}\">{newer}</a>", page);
		// Matches is used because the older message's UIDL is not looked up; the question mark is
		// escaped for the pattern.
		Assert.Matches($":{date.LocalDateTime:mm:ss}<br><i>plain@localhost</i><br><a href=\"message.aspx\\?uidl=[^&]+&pw={Password}\">{older}</a>", page);
		Assert.True(page.IndexOf(newer) < page.IndexOf(older));
	}

	[Fact]
	public void InboxShortensAndSkipsBlockedMail()
	{
		string tag = Unique();
		Deliver("Bounce " + tag + " <MAILER-DAEMON@localhost>", "Undelivered Mail Returned", "bounce");
		// Same subject as the bounce but a different sender; the test expects it to stay listed.
		Deliver("Notice " + tag + " <notice@localhost>", "Undelivered Mail Returned", "not a bounce");
		// The 33-character name is cut to its first 20 characters, "Sender with a long n", plus
		// "...".
		Deliver("Sender with a long name " + tag + " <long@localhost>", "", "no subject");
		Deliver("short@localhost", tag + " and a subject over twenty characters", "long subject");
		string page = Get("inbox.aspx?pw=" + Password);

		// The 9-character tag plus " and a subj" is exactly 20 characters before the "...".
		Assert.Contains($">{tag} and a subj...</a>", page);
		Assert.Contains("<i>Sender with a long n...</i><br><a href=\"message.aspx?uidl=", page);
		Assert.Matches("\">\\(No subject\\)</a>", page);
		Assert.Contains("Notice " + tag, page);
		Assert.DoesNotContain("Bounce " + tag, page);
		// Any number from 1 upward is accepted, since bounces from earlier runs may still sit in
		// the mailbox.
		Assert.Matches("</a><br>\\([1-9]\\d* ignored\\)<br><br>", page);

		// With neither pattern set, nothing is ignored
		WithSettings(new[] { "BlockedFromAddresses", "", "BlockedSubjects", "" }, () =>
		{
			string all = Get("inbox.aspx?pw=" + Password);
			Assert.Contains("Bounce " + tag, all);
			Assert.DoesNotContain("ignored", all);
		});
	}

	[Fact]
	public void InboxPagesBackToOlderMail()
	{
		var subjects = new List<string>();
		// Eleven messages: the first page holds the newest ten, so subjects[0] only shows after
		// following the back link.
		for (int i = 0; i <= 10; i++)
		{
			subjects.Add(Unique());
			Deliver("pager@localhost", subjects[i], "page");
		}
		string page = Get("inbox.aspx?pw=" + Password);
		for (int i = 10; i >= 1; i--)
			Assert.Contains(subjects[i], page);
		Assert.DoesNotContain(subjects[0], page);

		string back = Regex.Match(page, $"<a href=\"(inbox.aspx\\?startAt=\\d+&pw={Password})\">&lt;&lt;</a>").Groups[1].Value;
		string older = Get(back);
		Assert.Contains($"\">{subjects[0]}</a>", older);
		Assert.DoesNotContain(subjects[1], older);
	}

	[Fact]
	public void WrongPasswordOrClientGivesEmptyPage()
	{
		// GetStringAsync throws on a failure status, so the site must answer with success and an
		// empty body.
		Assert.Equal("", Get("inbox.aspx?pw=wrong"));
		// The caller's name, localhost, merely holds the allowed client
		WithSettings(new[] { "Clients", "local" }, () => Assert.Equal("", Get("inbox.aspx?pw=" + Password)));
	}

	[Fact]
	public void MessagePageShowsMessageWithReplyLink()
	{
		string subject = Unique();
		// The newline should become <br> and the HTML characters should be encoded in the shown
		// body.
		DateTimeOffset date = Deliver("Some One <some.one@localhost>", subject, "first line\n<b>&</b>");
		string uidl = Uidl(subject);
		string page = Get($"message.aspx?uidl={uidl}&pw={Password}");

		// The reply link URL-encodes "RE: " as "RE%3a+" and "@" as "%40".
		Assert.Contains($":{date.LocalDateTime:mm:ss}<br><i><a href=\"compose.aspx?pw={Password}&re={uidl}&subject=RE%3a+{subject}&to=some.one%40localhost\">Some One (some.one@localhost)</a></i><br><b>{subject}</b><hr>first line<br>&lt;b&gt;&amp;&lt;/b&gt;", page);
	}

	[Fact]
	public void MessagePageShortensKeepsReAndShowsHtml()
	{
		string longOne = Unique(), answered = Unique(), html = Unique();
		Deliver("long@localhost", longOne, new string('a', 1500));
		Deliver("re@localhost", "Re: " + answered, "answer");
		// Sent as text/html; the page should keep the paragraph and drop the script.
		Deliver("html@localhost", html, $"<html><body><p>{html}</p><script>alert(1)</script></body></html>", "html");

		string uidl = Uidl(longOne);
		string page = Get($"message.aspx?uidl={uidl}&pw={Password}");
		Assert.Contains($"<hr>{new string('a', 1000)}<br><br><a href=\"message.aspx?uidl={uidl}&show=all&pw={Password}\">Full message</a>", page);
		Assert.DoesNotContain(new string('a', 1001), page);
		Assert.Contains(new string('a', 1500), Get($"message.aspx?uidl={uidl}&show=all&pw={Password}"));

		// A subject already starting with "Re: " is expected to keep it, not gain a second prefix.
		Assert.Contains($"&subject=Re%3a+{answered}&", Get($"message.aspx?uidl={Uidl("Re: " + answered)}&pw={Password}"));
		string shown = Get($"message.aspx?uidl={Uidl(html)}&pw={Password}");
		Assert.Contains($"<p>{html}</p>", shown);
		Assert.DoesNotContain("<script>", shown);
	}

	// Fills the compose form as a browser would and presses Send.
	static HttpResponseMessage Send(string query, string body, string cc = "")
	{
		string page = Get("compose.aspx?pw=" + Password + query);
		var form = new Dictionary<string, string> { ["body"] = body, ["cc"] = cc, ["bcc"] = "", ["send"] = "Send" };
		// The name may come before or after the value, so one of groups 1 and 3 is empty and
		// joining them gives the name.
		foreach (Match input in Regex.Matches(page, "<input type=\"(?:hidden|text)\"(?: name=\"([^\"]+)\")?(?: id=\"[^\"]+\")? value=\"([^\"]*)\"(?: name=\"([^\"]+)\")?"))
			form[input.Groups[1].Value + input.Groups[3].Value] = WebUtility.HtmlDecode(input.Groups[2].Value);
		return Http.PostAsync("compose.aspx?pw=" + Password + query, new FormUrlEncodedContent(form)).Result;
	}

	[Fact]
	public void ComposePrefillsAndSends()
	{
		string subject = Unique();
		string page = Get($"compose.aspx?pw={Password}&subject={subject}&to=mobile@localhost");
		Assert.Contains($"value=\"{subject}\" name=\"subject\"", page);
		Assert.Contains("value=\"mobile@localhost\" name=\"to\"", page);

		HttpResponseMessage response = Send($"&subject={subject}&to=mobile@localhost", "Typed text");
		// Site's client does not follow redirects, so the 302 status and its Location can be read.
		Assert.Equal(HttpStatusCode.Found, response.StatusCode);
		Assert.EndsWith("inbox.aspx?pw=" + Password, response.Headers.Location.ToString());

		var sent = Arrived("mobile", subject);
		Assert.Equal("Typed text", sent.TextBody.Trim());
		Assert.Equal("\"Mobile\" <mobile@localhost>", sent.From.ToString());
	}

	[Fact]
	public void ComposeRepliesWithAnsweredTextAndCopies()
	{
		string original = Unique(), reply = Unique();
		Deliver("asker@localhost", original, "The question");
		Send($"&re={Uidl(original)}&subject={reply}&to=mobile@localhost", "The answer", "copy@localhost");

		// \r?\n accepts either line ending between the typed text, the blank line and the answered
		// text.
		Assert.Matches("^The answer\r?\n\r?\nThe question", Arrived("copy", reply).TextBody);
		Arrived("mobile", reply);
	}
}
