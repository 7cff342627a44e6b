/*
 * Sends a GET request for a URL on a background thread and reports the outcome through
 * OnRequestComplite, which is raised on that worker thread. SendRequest only starts the thread.
 * DoSendRequest applies the proxy properties, reads the reply and passes it to XmlCreate, which
 * keeps the text up to the first closing Root tag and parses it. Handlers get the document on
 * success, or null with a reason when there is no answer or an exception.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using static Phone.Net.Logger;
using System.IO;

namespace RemoteAccess
{
	public class MobileRequest
	{
		public delegate void DelegateRequestComplite(XmlDocument data, string result);
		public event DelegateRequestComplite OnRequestComplite;


		/// <summary>
		/// Accepts a server certificate only when the platform reported no policy errors, such as a
		/// name mismatch or an untrusted chain.
		/// </summary>
		private bool RemoteCertificateValidationCallback(object senderobj, X509Certificate certificate, X509Chain chain, SslPolicyErrors error)
		{
			return error == SslPolicyErrors.None;
		}

		public bool enableProxy { get; set; }
		public bool enableProxyAutorization { get; set; }
		public string proxy_username { get; set; }
		public string prox_password { get; set; }
		public string proxy_address { get; set; }

		private void DoSendRequest(string request)
		{
			if (!String.IsNullOrEmpty(request))
			{
				XmlDocument answer = null;
				try
				{

					// These ServicePointManager settings are process-wide, so they also apply to
					// every other HttpWebRequest in the application.
					ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
					ServicePointManager.Expect100Continue = true;
					Uri uri = new Uri(request);
					HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
					if (Log.EnableDeb)
					{
						Log.Debug("WebRequest: " + webrequest.RequestUri.GetLeftPart(UriPartial.Path));
					}


					if (!enableProxy)
					{
						webrequest.Proxy = null;
					}
					else
					{
						// Uses proxy_address, or the default proxy when it is empty, with these
						// credentials; enableProxyAutorization is not read here.
						if (!String.IsNullOrEmpty(proxy_address))
						{
							webrequest.Proxy = new WebProxy(proxy_address);
						}
						webrequest.Proxy.Credentials = new NetworkCredential(proxy_username, prox_password); 
					}

					// Timeout is in milliseconds, so a request waiting more than 10 seconds for a
					// response fails with a WebException.
					webrequest.Timeout = 10 * 1000;


					HttpWebResponse response = (HttpWebResponse)webrequest.GetResponse();

					if (response != null)
					{
						using (StreamReader receiveStream = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
						{
							String answerStr = receiveStream.ReadToEnd();
							// If the reply holds no parseable Root document, the caller hears
							// "no answer" below.
							answer = XmlCreate(answerStr);
							if (answer != null)
							{
								if (OnRequestComplite != null)
								{
									OnRequestComplite(answer, "downloaded complite");
								}
								return;
							}
						}
					}

					if (OnRequestComplite != null)
					{
						OnRequestComplite(null, "no answer");
					}


				}
				catch (WebException e)
				{
					// Timeouts, name-resolution failures and HTTP error statuses arrive here, and
					// their message goes straight to the caller without being logged.
					if (OnRequestComplite != null)
					{
						OnRequestComplite(null, e.Message);
					}
				}
				catch (Exception e)
				{
					if (OnRequestComplite != null)
					{
						OnRequestComplite(null, this.ToString() + ". SendRequest error: " + e.Message);
					}
					if (Log.EnableErr)
					{
						Log.Error(this.ToString() + ". SendRequest error: " + e.Message);
					}
				}
			}
		}

		public bool SendRequest(string request)
		{
			// True only means a worker thread was started; the outcome arrives later through
			// OnRequestComplite.
			bool res = false;

			// Each thread is handed the URL of its own call, so overlapping calls send each URL
			// once.
			if (!String.IsNullOrEmpty(request))
			{
				Thread thread = new Thread(() => DoSendRequest(request));
				thread.Start();

				res = true;
			}
			else
			{
				res = false;
			}

			return res;
		}


		private XmlDocument XmlCreate(string source)
		{
			XmlDocument doc = null;

			try
			{
				if (source != null)
				{
					string endMask = "</Root>";
					int index = source.IndexOf(endMask);
					if (index > -1)
					{
						// Cuts just after the first closing tag, so a reply like
						// "<Root>..</Root>trailer" loads without the trailing text that would make
						// LoadXml throw.
						string xml = source.Substring(0, index + endMask.Length);
						doc = new XmlDocument();
						doc.LoadXml(xml);
					}
				}
			}
			catch (Exception e)
			{
				doc = null;
				Log.Error(ToString() + ". XmlCreate error: " + e.Message);
			}


			return doc;
		}
	}
}
