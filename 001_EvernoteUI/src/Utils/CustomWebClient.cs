/*
 * Wraps a private WebClient subclass so that synchronous downloads can retry after an
 * authentication challenge. When a 401 or 407 arrives and the static OnProxyCredentialsRequested
 * handler supplies a login, the credentials go into a CredentialCache shared by every instance and
 * AuthenticationError is raised. DownloadHelper or CheckConnection then repeats the request, which
 * GetWebRequest builds with the cached credentials. Cookies set through SetCookies are attached to
 * each HTTP request, and most other members forward straight to the inner client.
 */
using System;
using System.Net;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Evernote.Common.Logging;
using Evernote.Common.Exceptions;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Utils
{
	public class CustomWebClient : IDisposable
	{
		#region fields and probs

		/// <summary>
		/// Created in the constructor and released in Dispose; every forwarded property, event and
		/// call reaches this instance.
		/// </summary>
		private WebClientImpl _clientImpl;

		/// <summary>
		/// True only after the latest GetWebResponse turned a 401 or 407 into cached credentials.
		/// GetWebResponse clears it at the start of each attempt, so a retry that succeeds ends the
		/// loop.
		/// </summary>
		protected bool LoopCondition
		{
			get
			{
				return _clientImpl != null && _clientImpl.AuthenticationError;
			}
		}

		#endregion

		#region Constructors

		public CustomWebClient()
		{
			this._clientImpl = new WebClientImpl();
		}

		#endregion Constructors

		#region Raising Events

		public event EventHandler Disposed
		{
			add
			{
				this._clientImpl.Disposed += value;
			}
			remove
			{
				this._clientImpl.Disposed -= value;
			}
		}

		/// <summary>
		/// Static, so one subscriber serves all instances. It is called under the shared lock with
		/// ref login and password, and returning true means it filled them. With no subscriber,
		/// authentication failures are rethrown like any other HTTP error.
		/// </summary>
		public static event GetProxyCredentials OnProxyCredentialsRequested;
		
		#endregion

	  #region WebClient overload methods
	  /// <summary>
	  /// UriKind.Absolute makes a relative address throw UriFormatException before any request is
	  /// made.
	  /// </summary>
	  public byte[] DownloadData(string address) { return DownloadData(new Uri(address, UriKind.Absolute)); }
	  public byte[] DownloadData(Uri address) { return DownloadHelper<byte[]>(new RetAction<byte[], Uri>(_clientImpl.DownloadData),address);}
		/// <summary>
		/// Invokes the bound download through DynamicInvoke and repeats it while LoopCondition
		/// holds. The retry's result replaces the result of the challenged attempt, so only the
		/// last attempt's data is returned.
		/// </summary>
		private T DownloadHelper<T>(Delegate downloadDelegate, params object[] parameters)
		{
			T downloadedData = default(T);
			do
			{
				try
				{
					downloadedData = (T)downloadDelegate.DynamicInvoke(parameters);
				}
				catch (System.Reflection.TargetInvocationException ex)
				{
					// The download's own exception (the WebException) reaches the caller, not the
					// wrapper DynamicInvoke puts around it.
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
			} while (LoopCondition);
			return downloadedData;
		}
		public void CancelAsync(){ _clientImpl.CancelAsync(); }
		#region WebClient Proxy Properties
		public Encoding Encoding { get { return _clientImpl.Encoding; } set { _clientImpl.Encoding = value; } }
		public string BaseAddress { get { return _clientImpl.BaseAddress; } set { _clientImpl.BaseAddress = value; } }
		public ICredentials Credentials { get { return _clientImpl.Credentials; } set { _clientImpl.Credentials = value; } }
		public bool UseDefaultCredentials { get { return _clientImpl.UseDefaultCredentials; } set { _clientImpl.UseDefaultCredentials = value; } }
		public WebHeaderCollection Headers { get { return _clientImpl.Headers; } set { _clientImpl.Headers = value; } }
		// 
		// Summary:
		//     Gets or sets the collection of query name/value pairs associated with the request.
		//
		// Returns:
		//     A System.Collections.Specialized.NameValueCollection that contains query name/value
		//     pairs associated with the request. If no pairs are associated with the request,
		//     the value is an empty System.Collections.Specialized.NameValueCollection.
		public NameValueCollection QueryString { get { return _clientImpl.QueryString; } set { _clientImpl.QueryString = value; } }
		// 
		// Summary:
		//     Gets a collection of header name/value pairs associated with the response.
		//
		// Returns:
		//     A System.Net.WebHeaderCollection containing header names and values associated
		//     with the response, or null if no response has been received.
		public WebHeaderCollection ResponseHeaders { get { return _clientImpl.ResponseHeaders; } }
		// 
		// Summary:
		//     Gets or sets the network proxy to use to access this Internet resource.
		//
		// Returns:
		//     A System.Net.IWebProxy instance used to send requests.
		public IWebProxy Proxy { get { return _clientImpl.Proxy; } set { _clientImpl.Proxy = value; } }
		// 
		// Summary:
		//     Gets or sets the cache policy for this request.
		//
		// Returns:
		//     A System.Net.Cache.RequestCachePolicy that defines a cache policy.
		public RequestCachePolicy CachePolicy { get { return _clientImpl.CachePolicy; } set { _clientImpl.CachePolicy = value; } }
		//
		// Summary:
		//     Gets a Boolean value indicating whether the Evernote.UI.Utils.CustomWebClient
		//     is currently executing an asynchronous operation.
		public bool IsBusy { get { return _clientImpl.IsBusy; } }
		#endregion

		#region WebClient Proxy Events
		//
		// Summary:
		//     Occurs when an asynchronous string download operation completes.
		public event DownloadStringCompletedEventHandler DownloadStringCompleted
		{
			add
			{
				this._clientImpl.DownloadStringCompleted += value;
			}
			remove
			{
				this._clientImpl.DownloadStringCompleted -= value;
			}
		}
		// 
		// Summary:
		//     Occurs when an asynchronous operation to download data completes.
		public event DownloadDataCompletedEventHandler DownloadDataCompleted
		{
			add
			{
				this._clientImpl.DownloadDataCompleted += value;
			}
			remove
			{
				this._clientImpl.DownloadDataCompleted -= value;
			}
		}
		//
		// Summary:
		//     Occurs when an asynchronous file download operation completes.
		public event AsyncCompletedEventHandler DownloadFileCompleted
		{
			add
			{
				this._clientImpl.DownloadFileCompleted += value;
			}
			remove
			{
				this._clientImpl.DownloadFileCompleted -= value;
			}
		}
		// Summary:
		//     Occurs when an asynchronous download operation successfully transfers some or
		//     all of the data.
		public event DownloadProgressChangedEventHandler DownloadProgressChanged
		{
			add
			{
				this._clientImpl.DownloadProgressChanged += value;
			}
			remove
			{
				this._clientImpl.DownloadProgressChanged -= value;
			}
		}
		#endregion
		public void SetCookies(string cookiesString, string path, string host)
		{
			_clientImpl.SetCookies(cookiesString,path,host);
		}
		/// <summary>
		/// Unlike the byte overload, the string is parsed here without a UriKind.
		/// </summary>
		public string DownloadString(string address) { return DownloadString(new Uri(address)); }
		public string DownloadString(Uri address) {return DownloadHelper<string>(new RetAction<string, Uri>(_clientImpl.DownloadString), address); }
		public void DownloadDataAsync(Uri address) { _clientImpl.DownloadDataAsync(address); }
		public void DownloadFileAsync(Uri address, string fileName) { _clientImpl.DownloadFileAsync(address,fileName); }
		/// <summary>
		/// Only this overload probes the address first, with the client's cookies and the system
		/// proxy settings. The download starts only when the probe returns true, and a WebException
		/// from the probe propagates to the caller.
		/// </summary>
		public void DownloadFileAsync(Uri address, string fileName, object userToken) { if (CheckConnection(address.ToString(), null, _clientImpl.Cookies)) _clientImpl.DownloadFileAsync(address, fileName, userToken); }

		#endregion WebClient overload methods

		/// <summary>
		/// Try connection to server
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static bool CheckConnection(string url) { return CheckConnection(url,null,null); }
		public static bool CheckConnection(string url, Uri proxy, List<Cookie> cookies) { return WebClientImpl.CheckConnection(url,proxy,cookies); }
		/// <summary>
		/// Runs the same probe, but any exception is logged and reported as false.
		/// </summary>
		public static bool SafeCheckConnection(string url, Uri proxy)
		{
			try{ return CheckConnection(url, proxy, null); }
			catch (Exception ex) { Logger.Instance.Error(ex);return false; }
		}
		/// <summary>
		/// Looks up the Basic entry cached under the proxy's scheme, host and port; the result is
		/// null while no credentials have been cached.
		/// </summary>
		public static NetworkCredential GetCredentialsForProxy(Uri proxy) { return WebClientImpl.GetCredentialsForProxy(proxy); }

		public void Dispose()
		{
			if (this._clientImpl != null) 
				this._clientImpl.Dispose(); 
		}

		#region Client Implement

		/// <summary>
		/// WebClient subclass whose GetWebRequest and GetWebResponse overrides add the proxy
		/// choice, credentials, cookies and challenge handling.
		/// </summary>
		private class WebClientImpl : WebClient
		{
			/// <summary>
			/// Set by each GetWebRequest and read by the 407 branch of GetWebResponse to choose the
			/// endpoint, so it always describes the most recent request.
			/// </summary>
			private bool _useProxy = true;
			private readonly List<Cookie> _cookies = new List<Cookie>();
			public Uri PredefinedProxyUri { get; protected set; }
			public bool AuthenticationError { get; set; }
			public List<Cookie> Cookies { get { return _cookies; } }
			public void SetCookies(List<Cookie> cookies)
			{
				this._cookies.Clear();
				if (cookies == null) return;
				this._cookies.AddRange(cookies);
			}
			/// <summary>
			/// Replaces all cookies with those parsed from a header-style string: "a=1; b=x=y"
			/// yields a="1" and b="x=y", because each part splits at its first '=' and only the
			/// name is trimmed. Parts without '=' are dropped, and a null string leaves the list
			/// empty.
			/// </summary>
			public void SetCookies(string cookiesString, string path, string host)
			{
				this._cookies.Clear();
				if (cookiesString == null) return;
				string[] cookiesSplited = cookiesString.Split(';');
				string[] cookiePair;
				foreach (string cookies in cookiesSplited)
				{
					if (!string.IsNullOrEmpty(cookies))
					{
						cookiePair = cookies.Split(new char[] { '=' }, 2);
						if (cookiePair != null && cookiePair.Length == 2)
						{
							this._cookies.Add(new Cookie(cookiePair[0].Trim(),cookiePair[1],path,host));
						}
					}
				}
			}
			private const string Digest = "Digest";
			private const string Basic = "Basic";
			private const bool Handle403Error = false;
			private bool _error403CertNeed = false;

			/// <summary>
			/// Static cache shared by every client and created when the first credential is stored;
			/// all reads and writes take _lockCheck.
			/// </summary>
			private static CredentialCache CredentialsCache = null;
			private static object _lockCheck = new object();

			/// <summary>
			/// Decides for each request whether a proxy applies, attaches the cached or default
			/// credentials, and copies the cookie list into a new container.
			/// </summary>
			protected override WebRequest GetWebRequest(Uri address)
			{
				//set proxy user Defaults
				IWebProxy proxy = GetCurrentProxySettings();
				Uri absoluteUri = proxy.GetProxy(address);

				// GetProxy returns the address itself when no proxy is used, so either test means
				// a direct connection.
				if (absoluteUri == address || proxy.IsBypassed(address))
					_useProxy = false;
				else
					_useProxy = true;

				//create websource
				WebRequest baseRequest = base.GetWebRequest(address);

				lock (_lockCheck)
				{
					ICredentials credentials = CredentialsCache;
					// Until a challenge has been answered, the process's default network
					// credentials are sent.
					if (credentials == null)
						credentials = CredentialCache.DefaultNetworkCredentials;

					if (_useProxy)
					{
						// The proxy receives the same credentials object as the request itself.
						baseRequest.PreAuthenticate = true;
						baseRequest.Proxy = proxy;
						baseRequest.Proxy.Credentials = credentials;
					}

					baseRequest.Credentials = credentials;
				}

				if (baseRequest is HttpWebRequest)
				{
					var httpRequest = (HttpWebRequest)baseRequest;

					// we have to get the certificate from the certStorage and put 
					// it on the request itself cause now server want it too
					if (address.Scheme == "https" && _error403CertNeed)
					{
						// Get certificate from the storage
						X509Store certStore = new X509Store(StoreLocation.CurrentUser);
						certStore.Open(OpenFlags.OpenExistingOnly);
						httpRequest.ClientCertificates = certStore.Certificates;
						certStore.Close();
					}

					if (_cookies.Count > 0)
					{
						// Each request gets a fresh container holding only the SetCookies list;
						// nothing in this class adds response cookies to that list.
						httpRequest.CookieContainer = new CookieContainer(_cookies.Count);

						foreach (Cookie httpCookie in _cookies)
						  httpRequest.CookieContainer.Add(httpCookie);
					}
				}

				return baseRequest;
			}

			/// <summary>
			/// Each attempt starts with the flag cleared. A WebException carrying an HTTP response
			/// is examined only when a handler is subscribed: for 407 and 401 the handler is asked,
			/// and on success the credentials are cached, the flag is set and the error response is
			/// returned instead of thrown, so the caller's loop retries. Otherwise the exception is
			/// rethrown, after its details are logged if it carried an HTTP response and a handler
			/// existed.
			/// </summary>
			protected override WebResponse GetWebResponse(WebRequest request)
			{
				AuthenticationError = false;
				WebResponse retResponse = null;
				try
				{
					retResponse = base.GetWebResponse(request);
					AuthenticationError = false;

				}
				catch (WebException ex)
				{
					bool extendedAuthentication = false;

					if (ex.Response is HttpWebResponse && OnProxyCredentialsRequested != null)
					{
						HttpWebResponse webResponse = (HttpWebResponse)ex.Response;
						retResponse = webResponse;
						int errorCode = (int)webResponse.StatusCode;
						string login = null;
						string password = null;
						string domain = null;
						string realm = null;

						switch (errorCode)
						{
							case 407://Proxy authentication requested
								lock (_lockCheck)
								{
									Uri endpoint = null;
									// Through a proxy, the endpoint is the service point's
									// address, falling back to the proxy for the URI; a direct
									// request still asks the current proxy settings.
									if (_useProxy)
										endpoint = GetServiceEndPoint(request) ?? request.Proxy.GetProxy(request.RequestUri);
									else
										endpoint = GetCurrentProxySettings().GetProxy(request.RequestUri);

									// The realm comes from Proxy-Authenticate here and from
									// WWW-Authenticate in the 401 case.
									realm = ParseRealm(retResponse.Headers[HttpResponseHeader.ProxyAuthenticate]);


									if (OnProxyCredentialsRequested(endpoint, realm, ref login, ref password, request, webResponse))
									{
										AuthenticationError = true;
										ParseLogin(login, out login, out domain);
										AddCredentialCache(endpoint.GetLeftPart(UriPartial.Authority), new NetworkCredential(login, password, domain));
										extendedAuthentication = true;
									}
								}
								break;

							case 401://Authentication requested
								lock (_lockCheck)
								{
									realm = ParseRealm(retResponse.Headers[HttpResponseHeader.WwwAuthenticate]);
									if (OnProxyCredentialsRequested(request.RequestUri, realm, ref login, ref password, request, webResponse))
									{
										AuthenticationError = true;
										ParseLogin(login, out login, out domain);
										AddCredentialCache(request.RequestUri.GetLeftPart(UriPartial.Authority), new NetworkCredential(login, password, domain));
										extendedAuthentication = true;
									}
								}
								break;

							// A 403 asks for nothing and falls through to logging and rethrow,
							// like any status not listed.
							case 403:
								break;
						}
						if (!extendedAuthentication)
						{
							try
							{
								ex.Data["StatusCode"] = string.Format("'{0}' - ({1})", errorCode, webResponse.StatusCode);
								ex.Data["Description"] = webResponse.StatusDescription;

								// Values of Authorization, Proxy-Authorization and cookie headers
								// are masked before logging.
								ex.Data["Endpoint"] = GetServiceEndPoint(request);
								ex.Data["RequestHeaders"] = GetHeadersForLog(request.Headers);
								ex.Data["ResponseHeaders"] = GetHeadersForLog(webResponse.Headers);

								Logger.Instance.Error(ex);
							}
							catch (Exception getDetailsEx)
							{
								Logger.Instance.Error(new EvernoteException("Failed to get details for request error.", getDetailsEx));
							}
						}
					}
					// The bare throw keeps the original stack trace.
					if (!extendedAuthentication) throw;
				}
				return retResponse;
			}

			/// <summary>
			/// Returns the ServicePoint address for HTTP or FTP requests and null for any other
			/// request type.
			/// </summary>
			private Uri GetServiceEndPoint(WebRequest request)
			{
				ServicePoint sdd = null;
				if (request is HttpWebRequest)
					sdd = ((HttpWebRequest)request).ServicePoint;
				if (request is FtpWebRequest)
					sdd = ((FtpWebRequest)request).ServicePoint;
				if (sdd != null)
					return sdd.Address;
				else
					return null;
			}

			private static string GetHeadersForLog(WebHeaderCollection headers)
			{
				if (headers == null) return null;
				WebHeaderCollection logHeaders = new WebHeaderCollection();
				foreach (string name in headers.AllKeys)
				{
					bool isSecret = string.Equals(name, "Authorization", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(name, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(name, "Cookie", StringComparison.OrdinalIgnoreCase)
						|| string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase);
					logHeaders.Add(name, isSecret ? "***" : headers[name]);
				}
				return logHeaders.ToString();
			}

			/// <summary>
			/// CredentialCache.Add rejects an existing key, so both schemes are removed first. The
			/// same credential is then stored for Digest and Basic, replacing any earlier login for
			/// that host.
			/// </summary>
			private void AddCredentialCache(string hostAndPort, NetworkCredential credentials)
			{
				Uri proxyHost = new Uri(hostAndPort);
				lock (_lockCheck)
				{
					if (CredentialsCache == null)
						CredentialsCache = new CredentialCache();
					CredentialsCache.Remove(proxyHost, Digest);
					CredentialsCache.Remove(proxyHost, Basic);
					CredentialsCache.Add(proxyHost, Digest, credentials);
					CredentialsCache.Add(proxyHost, Basic, credentials);
				}
			}

			/// <summary>
			/// Reads the quoted realm value case-insensitively: 'Basic realm="corp"' gives "corp",
			/// and a missing header or a header without a realm gives an empty string.
			/// </summary>
			private string ParseRealm(string authHeader)
			{
				if (String.IsNullOrEmpty(authHeader)) return String.Empty;
				Regex regex = new Regex(@"realm\=\""(?<host>[^\""]*)\""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				Match m = regex.Match(authHeader);
				if (m.Success) return m.Groups["host"].Value;
				return String.Empty;
			}
			private void ParseLogin(string login, out string userName, out string domain)
			{
				userName = login;
				domain = null;
				if (String.IsNullOrEmpty(login)) return;
				string[] tempString = login.Split(new string[] { @"\" }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (tempString.Length == 2)
				{
					domain = tempString[0];
					userName = tempString[1];
				}
			}
			/// <summary>
			/// A predefined proxy URI overrides the system proxy; CheckConnection sets it, and
			/// plain downloads leave it null.
			/// </summary>
			private IWebProxy GetCurrentProxySettings()
			{
				if (PredefinedProxyUri != null)
				{
					return new WebProxy(PredefinedProxyUri);
				}
				
				return WebRequest.GetSystemWebProxy();
			}

			/// <summary>
			/// Try connection to server
			/// </summary>
			/// <param name="url"></param>
			/// <returns></returns>
			public static bool CheckConnection(string url, Uri proxy, List<Cookie> cookies)
			{
				// Probes with a throwaway client, repeating while the handler keeps supplying
				// credentials. The loop exits only once the flag is cleared, so a return reached
				// after it yields true. An unparsable URL gives false, and other failures surface
				// as exceptions.
				Uri resultUri;
				if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out resultUri))
				{
					using (var client = new WebClientImpl())
					{
						if (cookies != null)
							client.SetCookies(cookies);
						client.PredefinedProxyUri = proxy;
						do
						{
							var result = client.GetWebRequest(resultUri);
							// Only whether a response arrives matters, so it is disposed unread.
							using (client.GetWebResponse(result)) { };
						}
						while (client.AuthenticationError);
						return !client.AuthenticationError;
					}
				}
				return false;
			}

			public static NetworkCredential GetCredentialsForProxy(Uri proxy)
			{
				lock (_lockCheck)
				{
					// Takes the shared lock because another thread may create or update
					// CredentialsCache at the same time.
					return CredentialsCache != null? CredentialsCache.GetCredential(new Uri(proxy.GetLeftPart(UriPartial.Authority)), Basic): null;	
				}
			}
		}
		#endregion
	}
}
