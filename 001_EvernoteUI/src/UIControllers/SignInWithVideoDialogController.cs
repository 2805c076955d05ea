/*
 * Runs a WPF sign-in window: it checks the typed credentials, authenticates in the background and
 * opens the local database, or falls back to offline sign-in. It also hosts a welcome video,
 * in-client account registration in a browser window and clipping-error prompts. The constructor
 * wires every handler. control_Loaded then hides the main form, starts the video and sizes the
 * window. A sign-in click goes through ProcessCredentials, then AuthCallback on a worker thread,
 * then LoginByAuth on the UI thread. EnsureClosed reads _isReallyClose to decide whether closing
 * the dialog shuts the main form down or brings it back.
 */
namespace Evernote.UI.UIControllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Evernote.Common;
    using Evernote.Common.Constants;
    using Evernote.Common.Logging;
    using Evernote.Common.Utils;
    using Evernote.Core.Exceptions;
    using Evernote.Core.NativeObjects;
    using Evernote.UI.Controllers;
    using Evernote.UI.Dialogs;
    using Evernote.UI.Entities;
    using Evernote.UI.Properties;
    using Evernote.UI.UpdaterBlock;
    using Evernote.UI.Utils;

    using Microsoft.Win32;
    using Evernote.UI.Controls;

    /// <summary>
    /// Controller for SignInWithVideoDialog; its _control and Control members refer to the dialog
    /// window supplied through the base constructor.
    /// </summary>
    public class SignInWithVideoDialogController : BaseController<SignInWithVideoDialog>
    {
        /// <summary>
        /// Matches the signature of SyncController.Instance.Authenticate, so that method can be
        /// started with BeginInvoke and finished with EndInvoke inside AuthCallback.
        /// </summary>
        private delegate AuthResult Auth(string login, string password);
        private const bool UseInClientRegistration = true;
        /// <summary>
        /// Set to true in control_Loaded and to false only after a database opens successfully.
        /// EnsureClosed reads it to choose between closing the main form for good and restoring it.
        /// </summary>
        private bool _isReallyClose;

        /// <summary>
        /// Copied once from ApplicationContext.IsDeviceSpecific in the constructor;
        /// ApplyDeviceSpecific does nothing when it is false.
        /// </summary>
        private readonly bool _isDeviceSpecific;
        /// <summary>
        /// Holds the values ApplyDeviceSpecific last read; it stays null when none were returned.
        /// </summary>
        private DeviceSpecific? specific;
        /// <summary>
        /// Starts as ApplicationConstants.CreateAccountUri and may be replaced by a device-specific
        /// RegistrationUrl. It is passed to InClientRegister whenever either create-account link is
        /// clicked.
        /// </summary>
        private Uri _registrationUri;
        /// <summary>
        /// Assigned in control_Loaded and handed to the player by InitVideoSettings through
        /// SetDelegates, so player state changes arrive at OnMovieStateChanged.
        /// </summary>
        private SigninMovieCtrlWrapper.OnMovieStateChange _movieStateChanged;
        /// <summary>
        /// Guards EnsureClosed so the main-form close or restore runs once per load; control_Loaded
        /// resets it to false.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// When true, the constructor skips the video button handlers, control_Loaded skips video
        /// setup and installs the logging WndProc hook, and Dispose leaves the player alone.
        /// </summary>
        public static bool DisableSignInVideo { get; set; }

        private void AdjustMonitorPosition()
        {
            // With a single monitor the window keeps its normal startup placement.
            if (System.Windows.Forms.SystemInformation.MonitorCount > 1)
            {
                // Uses the centre of the main window's saved rectangle to find which screen the
                // user was last working on.
                var cp = GeometryUtils.GetCenterPoint((int)ApplicationContext.LeftWindow, (int)ApplicationContext.TopWindow, (int)ApplicationContext.WidthWindow, (int)ApplicationContext.HeightWindow);
                var scr = GeometryUtils.GetWorkingScreen(null, cp.X, cp.Y);
                // Falls back to the primary screen when no screen contains that centre point.
                scr = scr ?? System.Windows.Forms.Screen.PrimaryScreen;
                if (scr != null)
                {
                    // Centres the dialog inside that screen's working area. WindowStartupLocation
                    // must be Manual for the Top and Left values set here to take effect.
                    var newCenter = GeometryUtils.LocateAtCenter(scr.WorkingArea, Control);
                    Control.WindowStartupLocation = WindowStartupLocation.Manual;
                    Control.Top = newCenter.Y;
                    Control.Left = newCenter.X;
                }
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            try
            {
                // While the parent window is disabled, activating this dialog passes activation on
                // to the window GetTopWindow returns, so that window is brought forward instead.
                if (!IsParentWindowEnabled)
                {
                    var wnd = GetTopWindow();
                    if (wnd != null)
                        wnd.Activate();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void AdjustToInClientRegistration()
        {
            // Clearing NavigateUri and Tag on both create-account hyperlinks means ClickLink never
            // opens them in an external browser. It routes them to InClientRegister with
            // _registrationUri, which keeps its value.
            Control.lnkGetFreeEvernoteAccount.NavigateUri = null;
            Control.lnkDontHaveUsername.NavigateUri = null;
            Control.lnkGetFreeEvernoteAccount.Tag = null;
            Control.lnkDontHaveUsername.Tag = null;
        }

        private void ClickLink(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two create-account links always open the embedded registration window,
                // whatever their NavigateUri holds.
                if (sender == Control.lnkDontHaveUsername || sender == Control.lnkGetFreeEvernoteAccount)
                {
                    InClientRegister(Control, _registrationUri);
                    return;
                }

                Hyperlink lnk = (Hyperlink)sender;
                if (lnk.NavigateUri != null && !lnk.NavigateUri.IsAbsoluteUri)
                    Process.Start("http://" + lnk.NavigateUri);
            }
            catch (Win32Exception)
            { }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void Control_SetMonitorPosition(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Runs on every size change but skips the positioning while the layout has no
                // usable width or height yet.
                if (CustomConverter.IsNanOrInfinity(_control.ActualWidth) || CustomConverter.IsNanOrInfinity(_control.ActualHeight))
                    return;

                AdjustMonitorPosition();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // A one-shot handler: it waits until Left and Top hold real numbers, then
                // unsubscribes itself before doing any work.
                if (CustomConverter.IsNanOrInfinity(_control.Left) || CustomConverter.IsNanOrInfinity(_control.Top))
                    return;

                RemoveHandler(_control, FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(Control_SizeChanged));

                // If the software-update window is open, its position is adjusted relative to this
                // dialog. This is skipped while the application is shutting down or that
                // controller is disposed.
                var su = ExistingControllers.Instance.GetController<SoftwareUpdateController>();
                if (su != null && !su.Disposed && !IsShuttingDown)
                    BaseWindowDecorator.AdjustDialogPosition(su.Control, _control);
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        public void ShowAndActivate()
        {
            try
            {
                // An open registration browser takes priority. Bringing it forward keeps it on
                // top, because the sign-in window is hidden while registration runs.
                ChromeBrowserController registration =
                    ChromeBrowserController.FindFirstVisibleBrowser(ChromeBrowserType.InClientRegistration);

                if (registration != null)
                    registration.ShowWindowAndActivate();
                else
                    ShowWindowAndActivate();
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void control_StateChanged(object sender, EventArgs e)
        {
            try
            {
                // restore when minimized
                if (_control.Top < -20000 || _control.Left < -20000)
                {
                    // Math.Abs keeps the position non-negative when the window is wider or taller
                    // than the primary screen.
                    _control.Left = Math.Abs((SystemParameters.PrimaryScreenWidth - _control.ActualWidth) / 2);
                    _control.Top = Math.Abs((SystemParameters.PrimaryScreenHeight - _control.ActualHeight) / 2);
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Recomputes the video size and window width for the new screen dimensions.
                SetSizeWindow();
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void OnMovieStateChanged(string state)
        {
            try
            {
                Logger.Instance.Info(string.Format("SignIn.VideoStateChanged state: '{0}'", state));

                // When the media ends, the video surface is hidden and the play/pause check box is
                // set back to checked with the Play tooltip. The next click then unchecks it and
                // takes the Play branch of btnPlayAndPause_Click.
                if (state == "wmppsMediaEnded")
                {
                    _control.movie.Visibility = Visibility.Collapsed;
                    _control.cbPlayAndPause.ToolTip = Resources.SignInDialog_Play;
                    _control.cbPlayAndPause.IsChecked = true;
                }
                else if (state == "wmppsPlaying")
                {
                    _control.movie.Visibility = Visibility.Visible;
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private static void OnGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // if navigation through tab add content to password box
                if (Keyboard.IsKeyDown(Key.Tab))
                    ((PasswordBox)sender).SelectAll();
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        public bool CanPlayVideo()
        {
            // Video is playable only if wmp.dll exists in the system directory, its product major
            // version is at least 9, and the video link is reachable. For example, version 12.x
            // passes the version check and 8.x fails it.
            string dllPath = Path.Combine(Environment.SystemDirectory, "wmp.dll");

            if (!File.Exists(dllPath))
                return false;

            var wmp = FileVersionInfo.GetVersionInfo(dllPath);

            // minimum version is 9.0
            if (wmp.ProductMajorPart < 9)
                return false;

            return ApplicationController.HasInternetConnection(ApplicationConstants.WelcomeEvernoteVideoLink.ToString());
        }

        private static void OnLostFocus(object sender, RoutedEventArgs e)
        { }

        private void ApplyDeviceSpecific()
        {
            try
            {
                // Only device-specific installs override the dialog's text, image and links.
                if (!_isDeviceSpecific) 
                    return;

                specific = ApplicationContext.GetDeviceSpecificValues();

                if (null == specific)
                    return;

                var ds = specific.Value;
                // Each value is applied only when it is non-empty, so a missing value keeps the
                // default text, title, image or link.
                if (!string.IsNullOrEmpty(ds.WelcomeMessage))
                    _control.txtHeader.Text = ds.WelcomeMessage;

                if (!string.IsNullOrEmpty(ds.LoginApplicationTitle))
                    _control.Title = ds.LoginApplicationTitle;

                if (!string.IsNullOrEmpty(ds.ImageFilePath) && File.Exists(ds.ImageFilePath))
                {
                    // need to load the content of the image by the loader
                    byte[] image = File.ReadAllBytes(ds.ImageFilePath);
                    _control.titleSide.Tag = image;
                }

                // The registration URL goes into the Tag of both text links and the NavigateUri of
                // both hyperlinks. The constructor's later call to AdjustToInClientRegistration
                // clears the hyperlink URIs again, but _registrationUri keeps the value for
                // InClientRegister.
                if (!string.IsNullOrEmpty(ds.RegistrationUrl))
                {
                    _control.txtGetFreeEvernoteAccountLink.Tag = ds.RegistrationUrl;
                    _control.txtDontHaveUsernameLink.Tag = ds.RegistrationUrl;
                    // RelativeOrAbsolute accepts a host-only value such as "example.host/join".
                    // Such a relative value later has a scheme prefixed by ClickLink or
                    // InClientRegister.
                    _registrationUri = new Uri(ds.RegistrationUrl, UriKind.RelativeOrAbsolute);
                    _control.lnkGetFreeEvernoteAccount.NavigateUri = _registrationUri;
                    _control.lnkDontHaveUsername.NavigateUri = _registrationUri;
                }

                // The home-page link replaces both the displayed text and the click target,
                // overriding the host literal set in the constructor.
                if (!string.IsNullOrEmpty(ds.HomePageLink))
                {
                    _control.txtGetEvernoteLink.Text = ds.HomePageLink;
                    _control.txtGetEvernoteLink.Tag = ds.HomePageLink;
                    _control.lnkGetEvernote.NavigateUri = new Uri(ds.HomePageLink, UriKind.RelativeOrAbsolute);
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private static void AppendReferralCodeSignature(ref string url)
        {
            string referralCode = GlobalWrapper.GetReferralSignature();

            if (string.IsNullOrEmpty(referralCode))
                return;

            // avoid adding the "referralProof" parameter several times.
            if (url.Contains("referralProof"))
                return;

            if (url.Contains("?"))
                url += "&referralProof=" + referralCode;
            else
                url += "?referralProof=" + referralCode;
        }

        private void cbReplay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every player call in this controller sits between Enabled(true) and
                // Enabled(false). The finally block ensures the player is disabled again even when
                // RePlay throws.
                try
                {
                    _control.movie.SignInMovie.Enabled(true);
                    _control.movie.SignInMovie.RePlay();
                }
                finally
                {
                    _control.movie.SignInMovie.Enabled(false);
                }
                // After a replay the video is running, so the button is unchecked and shows the
                // Pause tooltip.
                _control.cbPlayAndPause.ToolTip = Resources.SignInDialog_Pause;
                _control.cbPlayAndPause.IsChecked = false;
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void control_RunLink(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two create-account text links are ignored here; their navigation goes
                // through the hyperlinks and InClientRegister.
                if (sender == Control.txtDontHaveUsernameLink || sender == Control.txtGetFreeEvernoteAccountLink)
                    return;

                var run = (FrameworkElement) sender;
                if (run.Tag != null)
                {
                    string link = run.Tag.ToString();
                    string replacementUrl = ApplicationConstants.Instance.EvernoteWebServer;
                    if (replacementUrl != "www.notesapp.example")
                    {
                        link = link.Replace("www.notesapp.example", replacementUrl);                                        
                    }

                    AppendReferralCodeSignature(ref link);

                    Process.Start(link);
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private static void control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F1 opens help from anywhere in the dialog, because this handler sees the key in
                // the preview phase.
                if (e.Key == Key.F1)
                    AppCommands.Instance.Help();
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void control_MenuItemClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Menu items carry their MenuItemSort value in Tag. Items without a Tag are
                // ignored, and a failed cast is caught and logged below.
                MenuItem menu = (MenuItem) e.OriginalSource;
                if (menu.Tag != null)
                {
                    switch ((MenuItemSort) menu.Tag)
                    {
                        case MenuItemSort.About:
                        {
                            AppCommands.Instance.ShowAboutDialog(_control);
                        }
                            break;

                        case MenuItemSort.CheckForUpdates:
                        {
                            ApplicationUpdater.Instance.BeginCheckForUpdates(true);
                        }
                            break;

                        case MenuItemSort.Exit:
                        {
                            // Closing here goes through SignInDialog_Closed and EnsureClosed.
                            // Because _isReallyClose is still true, the main form is closed as
                            // well.
                            _control.Close();
                        }
                            break;

                        case MenuItemSort.OnlineHelp:
                        {
                            AppCommands.Instance.Help();
                        }
                            break;

                        case MenuItemSort.Option:
                        {
                            AppCommands.Instance.ShowApplicationOptions(_control);
                        }
                            break;

                        case MenuItemSort.ReleaseNotes:
                        {
                            ReleaseNotesDialogController.ShowDialog(_control);
                        }
                            break;

                        case MenuItemSort.TechSupport:
                        {
                            Process.Start(ApplicationConstants.GetEvernoteLink(ApplicationConstants.EvernoteLink.TechSupport));
                        }
                            break;

                        case MenuItemSort.ActivityLog:
                        {
                            AppCommands.Instance.ShowActivityLog(_control);
                        }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void btnMute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only when the volume check box has a definite checked state.
                bool? video = _control.cbVolume.IsChecked;
                if (video != null)
                {
                    try
                    {
                        _control.movie.SignInMovie.Enabled(true);
                        _control.movie.SignInMovie.MuteOrUnmute();
                    }
                    finally
                    {
                        _control.movie.SignInMovie.Enabled(false);
                    }
                    // The tooltip follows the check state: unchecked shows the Sound text, checked
                    // shows the Mute text.
                    _control.cbVolume.ToolTip = !_control.cbVolume.IsChecked.Value ? Resources.SignInDialog_Sound : Resources.SignInDialog_Mute;
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void btnPlayAndPause_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The player is enabled for the whole handler and disabled again by the outer
                // finally on every path.
                _control.movie.SignInMovie.Enabled(true);
                // A checked box means the user asked to pause. A playing video is toggled with
                // PlayOrPause, and a video in any other state is stopped.
                if (_control.cbPlayAndPause.IsChecked == true && _control.cbPlayAndPause.IsChecked != null)
                {
                    _control.cbPlayAndPause.ToolTip = Resources.SignInDialog_Play;
                    SigninMovieCtrlWrapper.WMPPlayState state = _control.movie.SignInMovie.GetPlayState;
                    if (state == SigninMovieCtrlWrapper.WMPPlayState.wmppsPlaying)
                        _control.movie.SignInMovie.PlayOrPause();
                    else
                        _control.movie.SignInMovie.Stop();
                }
                else
                {
                    // An unchecked box starts playback, and the tooltip switches to Pause.
                    _control.movie.SignInMovie.Play();
                    _control.cbPlayAndPause.ToolTip = Resources.SignInDialog_Pause;
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            finally
            {
                _control.movie.SignInMovie.Enabled(false);
            }
        }

        /// <summary>
        /// Opens the embedded registration page, or just brings an already open registration window
        /// forward. The owner is hidden while registration runs and shown again by
        /// ChromeBrowser_Closed.
        /// </summary>
        public void InClientRegister(Window owner, Uri registrationUri)
        {
            var registration = ChromeBrowserController.FindFirstVisibleBrowser(ChromeBrowserType.InClientRegistration);

            if (registration == null)
            {
                string registrationUrl = null;

                string overridenRegistrationUrl = ApplicationContext.OverridenRegistrationUrl;
                Uri overridenRegistrationUri;

                // An absolute OverridenRegistrationUrl from the application context takes
                // precedence over the caller's URI.
                if (Uri.TryCreate(overridenRegistrationUrl, UriKind.Absolute, out overridenRegistrationUri))
                {
                    registrationUri = overridenRegistrationUri;
                }

                if(!registrationUri.IsAbsoluteUri)
                    registrationUrl = "https://" + registrationUri;
                else
                    registrationUrl = registrationUri.ToString();

                if (string.IsNullOrEmpty(registrationUrl))
                {
                    Logger.Instance.Error("InClient Registration Url is empty.");
                    return;
                }

                // The embed layout flag is added only when it is not already present, checked
                // case-insensitively, with "&" or "?" chosen by whether a query exists.
                if(!registrationUrl.ToLower().Contains("layout=embed"))
                {
                    registrationUrl += (registrationUrl.Contains("?") ? '&' : '?') + "layout=embed";
                }

                AppendReferralCodeSignature(ref registrationUrl);

                // Without a reachable registration page the user sees the network error and no
                // browser window is created.
                if (!ChromeBrowserController.CheckConnection(registrationUrl))
                {
                    ChromeBrowserController.ShowNetworkErrorMessage(owner);
                    return;
                }

                registration = ChromeBrowserController.Create(owner, ChromeBrowserType.InClientRegistration);
                registration.LoadUrl(registrationUrl);
                // The window opens at 950 by 560 and is centred on its owner.
                registration.SetInitialSize(new System.Windows.Size(950, 560), false, true);
                registration.Control.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                registration.Control.Title = Resources.ChromeBrowser_CreateAccount_Title;
                registration.Show();

                // The page reports completion through a custom URI. controller_CustomUriReceived
                // turns a RegistrationDone command into an automatic sign-in.
                registration.CustomUriReceived += controller_CustomUriReceived;

                if (owner != null)
                {
                    // Forces the play/pause box into its checked state and runs the click handler
                    // so the video is paused or stopped before the owner is hidden.
                    _control.cbPlayAndPause.IsChecked = true;
                    btnPlayAndPause_Click(_control.cbPlayAndPause, null);

                    owner.Hide();
                    
                    registration.Control.Closed += ChromeBrowser_Closed;
                }
            }
            else
            {
                registration.ShowWindowAndActivate();
            }
        }

        private void ChromeBrowser_Closed(object sender, EventArgs e)
        {
            try
            {
                var wnd = (Window) sender;
                if (wnd != null)
                {
                    // Unsubscribes first so this handler runs once per browser window.
                    wnd.Closed -= ChromeBrowser_Closed;

                    // The owner is shown again only while this controller is alive and the
                    // application is not shutting down.
                    if (!Disposed && !IsShuttingDown && wnd.Owner != null)
                        wnd.Owner.Show();
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void controller_CustomUriReceived(ChromeBrowserController browser, Uri url)
        {
            try
            {
                // The password is read from the registration page's DOM before the command is
                // parsed, so it can be used to sign in.
                string password = ((ChromeBrowserRegistrationController)browser).GetDomPassword();

                ChromeBrowserCallbackCommand command;
                string data;

                if (ChromeBrowserCommandParser.GetChromeBrowserCommand(url, out command, out data))
                {
                    // Only RegistrationDone is acted on, and the parsed data is used as the login.
                    // BeginInvoke defers the sign-in so it runs after this callback returns.
                    if (command == ChromeBrowserCallbackCommand.RegistrationDone)
                    {
                        BeginInvoke(new Action<string, string>(RegistrationSuccessful), data, password);
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void RegistrationSuccessful(string login, string password)
        {
            try
            {
                // Fills in the new account's credentials as if the user had typed them. The closed
                // registration window then shows the sign-in dialog again through
                // ChromeBrowser_Closed.
                Control.txbUserName.Text = login;
                Control.pbPassword.Password = password;

                CloseRegistrationWindow();

                // A freshly registered account is always signed in with the stay-signed-in box
                // checked.
                _control.cbStaySignedIn.IsChecked = true;
                btnSignIn_Click(Control.btnSignIn, null);
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void CloseRegistrationWindow()
        {
            try
            {
                ChromeBrowserController registration =
                    ChromeBrowserController.FindFirstVisibleBrowser(ChromeBrowserType.InClientRegistration);

                if (registration != null)
                    registration.Control.Close();
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        public override void Dispose()
        {
            try
            {
                // Detaches every handler added with the += operator in the constructor or
                // control_Loaded. This matters most for the static SystemEvents and
                // ClipperController events, which would otherwise keep calling into a disposed
                // controller.
                SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

                _control.lnkGetEvernote.Click -= ClickLink;
                _control.lnkDontHaveUsername.Click -= ClickLink;
                _control.lnkGetFreeEvernoteAccount.Click -= ClickLink;
                _control.Activated -= OnActivated;

                if (!DisableSignInVideo)
                {
                    try
                    {
                        // Stops the video before disposing the movie host. The finally block
                        // disposes the host even when Stop throws.
                        _control.movie.SignInMovie.Enabled(true);
                        _control.movie.SignInMovie.Stop();
                    }
                    finally
                    {
                        _control.movie.Dispose();
                    }
                }

                ClipperController.ClipperFailed -= ShowClipperErrorMessage;

                // The Closed handler is removed first, so EnsureClosed is called directly. If the
                // window never closed, the main form is still closed or restored exactly once.
                _control.Closed -= SignInDialog_Closed;
                EnsureClosed();

                _control.MenuItemClick -= control_MenuItemClick;
                _control.StateChanged -= control_StateChanged;

                MainFormController mf = ExistingControllers.Instance.GetController<MainFormController>();
                if (mf != null)
                {
                    mf.BeforeReallyClose -= controller_BeforeReallyClose;
                }
                base.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Chooses the largest video size that fits across the primary screen next to the fixed
        /// side panels, then sets the window width to match. The finally block always re-centres
        /// the window and locks ResizeMode to CanMinimize, even when there is no player.
        /// </summary>
        private void SetSizeWindow()
        {
            try
            {
                double width = SystemParameters.PrimaryScreenWidth;

                if (_control.movie != null && _control.movie.SignInMovie != null)
                {
                    try
                    {
                        _control.movie.SignInMovie.Enabled(true);
                        // Resizing is allowed only while the width is being changed here, and is
                        // set back to CanMinimize afterwards.
                        _control.ResizeMode = ResizeMode.CanResize;
                        IDictionary<int, int> sizeInWindow = new Dictionary<int, int>
                                                                {
                                                                    {400, 300},
                                                                    {320, 240},
                                                                    {176, 144},
                                                                    {160, 120}
                                                                };

                        // side panels have fixed width and margins
                        double left = 0;
                        // Sums the minimum widths and margins of the fixed panels. Whatever
                        // remains of the screen width is the space available for the video.
                        left += _control.middleGrid.MinWidth + _control.middleGrid.Margin.Left + _control.middleGrid.Margin.Right;
                        left += _control.rightGrid.MinWidth + _control.rightGrid.Margin.Left + _control.rightGrid.Margin.Right;
                        left += _control.leftGrid.Margin.Left + _control.leftGrid.Margin.Right;
                        left += _control.movieGrid.Margin.Left + _control.movieGrid.Margin.Right;

                        double gridWidth = width - left;

                        double newWidth = 0;
                        double newHeight = 0;
                        // Takes the first table entry whose width is smaller than the space
                        // available. For example, a 1280-pixel screen with 700 pixels of panels
                        // leaves 580, which gives 400 by 300.
                        foreach (var size in sizeInWindow)
                        {
                            if (gridWidth > size.Key)
                            {
                                gridWidth = size.Key;
                                newWidth = size.Key;
                                newHeight = size.Value;
                                break;
                            }
                        }
                        // When even 160 does not fit, for example with 150 pixels left, the
                        // smallest size of 160 by 120 is used anyway.
                        if (newWidth == 0d)
                        {
                            gridWidth = 160;
                            newWidth = 160;
                            newHeight = 120;
                        }

                        //set new width height and adjust whole window
                        _control.titleSide.Width = gridWidth;
                        _control.titleSide.Height = newHeight;
                        // The window width is the chosen video width plus the fixed panel space,
                        // so the video area ends up exactly gridWidth wide.
                        _control.Width = gridWidth + left;
                        _control.ResizeMode = ResizeMode.CanMinimize;
                    }
                    finally
                    {
                        _control.movie.SignInMovie.Enabled(false);
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            finally
            {
                AdjustMonitorPosition();
                _control.ResizeMode = ResizeMode.CanMinimize;
            }
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A reload resets the close guard, so EnsureClosed can run again for this showing.
                _isClosed = false;
                Logger.Instance.Info("SiginIn control loaded");
                if (DisableSignInVideo)
                {
                    var wih = new WindowInteropHelper(Control);
                    var hwndSource = HwndSource.FromHwnd(wih.Handle);
                    if (hwndSource != null)
                        hwndSource.AddHook(WndProcHook);
                }

                // The loaded handler removes itself, so the setup below runs only once.
                RemoveHandler(_control, FrameworkElement.LoadedEvent, new RoutedEventHandler(control_Loaded));

                // Until a database opens, closing the dialog counts as quitting, and EnsureClosed
                // will close the main form for good.
                _isReallyClose = true;
                if (!DisableSignInVideo)
                {
                    _movieStateChanged = OnMovieStateChanged;
                    // If the player does not exist yet, setup is queued at Loaded priority so it
                    // runs once the pending layout work has finished.
                    if (_control.movie.SignInMovie != null)
                        InitVideoSettings();
                    else
                    {
                        var conn = new Action(InitVideoSettings);
                        BeginInvoke(conn, DispatcherPriority.Loaded);
                    }
                }

                MainFormController mainForm = ExistingControllers.Instance.GetController<MainFormController>();
                if (mainForm != null)
                {
                    // Moves the main form off-screen and hides it, while keeping it in the
                    // taskbar, for as long as sign-in is shown.
                    mainForm.Control.Top = -32000;
                    mainForm.Control.Left = -32000;
                    mainForm.Control.Visibility = Visibility.Hidden;
                    mainForm.Control.ShowInTaskbar = true;
                    // If the main form is already closing for good, the dialog closes at once.
                    // Otherwise it subscribes so the dialog closes when the main form does.
                    if (mainForm.ReallyCloseWindow)
                    {
                        _control.Close();
                    }
                    else
                    {
                        mainForm.BeforeReallyClose += controller_BeforeReallyClose;
                    }
                }

                // Sets Left to half of the screen width left over after the panel widths and
                // margins, which places the window horizontally.
                double width = SystemParameters.PrimaryScreenWidth - (
                        _control.leftGrid.ActualWidth +
                        _control.layoutGetFreeEvernoteAccount.ActualWidth +
                        _control.rightGrid.ActualWidth +
                        _control.middleGrid.Margin.Left +
                        _control.middleGrid.Margin.Right +
                        _control.leftGrid.Margin.Left + 
                        _control.leftGrid.Margin.Right + 
                        _control.rightGrid.Margin.Left + 
                        _control.rightGrid.Margin.Right
                    );

                _control.Left = width / 2;

                Logger.Instance.Info("SiginIn control loaded event handled");

                // add handler to display error msg when clipping failed
                ClipperController.ClipperFailed += ShowClipperErrorMessage;
                
                // A clipping error raised before this dialog loaded is reported now. If a clipping
                // message box is already open, the dialog is only activated.
                if (ApplicationController.Instance.WebClippingErrorFlag)
                {
                    if (!HasClippingMessageBox)
                        ShowClipperErrorMessage();
                    else
                        _control.Activate();
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void InitVideoSettings()
        {
            try
            {
                try
                {
                    // Setup may run late through BeginInvoke, so it is skipped when the controller
                    // was disposed or the application is shutting down in the meantime.
                    if (Disposed || IsShuttingDown)
                        return;

                    if (_control.movie.SignInMovie == null)
                        return;

                    _control.movie.SignInMovie.Enabled(true);
                    // Registers the state callback before opening the URL, so the first playing
                    // and ended states reach OnMovieStateChanged.
                    _control.movie.SignInMovie.SetDelegates(_movieStateChanged);

                    _control.movie.SignInMovie.OpenUrl(ApplicationConstants.WelcomeEvernoteVideoLink.ToString());
                    _control.movie.SignInMovie.FullScreen(false);

                    // Only the first sign-in plays the video automatically. Later sign-ins stop
                    // it, and the check box keeps its checked (paused) state with the Play
                    // tooltip.
                    if (!FirstSignIn)
                    {
                        _control.movie.SignInMovie.Stop();
                        _control.cbPlayAndPause.ToolTip = Resources.SignInDialog_Play;
                    }
                    else
                    {
                        _control.cbPlayAndPause.ToolTip = Resources.SignInDialog_Pause;
                        _control.cbPlayAndPause.IsChecked = false;
                    }
                }
                catch (Exception error)
                {
                    Logger.Instance.Error(error);
                }
            }
            finally
            {
                // Window sizing runs only after the player exists, because SetSizeWindow reads its
                // size table only when SignInMovie is present.
                if (_control.movie.SignInMovie != null)
                {
                    _control.movie.SignInMovie.Enabled(false);
                    SetSizeWindow();
                }
            }
        }


        /// <summary>
        /// Show error message when clipping failed
        /// </summary>
        private void ShowClipperErrorMessage()
        {
            try
            {
                // The prompt is queued for ApplicationIdle, and the flag is cleared at once so
                // control_Loaded does not report the same failure a second time.
                BeginInvoke(new Action(ProcessClipperMessageInternal), DispatcherPriority.ApplicationIdle);
                ApplicationController.Instance.WebClippingErrorFlag = false;
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        /// <summary>
        /// Internal method for showing error message when clipping failed
        /// </summary>
        private void ProcessClipperMessageInternal()
        {
            try
            {
                var clippingMessage = GetVisibleClipWhenLoggedOutMessageBox();

                // An existing clipping prompt is reactivated instead of opening a second one.
                if (clippingMessage != null)
                {
                    RetAction<bool> ra = clippingMessage.Control.Activate;
                    BeginInvoke(ra, DispatcherPriority.ApplicationIdle);
                    return;
                }

                // Sign in / create account browser should be parent window for clipping error dialog 
                var browser = ChromeBrowserController.FindFirstVisibleBrowser(ChromeBrowserType.InClientRegistration);

                // The registration browser, when open, owns the prompt, because the sign-in window
                // is hidden while registration runs.
                Window owner = browser != null ? browser.Control : Control;
                
                // there's no such modal dialog, so let's show one
                clippingMessage = MessageBoxController.CreateMessageBoxSmall(
                    browser == null ? GetTopWindow() : owner,
                    Resources.MessageBoxController_LoginBeforeClipping, MessageBoxButton.OK);
                // LogicalOwner and MessageType are set before showing. The MessageType is what
                // GetVisibleClipWhenLoggedOutMessageBox searches for.
                clippingMessage.LogicalOwner = owner;
                clippingMessage.MessageType = MessageBoxController.MessageBoxType.ClipWhenLogedOut;

                // ShowDialog is queued rather than called, so this method returns before the modal
                // loop starts, and the sign-in window is then raised and un-minimized.
                RetAction<MessageBoxResult> ra2 = clippingMessage.ShowDialog;
                BeginInvoke(ra2, DispatcherPriority.ApplicationIdle);
                Control.Activate();
                Control.WindowState = WindowState.Normal;
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        /// <summary>
        /// Gives back message box controller with clipping warning message, if exists
        /// </summary>
        /// <returns>Controller, if such controller is visible, null otherwise</returns>
        private MessageBoxController GetVisibleClipWhenLoggedOutMessageBox()
        {
            var messageBoxControllers = ExistingControllers.Instance.GetControllers<MessageBoxController>();

            // Returns the first message box controller marked ClipWhenLogedOut, or null when there
            // is none or no list is returned.
            if (messageBoxControllers != null)
                return messageBoxControllers.Find(c => c.MessageType == MessageBoxController.MessageBoxType.ClipWhenLogedOut);

            return null;
        }

        // method to determine if we have a clipping message box open
        private bool HasClippingMessageBox
        {
            get { return GetVisibleClipWhenLoggedOutMessageBox() != null; }
        }

        private IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // Logs each window message by name and returns zero without setting handled, so every
            // message still goes through normal processing.
            Logger.Instance.Info(string.Format("SignInDialog WndProc: msg:{0}, wparam:{1}, lparam:{2}",
                (Evernote.Common.Utils.WinAPI.WinMessages)msg, wparam, lparam));

            return IntPtr.Zero;
        }

        private void ValidateInput()
        {
            try
            {
                // Sign-in and stay-signed-in are enabled only for a non-blank user name and a
                // password of at least six characters. For example, "user" with "abc12" (five
                // characters) stays disabled, and "abc123" enables both.
                _control.cbStaySignedIn.IsEnabled = _control.btnSignIn.IsEnabled =
                    !string.IsNullOrEmpty(_control.txbUserName.Text.Trim()) &&
                    (_control.pbPassword.Password.Length >= 6);
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void SignInDialog_Closed(object sender, EventArgs e)
        {
            EnsureClosed();
        }

        private void EnsureClosed()
        {
            try
            {
                // Guards against running twice, for example once from the Closed event and again
                // from Dispose.
                if (_isClosed)
                    return;

                _isClosed = true;

                MainFormController mainForm = ExistingControllers.Instance.GetController<MainFormController>();
                if (mainForm != null)
                {
                    // While _isReallyClose is true no database was opened, so the main form
                    // closes. After a successful sign-in it gets its placement back and is made
                    // visible.
                    if (_isReallyClose)
                        mainForm.ReallyClose();
                    else
                    {
                        mainForm.RestorePlacement();
                        mainForm.Control.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            finally
            {
                // Set again in finally so a failure part-way through still counts as closed.
                _isClosed = true;
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            try
            {
                ValidateInput();

                // Only a change to the user-name box alters tab behaviour. While the user name is
                // empty the password box uses Contained tab navigation, and once text exists it
                // uses Continue.
                if (!(sender is PasswordBox))
                {
                    var txt = (TextBox) sender;
                    if (string.IsNullOrEmpty(txt.Text))
                        KeyboardNavigation.SetTabNavigation(_control.pbPassword, KeyboardNavigationMode.Contained);
                    else
                        KeyboardNavigation.SetTabNavigation(_control.pbPassword, KeyboardNavigationMode.Continue);
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void controller_BeforeReallyClose()
        {
            try
            {
                if (_control != null && _control.Dispatcher != null)
                {
                    // The main form may announce its close from another thread, so the dialog is
                    // closed through Invoke on its dispatcher.
                    Invoke(new Action(_control.Close));
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void btnSignIn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedDatabase = _control.txbUserName.Text;
                Password = _control.pbPassword.Password;

                try
                {
                    // The login is the user-name entry without any extension or directory; for
                    // example "notes.db" gives "notes". A path that cannot be parsed leaves Login
                    // empty, and ProcessCredentials then reports a wrong user name.
                    Login = Path.GetFileNameWithoutExtension(SelectedDatabase);
                }
                catch
                {
                    Login = string.Empty;
                }

                // Input stays disabled while authentication runs. EnableInput(true) from
                // LoginByAuth or the failure paths turns it back on.
                EnableInput(false);

                ProcessCredentials();

                // Runs after ProcessCredentials returns, even when an error path there has already
                // re-enabled input.
                _control.cbStaySignedIn.IsEnabled = false;
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private void EnableInput(bool enabled)
        {
            try
            {
                if (Disposed)
                    return;

                _control.pbPassword.IsEnabled = enabled;
                _control.txbUserName.IsEnabled = enabled;
                if (enabled)
                {
                    ValidateInput();
                }
                else
                {
                    _control.cbStaySignedIn.IsEnabled = _control.btnSignIn.IsEnabled = false;
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        private bool ProcessCredentials()
        {
            try
            {
                // Authenticates online only when the web server is reachable. Otherwise it goes
                // straight to the offline sign-in prompt.
                if (ApplicationController.HasInternetConnection(ApplicationConstants.Instance.EvernoteWebServer))
                {
                    if (string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(Login))
                    {
                        EnableInput(true);
                        // An empty login is reported as a wrong user name and its box is selected
                        // and focused. An empty password is reported as a wrong password.
                        _control.lbLoginError.Content = string.IsNullOrEmpty(Login) ? Resources.SignInDialog_WrongUsername : Resources.SignInDialog_WrongPassword;
                        if (string.IsNullOrEmpty(Login))
                        {
                            _control.txbUserName.SelectAll();
                            _control.txbUserName.Focus();
                        }
                        return false;
                    }
                    else
                    {
                        try
                        {
                            // fix issue with auth
                            Auth method = SyncController.Instance.Authenticate;
                            // Starts authentication on a worker thread. The delegate itself is
                            // passed as the state, so AuthCallback can call EndInvoke on it.
                            method.BeginInvoke(Login, Password, AuthCallback, method);
                        }
                        catch (Core.Exceptions.AuthenticationException error)
                        {
                            EnableInput(true);
                            Logger.Instance.Error(error);
                        }
                    }
                }
                else
                {
                    return SignInWithoutInternet();
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            // Reached after authentication has been started, or after an error. The method returns
            // false because the outcome arrives later in LoginByAuth.
            _control.pbPassword.Focus();
            return false;
        }

        /// <summary>
        /// Returns true only when the OK path opens the database and closes the dialog, or when the
        /// prompt returns anything other than OK or Cancel. If the database file is missing, the
        /// input is re-enabled and false is returned without any message.
        /// </summary>
        private bool SignInWithoutInternet()
        {
            string fullpath = null;
            // With no user name, fullpath stays null, File.Exists(null) is false, and the method
            // re-enables input and returns false.
            if (!string.IsNullOrEmpty(SelectedDatabase))
            {
                fullpath = ApplicationContext.GetFullDatabaseFileName(SelectedDatabase);
            }

            if (File.Exists(fullpath))
            {
                MessageBoxController msgNoConnection = MessageBoxController.CreateNoConnectionMessageBox(GetParentWindow());
                MessageBoxResult result = msgNoConnection.ShowDialog();
                if (result == MessageBoxResult.OK)
                {
                    if (string.IsNullOrEmpty(SelectedDatabase))
                    {
                        _control.btnSignIn.IsEnabled = true;
                        return false;
                    }

                    // The database path is computed again after the modal prompt, and an error
                    // shown earlier is cleared.
                    fullpath = ApplicationContext.GetFullDatabaseFileName(SelectedDatabase);
                    _control.lbLoginError.Content = string.Empty;
                    if (File.Exists(fullpath))
                    {
                        bool storePassword = _control.cbStaySignedIn.IsChecked == true;
                        var ctx = ApplicationController.Instance.CurrentContext;
                        ctx.UserName = Login;
                        ctx.Password = Password;
                        ctx.StorePassword = storePassword;
                        // The password is passed to OpenDatabase only when stay-signed-in is
                        // checked. If opening fails, the dialog stays open with input enabled.
                        if (!Facade.OpenDatabase(fullpath, Login, storePassword ? Password : null, _control))
                        {
                            EnableInput(true);
                            return false;
                        }
                        // Clearing _isReallyClose before closing makes EnsureClosed restore the
                        // main form rather than shut it down.
                        _isReallyClose = false;
                        _control.Close();
                    }
                    else
                    {
                        EnableInput(true);
                        _control.lbLoginError.Content = Resources.SignInDialog_WrongUsername;
                        return false;
                    }
                    return true;
                }

                if (result == MessageBoxResult.Cancel)
                {
                    EnableInput(true);
                    return false;
                }
            }
            else
            {
                EnableInput(true);
                return false;
            }
            return true;
        }

        private void AuthCallback(IAsyncResult ar)
        {
            // AuthCallback runs on a worker thread, so the result is passed to LoginByAuth on the
            // dialog's thread through Invoke.
            var invoke = new Action<AuthResult>(LoginByAuth);

            try
            {
                if (ar != null)
                {
                    Auth md = ar.AsyncState as Auth;
                    if (md != null)
                    {
                        var result = md.EndInvoke(ar);
                        Invoke(invoke, result);
                    }
                }
            }
            catch (AuthenticationException error)
            {
                // An authentication exception from EndInvoke is turned into ResultOther, which
                // leads LoginByAuth to the offline fallback. Any other exception is only logged.
                Invoke(invoke, AuthResult.ResultOther);
                Logger.Instance.Error(error);
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        public bool ConfirmEvernote31DatabaseCopy(string databaseFile)
        {
            var msgBox = MessageBoxController.CreateConfirm31DBCopyMessageBox(GetParentWindow(), databaseFile);
            MessageBoxResult result = msgBox.ShowDialog();

            // Only an explicit Yes allows the copy.
            return result == MessageBoxResult.Yes;
        }

        private void LoginByAuth(AuthResult result)
        {
            try
            {
                string fullpath = ApplicationContext.GetFullDatabaseFileName(SelectedDatabase);

                if (result == AuthResult.ResultSuccess)
                {
                    string path = Path.GetDirectoryName(fullpath);
                    // Without write access to the database folder the user may cancel, which ends
                    // the sign-in. Otherwise, after the options dialog (shown on OK) or another
                    // answer, the whole success path is run again through recursion and the folder
                    // is rechecked.
                    if (!ApplicationController.Instance.CheckDirectoryWritePermission(path))
                    {
                        MessageBoxController msgDoesntHaveAccessToFolder = MessageBoxController.CreateDoesntHaveAccessToFolder(GetParentWindow(), path);
                        MessageBoxResult msgResaultHaveAccessToFolder = msgDoesntHaveAccessToFolder.ShowDialog();
                        if (msgResaultHaveAccessToFolder == MessageBoxResult.Cancel)
                            return;
                        if (msgResaultHaveAccessToFolder == MessageBoxResult.OK)
                        {
                            OptionsDialogController controller = OptionsDialogController.CreateDialog(GetParentWindow());
                            controller.ShowDialog();
                        }
                        LoginByAuth(result);
                        return;
                    }
                    _control.lbLoginError.Content = string.Empty;
                    // When no database exists yet for this user, the older-format file is copied
                    // into place, but only if it exists and the user confirms.
                    if (!File.Exists(fullpath))
                    {
                        string evernote31file = ApplicationContext.GetFullEvernote31DatabaseFileName(SelectedDatabase);
                        if (File.Exists(evernote31file) && ConfirmEvernote31DatabaseCopy(evernote31file))
                        {
                            File.Copy(evernote31file, fullpath);
                        }
                    }
                    bool storePassword = _control.cbStaySignedIn.IsChecked == true;
                    // The database is opened before the credentials are stored in the current
                    // context. On failure the dialog stays open, and the finally block re-enables
                    // input.
                    if (!Facade.OpenDatabase(fullpath, Login, storePassword ? Password : null, _control))
                    {
                        return;
                    }
                    var ctx = ApplicationController.Instance.CurrentContext;
                    ctx.Password = Password;
                    ctx.UserName = Login;
                    ctx.StorePassword = storePassword;
                    // Closing with _isReallyClose false brings the main form back, and a sync is
                    // started after that.
                    _isReallyClose = false;
                    _control.Close();
                    AppCommands.Instance.Sync();
                }
                else if (result == AuthResult.ResultWrongPassword || result == AuthResult.ResultWrongCode)
                {
                    // A rejected password or code clears the password box. SetFocus then chooses
                    // which field to focus.
                    _control.pbPassword.Password = string.Empty;
                    _control.lbLoginError.Content = Resources.SignInDialog_WrongPasswordOrUsername;
                }
                else if (result == AuthResult.ResultTransportError)
                {
                    _control.lbLoginError.Content = Resources.SignInDialog_TransportError;
                    // Transport errors, timeouts and unknown results show their message and then
                    // offer offline sign-in with the local database.
                    SignInWithoutInternet();
                }
                else if (result == AuthResult.ResultProtocolVersionError)
                {
                    _control.lbLoginError.Content = Resources.SignInDialog_OldVersion; 
                }
                else if (result == AuthResult.ResultTimeoutError)
                {
                    _control.lbLoginError.Content = Resources.SignInDialog_ConnectionTimeOut;
                    SignInWithoutInternet();
                }
                else if (result == AuthResult.ResultOther)
                {
                    _control.lbLoginError.Content = Resources.SignInDialog_UnknownError;
                    SignInWithoutInternet();
                }
            }
            finally
            {
                // Runs for every result, so input is re-enabled and focus is set even after
                // success or an exception.
                Invoke(new Action<bool>(EnableInput), true);
                Invoke(new Action<AuthResult>(SetFocus), result);
            }
        }

        private void SetFocus(AuthResult result)
        {
            try
            {
                // A wrong password focuses the password box only if it is enabled. A wrong code
                // selects the whole user name and focuses it.
                if (result == AuthResult.ResultWrongPassword && _control.pbPassword.IsEnabled)
                {
                    _control.pbPassword.Focus();
                }
                else if (result == AuthResult.ResultWrongCode)
                {
                    _control.txbUserName.SelectAll();
                    _control.txbUserName.Focus();
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
        }

        public static SignInWithVideoDialogController CreateDialog(Window owner)
        {
            // The dialog is created with the given owner, and the controller is taken from the
            // dialog's Controller property.
            SignInWithVideoDialog dlg = new SignInWithVideoDialog();
            dlg.Owner = owner;

            return dlg.Controller;
        }

        /// <summary>
        /// Shows the window modelessly and always returns null rather than a dialog result.
        /// </summary>
        public bool? ShowDialog()
        {
            _control.Show();
            return null;
        }

        public void Show()
        {
            _control.Show();
        }

        #region Constructor

        /// <summary>
        /// Derived from the user-name entry in btnSignIn_Click, and used as the account name for
        /// authentication and for opening the database.
        /// </summary>
        public string Login { get; private set; }
        /// <summary>
        /// The raw user-name text. ApplicationContext maps it to the full database file path.
        /// </summary>
        public string SelectedDatabase { get; private set; }

        public string Password { get; private set; }


        /// <summary>
        /// Read by InitVideoSettings: when true the welcome video keeps playing after it opens, and
        /// when false it is stopped.
        /// </summary>
        public bool FirstSignIn { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="control"></param>
        public SignInWithVideoDialogController(SignInWithVideoDialog control)
            : base(control)
        {
            // Runs before any handler is attached, so the sign-in button starts disabled while the
            // fields are empty.
            ValidateInput();

            AddHandler(control.btnSignIn, ButtonBase.ClickEvent, new RoutedEventHandler(btnSignIn_Click));

            if (!DisableSignInVideo)
            {
                // The video buttons get handlers only when video is not disabled, matching the
                // checks in control_Loaded and Dispose.
                AddHandler(control.cbPlayAndPause, ButtonBase.ClickEvent, new RoutedEventHandler(btnPlayAndPause_Click));
                AddHandler(control.cbVolume, ButtonBase.ClickEvent, new RoutedEventHandler(btnMute_Click));
                AddHandler(control.cbReplay, ButtonBase.ClickEvent, new RoutedEventHandler(cbReplay_Click));
            }

            AddHandler(control.pbPassword, PasswordBox.PasswordChangedEvent, new RoutedEventHandler(OnTextChanged));
            AddHandler(control.pbPassword, UIElement.GotFocusEvent, new RoutedEventHandler(OnGotFocus));
            AddHandler(control.txbUserName, TextBoxBase.TextChangedEvent, new RoutedEventHandler(OnTextChanged));
            AddHandler(control.txbUserName, UIElement.LostFocusEvent, new RoutedEventHandler(OnLostFocus));

            AddHandler(control, UIElement.PreviewKeyDownEvent, new KeyEventHandler(control_PreviewKeyDown));

            AddLoadedHandler(control, new RoutedEventHandler(control_Loaded));
            AddHandler(control.txtDontHaveUsernameLink, UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(control_RunLink));
            AddHandler(control.txtForgotPasswordLink, UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(control_RunLink));
            AddHandler(control.txtGetEvernoteLink, UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(control_RunLink));
            AddHandler(control.txtGetFreeEvernoteAccountLink, UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(control_RunLink));
            // Two size handlers are attached. Control_SizeChanged positions the update window
            // once, and Control_SetMonitorPosition re-centres the dialog on every size change.
            AddHandler(control, FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(Control_SizeChanged));
            AddHandler(control, FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(Control_SetMonitorPosition));

            _isDeviceSpecific = ApplicationContext.IsDeviceSpecific;

            // registration URI
            _registrationUri = new Uri(ApplicationConstants.CreateAccountUri, UriKind.RelativeOrAbsolute);
            control.lnkGetFreeEvernoteAccount.NavigateUri =
            control.lnkDontHaveUsername.NavigateUri =
                _registrationUri;

            control.lnkGetEvernote.NavigateUri = new Uri("www.notesapp.example", UriKind.RelativeOrAbsolute);
            control.txtForgotPasswordLink.Tag = ApplicationConstants.ForgotPasswordUri;

            // check device specific and set dialog accordingly if applicable
            ApplyDeviceSpecific();

            // Must run after ApplyDeviceSpecific, because it clears the hyperlink URIs that method
            // may have set, while leaving _registrationUri intact.
            AdjustToInClientRegistration();
            
            control.lnkGetEvernote.Click += ClickLink;
            control.lnkDontHaveUsername.Click += ClickLink;
            control.lnkGetFreeEvernoteAccount.Click += ClickLink;
            
            control.Closed += SignInDialog_Closed;
            control.MenuItemClick += control_MenuItemClick;
            control.StateChanged += control_StateChanged;
            control.Activated += OnActivated;

            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // With more than one monitor, Manual startup placement lets AdjustMonitorPosition
            // decide which screen the dialog opens on.
            if (System.Windows.Forms.SystemInformation.MonitorCount > 1) {
                Control.WindowStartupLocation = WindowStartupLocation.Manual;
            } 
            
        }

        #endregion
    }
}
