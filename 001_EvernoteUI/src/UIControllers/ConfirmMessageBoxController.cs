/*
 * Controls a confirmation box with OK and Cancel buttons and a question icon. Each button's Tag
 * holds its MessageBoxResult. OK also stores the checkbox choice in ApplicationContext and closes
 * the owner's other message boxes. On close, the exit-message flag is cleared, and after Cancel
 * the top or main window is activated again. ShowDialog returns the remembered result if the
 * control is gone after the modal call.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using System.Windows;
using Evernote.Common.Logging;
using System.Windows.Input;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Evernote.Common.Constants;

namespace Evernote.UI.UIControllers
{
	public class ConfirmMessageBoxController : BaseController<ConfirmMessageBox>
	{
		/// <summary>
		/// Lets ShowDialog still report OK when _control is null after the modal call; Cancel by
		/// default.
		/// </summary>
		private MessageBoxResult _internalResult = MessageBoxResult.Cancel;

		public ConfirmMessageBoxController(ConfirmMessageBox control)
			: base(control)
		{
			control.btnOk.Click += btn_Click;
			control.btnCancel.Click += btn_Click;
			// Closing the box without a button press therefore counts as Cancel.
			control.Result = MessageBoxResult.Cancel;
			control.boxImage.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Question.Handle,
				new Int32Rect(), BitmapSizeOptions.FromEmptyOptions());
			control.Closed += control_Closed;
		}

		void control_Closed(object sender, EventArgs e)
		{
			try
			{
				ApplicationController.Instance.IsExitMessageActive = false;

				if (_control.Result == MessageBoxResult.Cancel)
				{
					Window main = GetMainWindow();
					// GetTopWindow's null result falls back to the main window; nothing is
					// activated if both are null.
					Window top = GetTopWindow(main) ?? main;

					if (top != null)
						top.Activate();
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Brings the box forward, then refocuses the element that had keyboard focus, or the box
		/// itself. This runs at ContextIdle priority, after pending dispatcher work.
		/// </summary>
		public void Activate()
		{
			this.Control.Activate();

			IInputElement element = Keyboard.FocusedElement;

			if (element == null)
				element = this.Control;

			BeginInvoke(new Action<IInputElement>(FocusElement), DispatcherPriority.ContextIdle, element);
		}

		private void FocusElement(IInputElement element)
		{
			try
			{
				// The deferred call may run after disposal, in which case focus is skipped.
				if (!Disposed)
					element.Focus();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		#region Event handling
		private void btn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				_control.Result = (MessageBoxResult)((Button)sender).Tag;

				if (_control.Result == MessageBoxResult.OK)
				{
					_internalResult = MessageBoxResult.OK;
					// True only when the checkbox is explicitly unchecked: false gives !false ==
					// true, while true or null give false.
					ApplicationContext.ShowConfirmMessageBox = !_control.chkOffer.IsChecked == true;

					TryCloseOtherModals();
				}
				_control.Close();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Acts only when the owner has more than one owned window, and then closes every owned
		/// EvernoteMessageBox other than this one.
		/// </summary>
		private void TryCloseOtherModals()
		{
			try
			{
				if (Control != null && Control.Owner != null)
				{
					WindowCollection windows = Control.Owner.OwnedWindows;

					if (windows != null && windows.Count > 1)
					{
						foreach (Window item in windows)
						{
							if (item != Control && item is EvernoteMessageBox)
								item.Close();
						}
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}
		#endregion

		public MessageBoxResult ShowDialog()
		{
			this._control.ShowCustomDialog();

			if (this._control == null)
				return this._internalResult;

			return this._control.Result;
		}

		#region static part
		public static ConfirmMessageBoxController CreateMessageBox(Window parent)
		{
			System.Collections.Generic.HashSet<IntPtr> hwnds = null;

			ConfirmMessageBox fake = new ConfirmMessageBox();
			// hwnds stays null, so no external windows are passed; UseWPFBehavior is set true, so
			// the owner is always assigned.
			fake.SetExternalWindowsToEnableDisable(hwnds);
			fake.UseWPFBehavior = true;

			if (fake.UseWPFBehavior)
				fake.Owner = parent;
			return fake.Controller;
		}
		#endregion
	}
}
