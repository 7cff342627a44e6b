/*
 * Fetches an account's SIP settings from a web service and reports whether that worked through
 * OnDelegateAccess. GetAccess copies the proxy properties into its MobileRequest, builds an HTTPS
 * URL from Web_url and the escaped credentials, and sends it. The reply arrives later, on the
 * request's worker thread, in request_OnRequestComplite. That handler fills the Sip_ properties
 * from a Root/BaseSettings section or, failing that, takes an error reason from Root/Errors.
 */
using System;
using Phone.Net;
using static Phone.Net.Logger;
using System.Xml;

namespace RemoteAccess
{
	public class UserAccess
	{
		public string Web_login{get;set;}
		public string Web_password { get; set; }
		public string Web_url { get; set; }

		public string Sip_DisplayName { get; set; }
		public string Sip_login { get; set; }
		public string Sip_user_id { get; set; }
		public string Sip_password { get; set; }
		public string Sip_proxy_address { get; set; }
		public string Sip_proxy_port { get; set; }
		public string Sip_Domain { get; set; }

		public bool enableProxy { get; set; }
		public bool enableProxyAutorization { get; set; }
		public string proxy_username { get; set; }
		public string prox_password { get; set; }
		public string proxy_address { get; set; }

		public delegate void DelegateAccess(bool succes, string reason);
		public event DelegateAccess OnDelegateAccess;

		const string c_set = "settings";


		MobileRequest request = new MobileRequest();
		public UserAccess(){
			request.OnRequestComplite += new MobileRequest.DelegateRequestComplite(request_OnRequestComplite);
			SetProxy();
		}

		private void SetProxy()
		{
			request.enableProxy = enableProxy;
			request.enableProxyAutorization = enableProxyAutorization;
			request.prox_password = prox_password;
			request.proxy_address = proxy_address;
			request.proxy_username = proxy_username;
		}

		/// <summary>
		/// When a document arrived, the result text is replaced by the parse outcome; if the
		/// document has neither BaseSettings nor Errors, no handler is called.
		/// </summary>
		private void request_OnRequestComplite(XmlDocument data, string result)
		{
			bool res = false;

			Log.Debug("WebRequest: " + result);

			if (data != null)
			{
				res = ParseData(data, out result);

				if (res)
				{
					if (OnDelegateAccess != null)
					{
						// On success the reason passed is null, since ParseData sets it only when
						// an exception occurs.
						OnDelegateAccess(true, result);
						return;
					}
				}
				else if(ParseErrorData(data, out result))
				{
					if (OnDelegateAccess != null)
					{
						OnDelegateAccess(false, result);
						return;
					}
				}
			}
			else if (OnDelegateAccess != null)
			{
				OnDelegateAccess(false, result);
			}

		}

		public bool GetAccess()
		{
			// Copies the proxy properties again, because the constructor copied them before the
			// caller could set them.
			SetProxy();

			bool res = false;
			// If any of the three is empty, nothing is sent and no handler is called; only an
			// error is logged.
			if (!String.IsNullOrEmpty(Web_url) && !String.IsNullOrEmpty(Web_login) && !String.IsNullOrEmpty(Web_password))
			{
				// Login and password are escaped so characters such as & or = cannot break the
				// query string; for example, a password "a&b" is sent as "a%26b".
				string getRequest = "https://" + Web_url + "/mobile_request/get.aspx?u=" + Uri.EscapeDataString(Web_login) + "&p=" + Uri.EscapeDataString(Web_password) + "&gs";
				if (!request.SendRequest(getRequest))
				{
					if (OnDelegateAccess != null)
					{
						OnDelegateAccess(false, "request was not sent");
					}
				}
			}
			else
			{
				Log.Error(this.ToString() + ".GetAccess error: accaunt is empty");
			}
			return res;
		}

		private bool ParseErrorData(XmlDocument doc, out string reason)
		{
			bool res = false;

			reason = null;
			try
			{

				XmlNode mainNode = doc.SelectSingleNode("Root/Errors");
				if (mainNode != null)
				{
					reason = ConfigManager.GetValue(mainNode, "error", "reason");
					res = true;
				}
				else
				{
					res = false;
				}

			}
			catch (Exception e)
			{
				res = false;
				reason = e.Message;
				Logger.ShowError(this.ToString() + " ParseData error: " + e.Message);
			}
			return res;
		}

		private bool ParseData(XmlDocument doc, out string reason)
		{
			bool res = false;

			reason = null;
			try
			{

				XmlNode mainNode = doc.SelectSingleNode("Root/BaseSettings");
				if (mainNode != null)
				{
					Sip_DisplayName = ConfigManager.GetValue(mainNode, c_set, "user_name");
					Sip_proxy_address = ConfigManager.GetValue(mainNode, c_set, "proxy_address");
					Sip_proxy_port = ConfigManager.GetValue(mainNode, c_set, "proxy_port");
					Sip_user_id = ConfigManager.GetValue(mainNode, c_set, "user_id");
					Sip_login = ConfigManager.GetValue(mainNode, c_set, "reg_login");
					// The SIP domain is the same Web_url the request was sent to.
					Sip_Domain = Web_url;
					if (!String.IsNullOrEmpty(Sip_login))
					{
						// Keeps only the text before the first '$': "alice$01" becomes "alice",
						// while a login without '$' is kept whole.
						string[] strings = Sip_login.Split('$');
						if (strings != null && strings.Length > 1)
						{
							Sip_login = strings[0];
						}
					}
					Sip_password = ConfigManager.GetValue(mainNode, c_set, "reg_password");



					res = true;
				}
				else
				{
					res = false;
				}

			}
			catch (Exception e)
			{
				res = false;
				Log.Error(this.ToString() + " ParseData error: " + e.Message);
				reason = this.ToString() + " ParseData error: " + e.Message;
			}
			return res;
		}
	}
}
