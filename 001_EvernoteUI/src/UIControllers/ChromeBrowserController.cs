/*
 * Hosts an embedded browser window and drives it. The controller waits for the browser control to
 * load, takes its inner controller, subscribes to wrapper-creation, new-window and custom-URI
 * events, and then loads any URL that was queued before that point. Outgoing requests to the
 * configured web server get an auth cookie, and every request gets an Accept-Language header; the
 * shared token is refreshed through a background task when a frame request finds it more than a
 * minute old. Navigations are intercepted: shard links on that server are downloaded with the
 * page's cookies and then imported or opened by the shell, while targeted links open externally.
 * Create picks the subclass by browser type, obtains a token if one is needed, and builds and
 * decorates the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using Evernote.Common;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Tasks.Database;
using Evernote.UI.Utils;


namespace Evernote.UI.UIControllers
{
	public class ChromeBrowserController : BaseController<ChromeBrowser>
	{
		/// <summary>
		/// Backing delegate for CustomUriReceived. The add and remove accessors are synchronized.
		/// It is raised for every custom URI that parses as absolute, after any built-in command
		/// handling, even when the URI is not a recognized command.
		/// </summary>
		private Action<ChromeBrowserController, System.Uri> _customUriReceived;

		public event Action<ChromeBrowserController, System.Uri> CustomUriReceived
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { _customUriReceived += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { _customUriReceived -= value; }
		}


		private const int	DefaultFontSize = 16;
		/// <summary>
		/// Minimum gap between token refreshes, in milliseconds: 60 × 1000 = 60,000, which is one
		/// minute.
		/// </summary>
		private const int	AuthRefreshTime = 60 * 1000;

		/// <summary>
		/// Win32 message ids handled in WndProcHook: the window is about to move or resize, and the
		/// non-client area is being activated or deactivated.
		/// </summary>
		private const int	WM_WINDOWPOSCHANGING = 0x0046;
		private const int	WM_NCACTIVATE = 0x0086;

		/// <summary>
		/// URL requested through LoadUrl before the inner controller existed. LoadPendingUrl loads
		/// it and clears it after the browser has loaded, and only the last such URL is kept.
		/// </summary>
		private string	_pendingUrl;
		
		public ChromeController ChromeController { get; protected set; }
		public ChromeWrapper ChromeWrapper { get; protected set; }

		public ChromeBrowserType ChromeBrowserType { get; protected set; }

		protected BaseWindowDecorator	WindowDecorator { get; set; }

		/// <summary>
		/// Registers the "native" scheme once per process, before any instance exists, so pages can
		/// use the callback URIs that ChromeBrowserCommandParser recognizes. A failure is logged
		/// and does not stop the type from loading.
		/// </summary>
		static ChromeBrowserController()
		{
			try
			{
				ChromeWrapper.RegisterCustomScheme("native");
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Used by Create; the control is attached afterwards through SetChromeBrowserControl.
		/// </summary>
		public ChromeBrowserController()
		{}

		public ChromeBrowserController(ChromeBrowser control)
			: base(control)
		{
			Initialize(control);
		}

		/// <summary>
		/// When this is true, Create fetches a token before building the window and OnChromeRequest
		/// adds the auth cookie. Subclasses may override it.
		/// </summary>
		public virtual bool AuthRequired
		{
			get { return true; }
		}


		#region Auth Token

		/// <summary>
		/// The token and its refresh time are static, so all browser windows share one token. The
		/// lock guards only the token, not LastAuthRefreshTime.
		/// </summary>
		private static object			_authTokenSync = new object();
		private static string 			_authToken;
		private static DateTime 		LastAuthRefreshTime { get; set; }

		public static string AuthToken
		{
			get 
			{
				lock (_authTokenSync)
				{
					return _authToken;
				}
			}
			set 
			{
				lock (_authTokenSync)
				{
					_authToken = value;
				}
			}
		}
		#endregion



		/// <summary>
		/// Passing the control already held does nothing, so handlers are not wired twice for the
		/// same control.
		/// </summary>
		public virtual void SetChromeBrowserControl(ChromeBrowser control)
		{
			if (_control != control)
			{
				AssignControl(control);
				Initialize(control);
			}
		}

		/// <summary>
		/// The window's Loaded handler hooks the window procedure, the inner browser's Loaded
		/// handler fetches its controller, and size changes on the wrapper panel are forwarded to
		/// the browser.
		/// </summary>
		private void Initialize(ChromeBrowser control)
		{
			AddLoadedHandler(control, ChromeBrowserLoaded);

			control.chromium.Loaded += chromiumControl_Loaded;
			control.dpWrap.SizeChanged += Browser_SizeChanged;
			_control = control;
		}

		/// <summary>
		/// Only the size handler is removed here; chromiumControl_Loaded unsubscribes itself when
		/// it fires.
		/// </summary>
		public override void Dispose()
		{
			if (Control != null)
			{
				Control.dpWrap.SizeChanged -= Browser_SizeChanged;
			}

			base.Dispose();
		}

		/// <summary>
		/// Runs once the window is loaded and has a handle. The hook lets popups be managed as the
		/// window moves or is activated, and nothing is hooked when no HwndSource is found.
		/// </summary>
		private void ChromeBrowserLoaded(object sender, RoutedEventArgs args)
		{
			WindowInteropHelper helper = new WindowInteropHelper(Control);
			HwndSource wrapSource = HwndSource.FromHwnd(helper.Handle);

			if (wrapSource != null)
			{
				wrapSource.AddHook(WndProcHook);
			}
		}

		/// <summary>
		/// When the window starts moving or resizing, an open browser popup is closed. While a
		/// popup is open, non-client activation is swallowed so the frame keeps its state. All
		/// other messages pass through untouched.
		/// </summary>
		private IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
		{
			switch (msg)
			{
				case WM_WINDOWPOSCHANGING:
					if (ChromeWrapper != null && !ChromeWrapper.IsDisposed)
					{
						if (ChromeWrapper.HasPopupOpened())
						{
							ChromeWrapper.ClosePopup();
						}
					}
					break;

				case WM_NCACTIVATE:
					if (ChromeWrapper != null && !ChromeWrapper.IsDisposed)
					{
						if (ChromeWrapper.HasPopupOpened())
						{
							// Marking the message handled stops default processing of
							// WM_NCACTIVATE.
							handled = true;
							return IntPtr.Zero;
						}
					}
					break;
			}
			return IntPtr.Zero;
		}


		public void SetInitialSize(Size size)
		{
			SetInitialSize(size, true, false);
		}

		/// <summary>
		/// Adds the system scroll-bar sizes, and optionally the caption height, to the content
		/// size. Example: 800×600 with scroll bars, where both bars measure 17 pixels, gives
		/// 817×617.
		/// </summary>
		public void SetInitialSize(Size size, bool addScrollBars, bool addCaptionAndBorderHeight)
		{
			Control.Width = size.Width + (addScrollBars ? System.Windows.Forms.SystemInformation.VerticalScrollBarWidth : 0);
			Control.Height = size.Height + ((addScrollBars ? System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight : 0) + (addCaptionAndBorderHeight ? System.Windows.Forms.SystemInformation.CaptionHeight : 0));
		}

		/// <summary>
		/// Keeps the browser sized to the wrapper panel, copying only the dimension that changed.
		/// </summary>
		private void Browser_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				if (e.WidthChanged)
				{
					Control.chromium.Width = e.NewSize.Width;
				}

				if (e.HeightChanged)
				{
					Control.chromium.Height = e.NewSize.Height;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Runs on the first load only: the handler detaches itself, takes the inner controller and
		/// subscribes to its events. The pending URL is queued at idle priority, so it loads after
		/// the current layout and input work.
		/// </summary>
		private void chromiumControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Control.chromium.Loaded -= chromiumControl_Loaded;

				ChromeController = Control.chromium.Controller;

				SubscribeChromeEvents();

				BeginInvoke(new Action(LoadPendingUrl), DispatcherPriority.ApplicationIdle);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		protected virtual void SubscribeChromeEvents()
		{
			ChromeController.ChromeWrapperCreated += ChromeController_ChromeWrapperCreated;
			ChromeController.NewWindowOpen += ChromeController_NewWindowOpen;
			ChromeController.CustomUriReceived += ChromeController_CustomUriReceived;
		}

		/// <summary>
		/// Sync starts a sync and then closes the window, Close only closes it, BackgroundSync
		/// syncs and leaves the window open, and DoLogin and RegistrationDone do nothing here.
		/// Strings that are not absolute URIs are dropped without raising the event.
		/// </summary>
		private void ChromeController_CustomUriReceived(string obj)
		{ 
			Uri customUri;
			if (Uri.TryCreate(obj, UriKind.Absolute, out customUri))
			{
				ChromeBrowserCallbackCommand cmd;
				string data;

				if (ChromeBrowserCommandParser.GetChromeBrowserCommand(customUri, out cmd, out data))
				{
					switch (cmd)
					{
						case ChromeBrowserCallbackCommand.DoLogin:
							break;
						case ChromeBrowserCallbackCommand.Sync:
							AppCommands.Instance.Sync();

							// close current window
							SafeCloseParentWindow();
							break;

						case ChromeBrowserCallbackCommand.Close:
							SafeCloseParentWindow();
							break;

						case ChromeBrowserCallbackCommand.BackgroundSync:
							AppCommands.Instance.Sync();
							break;
					}
				}

				if (_customUriReceived != null)
				{
					_customUriReceived(this, customUri);	
				}
			}
		}

		/// <summary>
		/// The wrapper is stored and navigation is hooked before the overridable setup runs, so
		/// subclass overrides of OnChromeWrapperCreated already see ChromeWrapper set.
		/// </summary>
		private void ChromeController_ChromeWrapperCreated(ChromeController arg1, ChromeWrapper wrapper)
		{
			ChromeWrapper = wrapper;
			ChromeWrapper.OnNavigation += ChromeWrapper_OnNavigation;
			OnChromeWrapperCreated(this.ChromeWrapper);
		}

		/// <summary>
		/// The key and request handlers are attached only if the window is active when the wrapper
		/// appears. Otherwise this controller never adds the auth cookie or the language header.
		/// </summary>
		protected virtual void OnChromeWrapperCreated(ChromeWrapper chromeWrapper)
		{
			try
			{
				// need this to track keydown events otherwise chromium eats them
				
				if (Control.IsActive)
				{
					chromeWrapper.SetFocus(true);

					chromeWrapper.KeyDown += ChromeWrapper_OnKeyDown;
					chromeWrapper.OnChromeRequest += OnChromeRequest;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The url is passed by ref but is not changed here, and the result of BrowserNavigation is
		/// discarded.
		/// </summary>
		private void ChromeWrapper_OnNavigation(string nodeName, ref string url, int clickCount, int x, int y, int elementWidth,
			int elementHeight, IntPtr element)
		{
			BrowserNavigation(url, nodeName, element);			
		}


		/// <summary>
		/// Returns BrowserNavigation's result, which is true only when this controller started a
		/// download or opened the link externally.
		/// </summary>
		private bool ChromeController_NewWindowOpen(string url, string cookie)
		{
			return BrowserNavigation(url, null, IntPtr.Zero);
		}

		private bool BrowserNavigation(string url, string nodeName, IntPtr element)
		{
			try
			{
				Uri uri;
				bool isDownloadUrl = false;
				string baseUrl = null;

				if (Uri.TryCreate(url, UriKind.Absolute, out uri))
				{
					baseUrl = uri.GetLeftPart(UriPartial.Authority);
					if (!string.IsNullOrEmpty(baseUrl))
					{
						// The test is case-insensitive and checks only the prefix of everything
						// after the authority, so query strings do not affect it.
						isDownloadUrl = IsEvernoteWebServer(uri) && uri.ToString().Remove(0, baseUrl.Length).ToLower().StartsWith("/shard/");
					}					
				}
				else
				{
					return false;
				}

				if (isDownloadUrl)
				{
					string cookieString = ChromeWrapper.GetRequestCookies(baseUrl);
					DownloadFile(uri, cookieString);
					return true;
				}

				if (nodeName != null)
				{
					if (nodeName.ToLower() == "a")
					{
						var target = ChromeWrapper.GetElementAttribute(element, "target");
						if (!string.IsNullOrEmpty(target) && IsExternalLinkScheme(uri))
						{
							Process.Start(url);
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
			return false;
		}

		private static bool IsExternalLinkScheme(Uri uri)
		{
			return uri.Scheme == Uri.UriSchemeHttp
				|| uri.Scheme == Uri.UriSchemeHttps
				|| uri.Scheme == Uri.UriSchemeMailto;
		}

		/// <summary>
		/// Builds a temp path, a progress dialog and a web client that carries the cookies, then
		/// starts the download asynchronously through the dispatcher; completion goes to
		/// FileDownloadCompleted. Control.Tag keeps a reference to the downloader.
		/// </summary>
		private void DownloadFile(Uri downloadUrl, string cookieString)
		{
			try
			{
				string path = GetTempFilePath(downloadUrl);

				string host = downloadUrl.GetComponents(UriComponents.Host, UriFormat.SafeUnescaped);

				ProgressDialogController progress = ProgressDialogController.CreateProgressDialog(this.Control);
				progress.Control.Title = Resources.NoteHistory_DownloadProgress;

				CustomWebClient webClient = new CustomWebClient();
				// The cookies are scoped to the download host with path "/", so the request
				// carries the same cookies the page had.
				webClient.SetCookies(cookieString, "/", host);

				UIDownloader downloader = new UIDownloader(webClient, progress);

				downloader.Owner = this.Control;
				downloader.DownloadCompleted += FileDownloadCompleted;

				Control.Tag = downloader;

				BeginInvoke(new Action<Uri, string>(downloader.DownloadFileAsync), downloadUrl, path);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Does nothing when the path is empty or the file does not exist; otherwise processing
		/// waits for idle priority.
		/// </summary>
		private void FileDownloadCompleted(UIDownloader downloader, string filePath)
		{
			try
			{
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					BeginInvoke(new Action<string, Window>(ProcessDownloadedFile), DispatcherPriority.ApplicationIdle,
						filePath, downloader.Owner);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// ENEX files are imported through the owner window's dispatcher; every other file is
		/// opened with its default shell handler.
		/// </summary>
		private void ProcessDownloadedFile(string filePath, Window owner)
		{
			try
			{
				if (Resource.IsENEX(filePath))
				{
					owner.Dispatcher.BeginInvoke(new Action<string, Window>(Import), filePath, owner);
				}
				else
				{
					// even though chromium can download files natively, it cannot handle
					// file dialogs for some reason, so we download these files ourselves and open
					// at will
					Process.Start(filePath);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void Import(string filePath, Window owner)
		{
			try
			{
				ImportController controller = new ImportController();
				controller.Import(filePath, owner);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Creates the note-history folder if it is missing and returns a new GUID-named file
		/// there. The extension comes from a format=xxx value anywhere in the URL, else from the
		/// URL's own extension, else "tmp". For example, ...?format=pdf yields &lt;guid&gt;.pdf.
		/// </summary>
		private string GetTempFilePath(Uri baseUri)
		{
			string path = ApplicationContext.NoteHistoryPath;
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			string ext = null;
			Regex fmtFilter = new Regex("format\\=(?<ext>\\w+)");
			Match fmtMatch = fmtFilter.Match(baseUri.ToString());
			if (fmtMatch.Success)
			{
				ext = fmtMatch.Groups["ext"].Value;
			}

			if (string.IsNullOrEmpty(ext))
			{
				ext = Path.GetExtension(baseUri.ToString());
			}

			if (string.IsNullOrEmpty(ext))
			{
				ext = "tmp";
			}

			string file = string.Concat(Guid.NewGuid(), ".", ext);
			string filePath = Path.Combine(path, file);
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}

			return Path.Combine(path, file);
		}

		/// <summary>
		/// Called for each request the wrapper reports. For controllers that need auth, requests to
		/// the configured server have the auth cookie written to the browser's cookie store for
		/// that authority. A null or unparseable URL falls back to the server's https authority,
		/// and other hosts are left alone. Every request gets an Accept-Language line, and the
		/// method always returns true.
		/// </summary>
		protected virtual bool OnChromeRequest(string url, string method, ref string headers, ResourceRequestType type)
		{
			if(AuthRequired)
			{
				Uri baseUri;
				string authority = null;
				if (url != null && Uri.TryCreate(url, UriKind.Absolute, out baseUri))
				{
					// better to get value from server
					if (IsEvernoteWebServer(baseUri))
					{
						authority = baseUri.GetLeftPart(UriPartial.Authority);
					}
				}
				else
				{
					authority = "https://" + ApplicationConstants.Instance.EvernoteWebServer;
				}
				
				if (authority != null)
				{
					string cookieString = ChromeWrapper.GetRequestCookies(authority);
					bool needOverwrite;
					string cookie = GetAuthHeader(url, type, cookieString, out needOverwrite);
					if (needOverwrite)
					{
						if (Logger.Instance.IsDebugEnabled)
						{
							Logger.Instance.Debug(string.Format("EmbeddedBrowser: Setting cookies for url '{0}'", url));
						}
						ChromeWrapper.SetRequestCookies(authority, cookie);
					}
				}
			}

			// Example: a French UI culture appends "Accept-Language: fr, en" on a new line after
			// the existing headers.
			headers = headers + Environment.NewLine + GetAcceptLanguageHeader();

			return true;
		}

		private static bool IsEvernoteWebServer(Uri uri)
		{
			return string.Equals(uri.Authority, ApplicationConstants.Instance.EvernoteWebServer, StringComparison.OrdinalIgnoreCase);
		}

		private string GetAcceptLanguageHeader()
		{
			return string.Format("Accept-Language: {0}, en",Facade.UiCulture.TwoLetterISOLanguageName);
		}

		/// <summary>
		/// Frame requests push a refresh when more than a minute has passed since the last recorded
		/// refresh; other resource types reuse the current token. The result is "auth=" plus the
		/// token, and needOverwrite is always set to true.
		/// </summary>
		private string GetAuthHeader(string url, ResourceRequestType type, string cookies, out bool needOverwrite)
		{
			needOverwrite = true;
			if(type == ResourceRequestType.MAIN_FRAME ||
			   type == ResourceRequestType.SUB_FRAME)
			{
				// Example: with the last refresh at time t, a frame request at t + 59 s keeps the
				// token, while one at t + 61 s pushes a refresh task. The refresh is asynchronous,
				// so the current request still carries the old token.
				if (LastAuthRefreshTime.AddMilliseconds(AuthRefreshTime) < DateTime.Now)
				{
					RefreshAuthToken();
				}
			}

			return "auth=" + AuthToken;
		}


		/// <summary>
		/// Pushes a refresh task onto the task processor, with RemoveTasks matching every
		/// RefreshAuthTokenTask.
		/// </summary>
		private void RefreshAuthToken()
		{
			try
			{
				RefreshAuthTokenTask task = new RefreshAuthTokenTask();
				task.RemoveTasks = RemoveTasks;
				task.ExecuteCompleted += RefreshAuth_ExecuteCompleted;
				TaskProcessorController.Instance.PushTask(task);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private bool RemoveTasks(Task task)
		{
			if (task is RefreshAuthTokenTask)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Skipped while offline. When the task's Result is false, the token is reread from the
		/// sync controller and the refresh time is reset; a true result changes nothing. A
		/// non-boolean Result throws on the cast, and the exception is logged.
		/// </summary>
		private void RefreshAuth_ExecuteCompleted(Task task, TaskFinishEventArgs arg2)
		{
			try
			{
				if (!Facade.Connected)
				{
					return;
				}

				if (!(bool)task.Result)
				{
					AuthToken = SyncController.Instance.GetAuthToken();
					LastAuthRefreshTime = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Only Escape with no modifier closes the parent window; Shift+Escape and other
		/// combinations are ignored.
		/// </summary>
		private void ChromeWrapper_OnKeyDown(Key key, ModifierKeys modifiers)
		{
			try
			{
				if (key == Key.Escape)
				{
					if (modifiers == ModifierKeys.None)
					{
						CloseParentWindow();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Ignored after disposal or during shutdown. Before the inner controller exists, the URL
		/// is queued and replaces any earlier one. Once the wrapper exists, the baseline font
		/// family is applied with size DefaultFontSize (16) before loading.
		/// </summary>
		public void LoadUrl(string url)
		{
			if (Disposed || IsShuttingDown)
			{
				return;
			}

			if (ChromeController != null)
			{
				if (ChromeController.ChromeWrapper != null)
				{
					string fontFamily;
					int fontSize;
					ApplicationContext.GetBaselineFont(out fontFamily, out fontSize);
					ChromeController.ChromeWrapper.SetDefaultFont(fontFamily, DefaultFontSize);
				}
				ChromeController.LoadUrl(url);
			}
			else
			{
				_pendingUrl = url;
			}
		}

		/// <summary>
		/// Called once at idle after the browser loads. The field is cleared after LoadUrl so the
		/// same URL is not loaded again.
		/// </summary>
		private void LoadPendingUrl()
		{
			try
			{
				if (_pendingUrl != null)
				{
					LoadUrl(_pendingUrl);
					_pendingUrl = null;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}


		protected virtual void Decorate(BaseWindowDecorator decorator, DecorationOptions options)
		{
			decorator.DecoreateWindow(options);
		}


		/// <summary>
		/// Maps the type to a controller subclass. If that controller needs auth, a token is
		/// fetched into the shared AuthToken; when none is obtained, the controller is disposed and
		/// null is returned. Otherwise the window is built and linked both ways, the type is
		/// recorded, and decoration is applied with a title, a taskbar button, no resize mode and
		/// close on Escape. Subclasses can adjust the options in Decorate.
		/// </summary>
		public static ChromeBrowserController Create(Window owner, ChromeBrowserType type)
		{
			ChromeBrowserController controller = null;

			switch (type)
			{
				case ChromeBrowserType.InClientRegistration:
					controller = new ChromeBrowserRegistrationController();
					break;
				case ChromeBrowserType.NoteHistoryViewer:
					controller = new ChromeBrowserNoteHistoryController();
					break;
                case ChromeBrowserType.Trunk:
                    controller = new ChromeBrowserTrunkController();
                    break;
				default:
					controller = new ChromeBrowserController();
					break;
			}

			string token = null;
			if (controller.AuthRequired)
			{
				token = GetAuthToken(controller);
                AuthToken = token;
				if (string.IsNullOrEmpty(token))
				{
					// User canceled or something else went wrong, so lets leave
					controller.Dispose();
					return null;
				}
			}

			var browser = new ChromeBrowser();
			// This call wires the Loaded handlers that fetch the inner controller and load pending
			// URLs, so it must run before the window is shown.
			controller.SetChromeBrowserControl(browser);
			browser.SetController(controller);
			browser.Owner = owner;
			browser.Controller.ChromeBrowserType = type;

			BaseWindowDecorator decorator = new BaseWindowDecorator(browser);
			DecorationOptions options = DecorationOptions.DefaultOptions;
			options.SetTitle = true;
			options.SetResizeMode = false;
			options.ShowInTaskBar = true;
			decorator.AllowCloseOnEscape = true;
			browser.Controller.WindowDecorator = decorator;
			controller.Decorate(decorator, options);

			return browser.Controller;
		}

		/// <summary>
		/// If the sync controller has no token, the user is asked for the password on the UI
		/// thread, pending UI work is pumped and the token is read again. A non-empty token stamps
		/// LastAuthRefreshTime, so no refresh happens for the next minute. Exceptions are logged
		/// and null is returned.
		/// </summary>
		private static string GetAuthToken(ChromeBrowserController controller)
		{
			// try to get the auth token
			string token = null;
			try
			{
				// At this point, we should always have a password from login/startup but just in case.
				token = SyncController.Instance.GetAuthToken();
				if (string.IsNullOrEmpty(token) && AppCommands.ObtainPasswordOnUIThread(ApplicationController.Instance.CurrentContext, ObtainPasswordType.NoteHistory))
				{
					controller.DoEvents();
					token = SyncController.Instance.GetAuthToken();
				}
				if (!string.IsNullOrEmpty(token))
				{
					LastAuthRefreshTime = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
			return token;
		}

		/// <summary>
		/// Logs the outcome of the probe. A WebException with ServerProtocolViolation still counts
		/// as reachable, and any other WebException counts as a failure. Other exception types are
		/// not caught here.
		/// </summary>
		public static bool CheckConnection(string url)
		{
			bool result = false;

			string msg = string.Format("Connection for url: '{0}' is OK", url);
			string err = string.Format("Connection for url: '{0}' is FAILED", url);			

			try
			{
				Logger.Instance.Info(string.Format("Checking connection for url: '{0}'", url));
			
				result = CustomWebClient.CheckConnection(url);
			}
			catch (WebException ex)
			{
				Logger.Instance.Error(ex);
				if (ex.Status == WebExceptionStatus.ServerProtocolViolation)
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			Logger.Instance.Info(result ? msg : err);

			return result;
		}

		public static void ShowNetworkErrorMessage(Window owner)
		{
			MessageBoxController controller = MessageBoxController.CreateOkMessageBox(owner, Resources.ChromeBrowser_ConnectionErrorMessage, true);

			controller.ShowDialog();
		}


		/// <summary>
		/// Maps the type to its controller class the same way Create does, then keeps only the
		/// undisposed controllers whose ChromeBrowserType matches. It returns null when none are
		/// registered, but can return an empty list when all of them are filtered out.
		/// </summary>
		public static List<ChromeBrowserController> FindAllVisibleBrowser(ChromeBrowserType type)
		{
			Type controllerType = null;

			switch (type)
			{
				case ChromeBrowserType.InClientRegistration:
					controllerType = typeof(ChromeBrowserRegistrationController);
					break;
				case ChromeBrowserType.NoteHistoryViewer:
					controllerType = typeof(ChromeBrowserNoteHistoryController);
					break;
                case ChromeBrowserType.Trunk:
                    controllerType = typeof(ChromeBrowserTrunkController);
                    break;
				default:
					controllerType = typeof(ChromeBrowserController);
					break;
			}

			var controllers = ExistingControllers.Instance.GetControllers(controllerType);

			if (controllers == null)
			{
				return null;
			}

			List<ChromeBrowserController> chromeBrowserControllers = controllers.Cast<ChromeBrowserController>().ToList();
			if (chromeBrowserControllers == null || chromeBrowserControllers.Count == 0)
			{
				return null;
			}

			return chromeBrowserControllers.Where(f => f != null && !f.Disposed && f.ChromeBrowserType == type).ToList();
		}

		/// <summary>
		/// Returns the first match, or null when the search returns null or an empty list.
		/// </summary>
		public static ChromeBrowserController FindFirstVisibleBrowser(ChromeBrowserType type)
		{
			ChromeBrowserController result = null;
			var controllers = FindAllVisibleBrowser(type);
			if (controllers != null && controllers.Count > 0)
			{
				result = controllers[0];
			}
			return result;
		}

		public void Show()
		{
			if (Disposed || IsShuttingDown)
			{
				return;
			}
			Control.Show();
		}

		/// <summary>
		/// When the window has an owner, that owner is replaced by GetTopWindow of it before the
		/// window is shown modally.
		/// </summary>
		public void ShowDialog()
		{
			if (Disposed || IsShuttingDown)
			{
				return;
			}

			if (Control.Owner != null)
			{
				Control.Owner = GetTopWindow(Control.Owner);
			}

			Control.ShowCustomDialog();
		}
	}

	public static class ChromeBrowserCommandParser
	{
		public static bool GetChromeBrowserCommand(Uri uri, out ChromeBrowserCallbackCommand cmd, out string data)
		{
			cmd = ChromeBrowserCallbackCommand.NotACommand;
			data = null;

			if (uri == null)
			{
				return false;
			}

			if (!uri.IsAbsoluteUri)
			{
				return false;
			}

			if (uri.Scheme != "native")
			{
				return false;
			}

			var authority = uri.Authority;
			if (string.IsNullOrEmpty(authority))
			{
				return false;
			}

			authority = authority.ToLower();
	
			switch (authority)
			{
				case "dologin":
					cmd = ChromeBrowserCallbackCommand.DoLogin;
					break;
				case "close":
					cmd = ChromeBrowserCallbackCommand.Close;
					break;
				case "sync":
					cmd = ChromeBrowserCallbackCommand.Sync;
					break;

				case "backgroundsync":
					cmd = ChromeBrowserCallbackCommand.BackgroundSync;
					break;

				case "registrationdone":
					cmd = ChromeBrowserCallbackCommand.RegistrationDone;
					break;

				default:
					return false;
			}

			// Removes leading slashes from the path, so "/a/b" becomes "a/b"; the result may be
			// empty.
			data = uri.AbsolutePath.TrimStart(new []{'/'});

			return true;
		}
	}
}
