using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The running site (start.sh) and its local mailboxes, as set in src/Web.config and start.sh.
static class Site
{
	public const string Password = "secret";
	public static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/") };
	static DateTimeOffset clock;

	public static string Get(string path) => Http.GetStringAsync(path).Result;

	static readonly string Config = Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config");

	// Runs the test with the settings (key, value, key, value ...) changed in src/Web.config, then puts the file back.
	// The site restarts on each change; a request sent while it does may hang, so each change is given time.
	public static void WithSettings(string[] settings, Action test)
	{
		string original = File.ReadAllText(Config), changed = original;
		for (int i = 0; i < settings.Length; i += 2)
			changed = Regex.Replace(changed, $"key=\"{settings[i]}\" value=\"[^\"]*\"", $"key=\"{settings[i]}\" value=\"{settings[i + 1]}\"");
		try { Write(changed); test(); }
		finally { Write(original); }
	}

	static void Write(string config)
	{
		File.WriteAllText(Config, config);
		Thread.Sleep(5000);
	}

	public static string Unique() => "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

	// Sends a message to the reader's mailbox over SMTP, each dated a second after the one before, and waits until it is there.
	public static DateTimeOffset Deliver(string from, string subject, string body, string format = "plain")
	{
		while (DateTimeOffset.Now.ToUnixTimeSeconds() <= clock.ToUnixTimeSeconds())
			Thread.Sleep(100);
		clock = DateTimeOffset.Now;
		var message = new MimeMessage { Subject = subject, Date = clock, Body = new TextPart(format) { Text = body } };
		message.From.Add(MailboxAddress.Parse(from));
		message.To.Add(MailboxAddress.Parse("mobile@localhost"));
		using (var smtp = new SmtpClient())
		{
			smtp.Connect("localhost", 25, SecureSocketOptions.None);
			smtp.Send(message);
			smtp.Disconnect(true);
		}
		Arrived("mobile", subject);
		return clock;
	}

	static Pop3Client Open(string user)
	{
		var pop = new Pop3Client();
		pop.Connect("localhost", 110, SecureSocketOptions.None);
		pop.Authenticate(user, user + "pass");
		return pop;
	}

	public static int Count(string user)
	{
		using (var pop = Open(user))
			return pop.Count;
	}

	// Waits for the message with that subject among the newest of a local mailbox.
	public static MimeMessage Arrived(string user, string subject)
	{
		for (int tries = 0; tries < 100; tries++, Thread.Sleep(200))
			using (var pop = Open(user))
				for (int i = pop.Count - 1; i >= Math.Max(0, pop.Count - 10); i--)
					if (pop.GetMessageHeaders(i)["Subject"] == subject)
						return pop.GetMessage(i);
		throw new TimeoutException(subject + " never reached " + user);
	}

	// The UIDL in the inbox page's link to the message with that subject.
	public static string Uidl(string subject) =>
		Regex.Match(Get("inbox.aspx?pw=" + Password), "message.aspx\\?uidl=([^&]+)&pw=" + Password + "\">" + subject).Groups[1].Value;
}
