/*
 * Shows a dialog that asks for proxy credentials and returns what the user entered. Create fills
 * in the user name and password and picks the owner window. It uses the sign-in dialog when one is
 * registered, otherwise the parent window of the focused or integrated note controller. OK and
 * Cancel set the dialog result, and ShowDialog turns it into a plain bool. RequestCredentials runs
 * the whole exchange through the application's dispatcher.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.UI.Tasks.Database;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Tasks;
using Evernote.UI.Dialogs;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using Evernote.Core;
using Evernote.UI.Properties;
using Evernote.Core.Helpers;
using System.Net;

namespace Evernote.UI.UIControllers
{
	public class ProvideProxyCredentialsController: BaseController<ProvideProxyCredentialsDialog>
	{
		public string UserName { get { return _control.tbUsername.Text; } }

		public string Password { get { return _control.tbPassword.Password; } }

		public ProvideProxyCredentialsController(ProvideProxyCredentialsDialog control)
			: base(control)
		{
			// The decorator is set to open the window centred on the screen and is applied after
			// the button handlers are attached.
			var wndDecorator = new BaseWindowDecorator(control);
			DecorationOptions options = DecorationOptions.DefaultOptions;
			options.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			AddClickHandler(_control.btnOk, new RoutedEventHandler(btnOk_Click));
			AddClickHandler(_control.btnCancel, new RoutedEventHandler(btnCancel_Click));
			wndDecorator.DecoreateWindow(options);
		}

		void btnOk_Click(object sender, RoutedEventArgs e)
		{
			try
            {
                _control.DialogResult = true;
                _control.Close();
            }
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

		void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				_control.DialogResult = false;
				_control.Close();
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}

		}

		public void SetProxyAndMessage(Uri proxy, string message)
		{
			// The information text is built from the proxy's host and port plus the message.
			_control.txtInfo.Text = Resources.Proxy_InformationFormat(proxy.Host, proxy.Port, message);
		}

		public static ProvideProxyCredentialsController Create(string userName, string password)
        {
            ProvideProxyCredentialsDialog dlg = new ProvideProxyCredentialsDialog()
            {
                tbUsername = { Text = userName },
                tbPassword = { Password = password }
            };

            SignInWithVideoDialogController signIn = ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
            System.Windows.Window owner = signIn == null ? null : signIn.Control;
			
            if (owner != null)
                dlg.Owner = owner;
            else
            {
                Window wnd = NoteViewController.GetFocusedOrIntegratedController.GetParentWindow();
                if (wnd != null)
                    dlg.Owner = wnd;
            }

            dlg.UseWPFBehavior = true;
			return dlg.Controller;
		}

        public bool ShowDialog()
        {
            // A dialog closed without a result counts as cancelled.
            return _control.ShowCustomDialog().GetValueOrDefault(false);
        }

		/// <summary>
		/// Answers CustomWebClient.OnProxyCredentialsRequested (App subscribes it): the dialog, on
		/// the UI thread, names the proxy or server and its realm and starts with the login given;
		/// OK hands the entered login and password back for the retry, Cancel gives none.
		/// </summary>
		public static bool RequestCredentials(Uri proxy, string message, ref string login, ref string password, WebRequest request, WebResponse response)
		{
			// The ref parameters are copied into locals because C# lambdas cannot capture ref
			// parameters. The lambda writes the entered values back into these copies.
			string userName = login, userPassword = password;
			Func<bool> ask = () =>
			{
				ProvideProxyCredentialsController dialog = Create(userName, userPassword);
				dialog.SetProxyAndMessage(proxy, message);
				bool given = dialog.ShowDialog();
				userName = dialog.UserName;
				userPassword = dialog.Password;
				return given;
			};
			// Any result other than a boxed true returns false and leaves login and password as
			// they were passed in.
			if (!true.Equals(SafelyInvoker.Invoke(Application.Current.Dispatcher, ask)))
			{
				return false;
			}
			login = userName;
			password = userPassword;
			return true;
		}
	}
}
