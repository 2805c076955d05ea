/*
 * Runs the password prompt for the signed-in user. OK is enabled only for a trimmed password of at
 * least six characters. Pressing it disables the inputs, shows progress, blocks closing and queues
 * an asynchronous authentication task for the current user name. The completion callback allows
 * closing again and hands the result to ProcessAuthResult. On success that stores the password in
 * the current context, saves the remember choice if ticked and closes; on failure it shows an
 * error and re-enables the inputs. The dialog also closes itself when the database is closed.
 */
using System;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using System.Windows;
using System.Windows.Controls;
using Evernote.UI.Controllers;
using Evernote.UI.Tasks.Database;
using Evernote.UI.Tasks;
using Evernote.Core.NativeObjects;
using Evernote.Core;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.Managers;

namespace Evernote.UI.UIControllers
{
	public class PasswordDialogController: BaseController<ProvidePasswordDialog>
	{
		/// <summary>
		/// Trimmed text from the password box, captured when OK is pressed.
		/// </summary>
		public string Password { get; private set; }

		/// <summary>
		/// True after a successful sign-in and false after Cancel; it stays null if the window
		/// closes any other way.
		/// </summary>
		public bool? Result { get; set; }

		#region class public methods

		public PasswordDialogController(ProvidePasswordDialog control)
			: base(control)
		{
			_control.Activated += new EventHandler(OnControlActivated);
			AddClickHandler(_control.btnOk, new RoutedEventHandler(btnOk_Click));
			AddClickHandler(_control.btnCancel, new RoutedEventHandler(btnCancel_Click));
			AddHandler(_control.tbPassword, PasswordBox.PasswordChangedEvent, new RoutedEventHandler(tbPassword_PasswordChanged));
			Facade.OnAfterDatabaseClose += new Action(Facade_OnAfterDatabaseClose);
			// Runs once so that OK and the remember box start disabled for an empty password.
			Validate();
		}

		public void SetLogicalOwner(Window window)
		{
			// Removes any earlier start-position adjustment before attaching one relative to the
			// new window.
			BaseWindowDecorator.RemoveAdjustPositionAtStart(_control);
			BaseWindowDecorator.AdjustPositionAtStart(_control, window);
		}

		#endregion

		#region class private methods

		/// <summary>
		/// Detaches the handlers added in the constructor, including the one on Facade's static
		/// event, which would otherwise keep referring to this controller.
		/// </summary>
		public override void Dispose()
		{
			_control.Activated -= OnControlActivated;
			Facade.OnAfterDatabaseClose -= this.Facade_OnAfterDatabaseClose;
			base.Dispose();
		}

		/// <summary>
		/// If the exit message is active, it is activated again; the window's height is refitted to
		/// its content on every activation.
		/// </summary>
		static void OnControlActivated(object sender, EventArgs e)
		{
			try
			{
				if ( ApplicationController.Instance.IsExitMessageActive )
					AppCommands.Instance.ActivateExitMessage();
				( (Window)sender ).SizeToContent = SizeToContent.Height;
			}
			catch( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void Facade_OnAfterDatabaseClose()
		{
			try
			{
				// The close runs inside Invoke, and errors from the close and from the call itself
				// are logged separately.
				Invoke( new Action( () =>
				{
					try
					{
						_control.Close();
					}
					catch ( Exception exc )
					{
						Logger.Instance.Error( exc );
					}
				} ) );
			}
			catch( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				Validate();
			}
			catch( Exception exc )
			{
				Evernote.Common.Logging.Logger.Instance.Error( exc );
			}
		}

		private void Validate()
		{
			try
			{
				string password = _control.tbPassword.Password.Trim();
				// Example: "  abcdef " trims to six characters and enables OK; "abc" disables it.
				// The remember box is enabled and disabled together with OK.
				bool ok = !string.IsNullOrEmpty( password ) && !( password.Length < 6 );
				_control.btnOk.IsEnabled = _control.cbRemember.IsEnabled = ok;
			}
			catch( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Result = false;
				_control.Close();
			}
			catch( Exception exc )
			{
                Evernote.Common.Logging.Logger.Instance.Error(exc);
			}
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				EnableControlElements( false );
				SetProgress();
				Password = _control.tbPassword.Password.Trim();
                // Uses the user name of the current context with the trimmed password.
                AsyncAuthTask task = new AsyncAuthTask(ApplicationController.Instance.CurrentContext.UserName, Password);
                task.ExecuteCompleted += AsyncAuthExecuteCompleted;
                task.Priority = TaskPrioirty.High;
                task.MarshalCompletedToDefaultThread = true;
                // Closing is blocked while the task runs and is allowed again in the completion
                // handler, or in the catch below if queuing throws.
                _control.CanClose = false;
                TaskProcessorController.Instance.PushTask(task);
			}
			catch( Exception exc )
			{
				Logger.Instance.Error( exc );
				_control.CanClose = true;
			}
		}

        private void AsyncAuthExecuteCompleted(Evernote.Core.TaskProcessorCore.Task task, TaskFinishEventArgs arg2)
        {
            try
            {
                // Closing is allowed again before the result is handled, so a successful
                // ProcessAuthResult can close the window.
                _control.CanClose = true;
                AuthResult result = (AuthResult)task.Result;
                AsyncAuthTask authTask = (AsyncAuthTask)task;
                // The result, user name and password are read from the finished task and handled
                // through Invoke.
                Invoke((Action<AuthResult, string, string>)ProcessAuthResult, result, authTask.UserName, authTask.Password);
            }
            catch(Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

		private void ProcessAuthResult(AuthResult result, string login, string password)
		{
			try
			{
				try
				{
					if ( result == AuthResult.Success )
					{
						Result = true;
						ApplicationController ctrl = ApplicationController.Instance;
						ctrl.CurrentContext.Password = Password;

                        bool remember = _control.cbRemember.IsChecked.GetValueOrDefault(false);
                        // StorePassword and UpdateContext change only when remember is ticked; an
                        // unticked box leaves the stored setting as it was.
                        if (remember)
                        {
                            ctrl.CurrentContext.StorePassword = remember;
                            ctrl.UpdateContext(ctrl.CurrentContext);
                        }
                        ResetProgress();
						_control.Close();
					}
					else
						DisplayErrorMessage( result );
				}
				catch( Exception exc )
				{
					Logger.Instance.Error( exc );
				}
			}
			finally
			{
				// Runs on every failure, even if showing the error threw, so the user can try
				// again.
				if( result != AuthResult.Success )
				{
					EnableControlElements( true );
					ResetProgress();
				}
			}

		}

		private void EnableControlElements(bool enable)
		{
			_control.tbPassword.IsEnabled =
			_control.btnOk.IsEnabled =
			_control.btnCancel.IsEnabled = 
			_control.cbRemember.IsEnabled = enable;

			// Focus returns to the password box when the inputs are re-enabled after a failed
			// attempt.
			if( enable )
				_control.tbPassword.Focus();
		}

		private void DisplayErrorMessage( AuthResult result )
		{
			try
			{
				// Results not listed here leave the previous error text in place.
				if (result == AuthResult.AuthFailWrongPassword)
					_control.tbError.Text = Evernote.UI.Properties.Resources.SignInDialog_WrongPassword;
				else if (result == AuthResult.AuthFailWrongUserName)
					_control.tbError.Text = Evernote.UI.Properties.Resources.SignInDialog_WrongUsername;
				else if ( result == AuthResult.AuthFailTransportError )
					_control.tbError.Text = Evernote.UI.Properties.Resources.SignInDialog_TransportError;
				else if (result == AuthResult.AuthFailSyncOutOfDate)
					_control.tbError.Text = Evernote.UI.Properties.Resources.SignInDialog_OldVersion;
				else if (result == AuthResult.AuthFailConnectionTimeOut)
					_control.tbError.Text = Evernote.UI.Properties.Resources.SignInDialog_ConnectionTimeOut;
				else if (result == AuthResult.AuthFailUnknownError)
					_control.tbError.Text = Evernote.UI.Properties.Resources.SignInDialog_UnknownError;
			}
			catch( Exception exc )
			{
				Evernote.Common.Logging.Logger.Instance.Error( exc );
			}
		}
	
		#region[Create dialog]

		/// <summary>
		/// Builds the dialog window and returns the controller it exposes; a null owner leaves the
		/// window without an owner.
		/// </summary>
		public static PasswordDialogController CreateDialog( Window owner )
		{
			ProvidePasswordDialog controlDlg = new ProvidePasswordDialog();

			if( owner != null )
				controlDlg.Owner = owner;
			return controlDlg.Controller;
		}

		public static PasswordDialogController CreateDialog()
		{
			return PasswordDialogController.CreateDialog( null );
		}

		public bool? ShowDialog()
		{
			try
			{
				// With a minimized owner the dialog is not shown and false is returned.
				if( _control.Owner != null && _control.Owner.WindowState == WindowState.Minimized )
					return false;

				// The window takes activation only when a note view has focus.
				_control.ShowActivated = ( NoteViewController.GetFocusedNoteController() != null );
				_control.UseWPFBehavior = true;
				_control.ShowCustomDialog();
			}
			catch( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
			return Result;
		}
		#endregion
		#endregion
	}
}
