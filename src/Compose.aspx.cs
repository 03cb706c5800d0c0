/*
 * Lets the user write and send a message, either new or as a reply to a stored one. Page_Load
 * gates every request with Security.SecurityCheck on the pw query value. On the first request it
 * prefills the reply UIDL, subject and recipient from the query string that message.aspx builds.
 * send_Click builds the mail client from configuration, assembles the body, recipients and sender,
 * sends over SMTP, then redirects to the inbox with the same pw.
 */
namespace EvviTia.MobileEmail.Web
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Chilkat;

	/// <summary>
	/// Summary description for compose.
	/// </summary>
	public class compose : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox TextBox2;
		protected System.Web.UI.WebControls.TextBox TextBox3;
		protected System.Web.UI.WebControls.TextBox TextBox4;
		protected System.Web.UI.WebControls.TextBox to;
		protected System.Web.UI.WebControls.TextBox cc;
		protected System.Web.UI.WebControls.TextBox bcc;
		protected System.Web.UI.WebControls.TextBox re;
		protected System.Web.UI.WebControls.TextBox subject;
		protected System.Web.UI.WebControls.TextBox body;
		protected System.Web.UI.WebControls.Button send;
		protected System.Web.UI.WebControls.TextBox TextBox5;

		private void Page_Load(object sender, System.EventArgs e)
		{
			string pw = Request.QueryString["pw"];
			if(!Security.SecurityCheck(pw, Page.Request.ServerVariables["REMOTE_ADDR"]))
				Response.End();

			// Only on the first request, so a postback keeps what the user typed instead of
			// resetting the fields to the query values.
			if(!Page.IsPostBack)
			{
				if(Request.QueryString["re"] != null)
					re.Text = Request.QueryString["re"];
				if(Request.QueryString["subject"] != null)
					subject.Text = Request.QueryString["subject"];
				if(Request.QueryString["to"] != null)
					to.Text = Request.QueryString["to"];
			}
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
			this.send.Click += new System.EventHandler(this.send_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void send_Click(object sender, System.EventArgs e)
		{
			MailMan mailMan = new MailMan();

			mailMan.UnlockComponent("CHILKAT_UNLOCK_CODE");

			// The POP settings are used here only to fetch the replied-to message by its UIDL; the
			// SMTP settings below do the sending.
			mailMan.MailHost = ConfigurationSettings.AppSettings["PopServer"];
			mailMan.PopUsername = ConfigurationSettings.AppSettings["PopUsername"];
			mailMan.PopPassword = ConfigurationSettings.AppSettings["PopPassword"];

			mailMan.SmtpHost = ConfigurationSettings.AppSettings["SmtpServer"];
			mailMan.SmtpUsername = ConfigurationSettings.AppSettings["SmtpUsername"];
			mailMan.SmtpPassword = ConfigurationSettings.AppSettings["SmtpPassword"];


            // The signature file is optional: when it is absent the body goes out without one. Its
            // text is appended directly after the body with no separator.
            string sig = "";
			if (System.IO.File.Exists(Server.MapPath("signature.txt")))
			{
				using (StreamReader sr = new StreamReader(Server.MapPath("signature.txt")))
				{
					sig = sr.ReadToEnd();
					sr.Close();
				}
			}

			Email email = new Email();
			if (re.Text != string.Empty)
			{
				// re holds a UIDL, and the quoted reply text follows after a blank line: body "Hi"
				// with signature "-- Me" gives "Hi-- Me\n\n" followed by the quote.
				Email repliedToEmail = mailMan.FetchEmail(re.Text);
				email.Body = string.Format("{0}{1}\n\n{2}", body.Text, sig, repliedToEmail.CreateReply().GetPlainTextBody());
			}
			else
				email.Body = string.Format("{0}{1}", body.Text, sig);

			email.FromAddress = ConfigurationSettings.AppSettings["FromAddress"];
			email.FromName = ConfigurationSettings.AppSettings["FromName"];
			
			email.ClearTo();
			email.AddMultipleTo(to.Text);
			
			email.ClearCC();
			email.AddMultipleCC(cc.Text);

			email.ClearBcc();
			email.AddMultipleBcc(bcc.Text);
			// The configured PersistentBcc list is added on top of whatever the user entered in
			// bcc.
			if (ConfigurationSettings.AppSettings["PersistentBcc"] != string.Empty)
				email.AddMultipleBcc(ConfigurationSettings.AppSettings["PersistentBcc"]);

			email.Subject = subject.Text;

			mailMan.SendEmail(email);

			// pw is passed on so the inbox's own security check accepts the redirected request.
			Response.Redirect("inbox.aspx?pw=" + Server.UrlEncode(Request.QueryString["pw"]));
		}
	}
}
