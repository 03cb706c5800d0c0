using System;
using System.Configuration;

namespace EvviTia.MobileEmail.Web
{
	/// <summary>
	/// Summary description for Security.
	/// </summary>
	public class Security
	{
		#region Constructors

		public Security()
		{
		}
		
		#endregion

		#region Static methods
		
		public static bool SecurityCheck(string enteredPassword, string address)
		{
			// Check password if one has been set
			string password = ConfigurationSettings.AppSettings["Password"];
			// An empty Password setting turns the password check off; otherwise the query-string
			// value must match exactly.
			if(password != "" && enteredPassword != password)
				return false;

			// Check client if one has been set
			if (ConfigurationSettings.AppSettings["Clients"] == "")
				return true;

			// Clients is a semicolon-separated list of host names or domain suffixes.
			string[] allowedClients = ConfigurationSettings.AppSettings["Clients"].Split(';');
			bool allowed = false;
			string client = System.Net.Dns.Resolve(address).HostName;
			// A reverse name can be forged: it counts only if it leads back to the caller's address
			if (Array.IndexOf(System.Net.Dns.Resolve(client).AddressList, System.Net.IPAddress.Parse(address)) < 0)
				return false;
			// The leading dot limits suffix matches to whole labels: with corp.test listed,
			// a.corp.test passes but xcorp.test does not.
			foreach(string allowedClient in allowedClients)
				if(client == allowedClient || client.EndsWith("." + allowedClient))
					allowed = true;
			return allowed;
		}
		#endregion
	}
}
