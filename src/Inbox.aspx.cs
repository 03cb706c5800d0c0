/*
 * Lists one page of message headers from the POP mailbox as HTML in Label1, newest first.
 * Page_Load checks the pw query value and counts the mailbox. It then fetches headers for a window
 * of at most FetchBatchSize messages ending at startAt, drops blocked ones and lists up to
 * MessagesPerPage of the rest. A "<<" link carries the next index down, so the following page
 * continues with older messages.
 */
namespace EvviTia.MobileEmail.Web
{
	using System;
	using System.Configuration;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Chilkat;

	/// <summary>
	/// Summary description for Inbox.
	/// </summary>
	public class Inbox : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
        private MailMan mailMan;
		/// <summary>
		/// Both limits are parsed from configuration whenever the page object is created; a missing
		/// or non-numeric value makes int.Parse throw.
		/// </summary>
		private int FETCH_BATCH_SIZE = int.Parse(ConfigurationSettings.AppSettings["FetchBatchSize"]);
		private int MESSAGES_PER_PAGE = int.Parse(ConfigurationSettings.AppSettings["MessagesPerPage"]);

		private void Page_Load(object sender, System.EventArgs e)
		{
			int numEmails;
			int startAt;

			string pw = Request.QueryString["pw"];
			// Security check
			if (!Security.SecurityCheck(pw, Page.Request.ServerVariables["REMOTE_ADDR"]))
				Response.End();

			mailMan = new MailMan();
			
			mailMan.UnlockComponent("CHILKAT_UNLOCK_CODE");

			mailMan.MailHost = ConfigurationSettings.AppSettings["PopServer"];
			mailMan.PopUsername = ConfigurationSettings.AppSettings["PopUsername"];
			mailMan.PopPassword = ConfigurationSettings.AppSettings["PopPassword"];

			numEmails = mailMan.CheckMail();

			// Work out which page we are looking at
			if (Request.QueryString["startAt"] == null)
				startAt = numEmails - 1;
			else
				startAt = System.Int32.Parse(Request.QueryString["startAt"]);
			
			// startAt is a zero-based message index that defaults to the newest, numEmails - 1.
			// With 50 messages and a batch of 20, startAt is 49 and the window is 30..49; the
			// start is clamped at 0.
			int fetchStartIndex = startAt - FETCH_BATCH_SIZE + 1;
			if(fetchStartIndex < 0)
				fetchStartIndex = 0;

			EmailBundle emails = mailMan.GetHeaders(0, fetchStartIndex, startAt);
			// The loop reads position startAt - i of this date-sorted bundle as it counts i down
			// from startAt.
			emails.SortByDate(false);

			string blockedAddresses = ConfigurationSettings.AppSettings["BlockedFromAddresses"];
			string blockedSubjects = ConfigurationSettings.AppSettings["BlockedSubjects"];
			StringBuilder stringBuilder = new StringBuilder();
			int msgsListed = 0;
			int ignored = 0;
			int i = startAt;
			for(; (i >= fetchStartIndex && msgsListed < MESSAGES_PER_PAGE); i--)
			{                       
				Email email = emails.GetEmail(startAt - i);

				string fromName = email.FromName;
				if (fromName == string.Empty)
					fromName = email.FromAddress;
				if (fromName.Length > 20)
					fromName = fromName.Substring(0, 20) + "...";

				string subject = email.Subject;
				if (subject.Length > 20)
					subject = subject.Substring(0, 20) + "...";
				if (subject == string.Empty)
					subject = "(No subject)";

				// A message is skipped only when both patterns match. An empty pattern matches
				// anything, so with one setting empty the other alone decides. Skipped messages
				// are counted but take no page slot.
				if ((blockedAddresses != "" || blockedSubjects != "") && Regex.IsMatch(email.FromAddress, blockedAddresses) && Regex.IsMatch(email.Subject, blockedSubjects))
				{
					ignored = ignored + 1;
					continue;
				}

				stringBuilder.Append(string.Format("{0}<br><i>{1}</i><br><a href=\"message.aspx?uidl={2}&pw={3}\">{4}</a><br><br>", email.LocalDate, Server.HtmlEncode(fromName), email.Uidl, Server.UrlEncode(pw), Server.HtmlEncode(subject)));
				msgsListed++;
			}

            Label1.Text = string.Format("<b>{0} messages</b> <a href=\"compose.aspx?pw={1}\">[New]</a><br>", numEmails, Server.UrlEncode(pw));
			if (ignored > 0)
				Label1.Text += string.Format("({0} ignored)<br>", ignored);
			Label1.Text += "<br>";
			Label1.Text += stringBuilder.ToString();
			// i is the first index not shown: startAt 49 with ten listed and none skipped leaves
			// 39. When the window ran out, i is fetchStartIndex - 1, and -1 means there is no
			// older page.
			if (i >= 0)
				Label1.Text += string.Format("<a href=\"inbox.aspx?startAt={0}&pw={1}\">&lt;&lt;</a>", i, Server.UrlEncode(pw));
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
