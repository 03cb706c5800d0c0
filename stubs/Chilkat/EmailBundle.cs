// Stand-in for Chilkat's mail component (EmailBundle): a list of messages.
namespace Chilkat
{
	using System.Collections.Generic;
	using System.Linq;

	public class EmailBundle
	{
		internal List<Email> Emails = new List<Email>();

		public Email GetEmail(int index)
		{
			return Emails[index];
		}

		// Orders by each message's Date; equal dates keep their order.
		public void SortByDate(bool ascending)
		{
			Emails = ascending ? Emails.OrderBy(e => e.Message.Date).ToList() : Emails.OrderByDescending(e => e.Message.Date).ToList();
		}
	}
}
