// Stand-in for Chilkat's mail component (MailMan): POP3 and SMTP handed to MailKit.
namespace Chilkat
{
	using MailKit.Net.Pop3;
	using MailKit.Net.Smtp;
	using MailKit.Security;
	using MimeKit;

	public class MailMan
	{
		public string MailHost;
		public string PopUsername;
		public string PopPassword;
		public string SmtpHost;
		public string SmtpUsername;
		public string SmtpPassword;

		// Holds no licence and makes no key: unlocks nothing.
		public bool UnlockComponent(string unlockCode)
		{
			return false;
		}

		private Pop3Client OpenPop()
		{
			Pop3Client pop = new Pop3Client();
			pop.Connect(MailHost, 110, SecureSocketOptions.None);
			pop.Authenticate(PopUsername, PopPassword);
			return pop;
		}

		public int CheckMail()
		{
			using (Pop3Client pop = OpenPop())
				return pop.Count;
		}

		// Headers of the messages fromIndex..toIndex, both included, counted from 0.
		public EmailBundle GetHeaders(int numBodyLines, int fromIndex, int toIndex)
		{
			// numBodyLines is ignored: only headers come back, with no body lines as in Chilkat.
			EmailBundle bundle = new EmailBundle();
			using (Pop3Client pop = OpenPop())
				for (int i = fromIndex; i <= toIndex; i++)
					bundle.Emails.Add(new Email(new MimeMessage(pop.GetMessageHeaders(i)), pop.GetMessageUid(i)));
			return bundle;
		}

		public Email FetchEmail(string uidl)
		{
			using (Pop3Client pop = OpenPop())
			{
				int index = pop.GetMessageUids().IndexOf(uidl);
				return index < 0 ? null : new Email(pop.GetMessage(index), uidl);
			}
		}

		public bool SendEmail(Email email)
		{
			MimeMessage message = email.Message;
			message.From.Clear();
			message.From.Add(new MailboxAddress(email.FromName, email.FromAddress));
			using (SmtpClient smtp = new SmtpClient())
			{
				smtp.Connect(SmtpHost, 25, SecureSocketOptions.None);
				if (!string.IsNullOrEmpty(SmtpUsername))
					smtp.Authenticate(SmtpUsername, SmtpPassword);
				smtp.Send(message);
				smtp.Disconnect(true);
			}
			// Always true here; a failed connect or send throws from MailKit, where Chilkat's
			// SendEmail returns false.
			return true;
		}
	}
}
