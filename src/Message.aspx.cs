/*
 * Shows one message, fetched by the uidl query value, as HTML in Label1 after the pw security
 * check. The header links to compose.aspx with the UIDL, a reply subject and the sender's address,
 * so that page opens prefilled for a reply. Unless show=all is given, the body is cut to
 * TRUNCATED_MESSAGE_LENGTH characters and a "Full message" link is added.
 */
namespace EvviTia.MobileEmail.Web
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Configuration;
	using Chilkat;

	/// <summary>
	///		Summary description for message.
	/// </summary>
	public class message : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
		private MailMan mailMan;
		private const int TRUNCATED_MESSAGE_LENGTH = 1000;

		private void Page_Load(object sender, System.EventArgs e)
		{
			bool truncated = false;

			string uidl = Request.QueryString["uidl"];
			string pw = Request.QueryString["pw"];
						
			if (!Security.SecurityCheck(pw, Page.Request.ServerVariables["REMOTE_ADDR"]))
				Response.End();

			mailMan = new MailMan();
			
			mailMan.UnlockComponent("CHILKAT_UNLOCK_CODE");

			mailMan.MailHost = ConfigurationSettings.AppSettings["PopServer"];
			mailMan.PopUsername = ConfigurationSettings.AppSettings["PopUsername"];
			mailMan.PopPassword = ConfigurationSettings.AppSettings["PopPassword"];

			Email email = mailMan.FetchEmail(Request.QueryString["uidl"]);

			string rephrasedSubject;
			// Subjects already starting with "re:" are kept as they are. A "fw:" prefix is
			// swapped, so "FW: Lunch" becomes "RE: Lunch", and anything else gets "RE: " in front.
			if (email.Subject.ToLower().StartsWith("re:"))
				rephrasedSubject = email.Subject;
			else if (email.Subject.ToLower().StartsWith("fw:"))
				rephrasedSubject = "RE:" + email.Subject.Substring(3);
			else
				rephrasedSubject = "RE: " + email.Subject;

			string replyLink = string.Format("compose.aspx?pw={0}&re={1}&subject={2}&to={3}", Server.UrlEncode(pw), Server.UrlEncode(uidl), Server.UrlEncode(rephrasedSubject), Server.UrlEncode(email.FromAddress));

			Label1.Text = string.Format("{0}<br><i><a href=\"{4}\">{1} ({2})</a></i><br><b>{3}</b><hr>", email.LocalDate, Server.HtmlEncode(email.FromName), Server.HtmlEncode(email.FromAddress), Server.HtmlEncode(email.Subject), replyLink);

			string body = email.Body;
			// Mail without a literal "<body>" tag, in any case, is treated as plain text: it is
			// encoded and its newlines become <br>. Otherwise the HTML goes through the sanitizer.
			if(body.ToLower().IndexOf("<body>") == -1)
				body = Server.HtmlEncode(body).Replace("\n", "<br>");
			else
				body = new Ganss.Xss.HtmlSanitizer().Sanitize(body);
			// The limit is counted on the encoded or sanitized text, so it applies to the HTML
			// that will be emitted.
			if(Request.QueryString["show"] != "all" && body.Length > TRUNCATED_MESSAGE_LENGTH)
			{
				body = body.Substring(0, TRUNCATED_MESSAGE_LENGTH);
				truncated = true;
			}
			Label1.Text += body;
			
			if(truncated)
				Label1.Text += string.Format("<br><br><a href=\"message.aspx?uidl={0}&show=all&pw={1}\">Full message</a>", uidl, Server.UrlEncode(pw));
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
