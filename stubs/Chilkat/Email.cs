// Stand-in for Chilkat's mail component (Email): one message, its MIME handed to MimeKit.
namespace Chilkat
{
	using System;
	using System.Linq;
	using MimeKit;

	public class Email
	{
		internal readonly MimeMessage Message;
		public string FromName = "";
		public string FromAddress = "";
		public string Uidl = "";

		public Email() : this(new MimeMessage(), "")
		{
		}

		internal Email(MimeMessage message, string uidl)
		{
			Message = message;
			Uidl = uidl;
			MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
			if (from != null)
			{
				FromName = from.Name ?? "";
				FromAddress = from.Address ?? "";
			}
		}

		public string Subject
		{
			get { return Message.Subject ?? ""; }
			set { Message.Subject = value; }
		}

		public DateTime LocalDate
		{
			get { return Message.Date.LocalDateTime; }
		}

		// The HTML body where there is one, else the plain text.
		public string Body
		{
			get { return Message.HtmlBody ?? GetPlainTextBody(); }
			set { Message.Body = new TextPart("plain") { Text = value }; }
		}

		public string GetPlainTextBody()
		{
			return Message.TextBody ?? "";
		}

		public Email CreateReply()
		{
			Email reply = new Email();
			reply.Subject = "RE: " + Subject;
			reply.AddMultipleTo(FromAddress);
			reply.Body = GetPlainTextBody();
			return reply;
		}

		public void ClearTo() { Message.To.Clear(); }
		public void ClearCC() { Message.Cc.Clear(); }
		public void ClearBcc() { Message.Bcc.Clear(); }

		// Each takes a comma-separated list of addresses; an empty list adds nobody.
		public void AddMultipleTo(string addresses) { Add(Message.To, addresses); }
		public void AddMultipleCC(string addresses) { Add(Message.Cc, addresses); }
		public void AddMultipleBcc(string addresses) { Add(Message.Bcc, addresses); }

		private static void Add(InternetAddressList list, string addresses)
		{
			if (addresses.Trim() != "")
				list.AddRange(InternetAddressList.Parse(addresses));
		}
	}
}
