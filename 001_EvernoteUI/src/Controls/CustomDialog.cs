/*
 * Window base for dialogs shown through ShowCustomDialog, which replaces ShowDialog. Unless
 * UseWPFBehavior is set, it records the thread's visible enabled windows before showing. Once the
 * dialog becomes visible, it re-enables those windows except the owner and disables the windows in
 * the external set. On closing it closes owned windows and records the visible disabled windows.
 * After close it disables those again, except the owner, and re-enables the external set. With
 * UseWPFBehavior, after close it activates the last non-progress window owned by the main window
 * when that window is disabled. It can also remove the minimize box and lets transparent windows
 * be dragged.
 */
using System.Windows;
using System.Collections.Generic;
using System;
using Evernote.Common.Utils;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using System.Windows.Input;
using System.ComponentModel;
using Evernote.UI.Dialogs;
using Evernote.UI.Controllers;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Evernote.UI.Controls
{
	public class CustomDialog : Window
	{
		#region Constants

		/// <summary>
		/// When true and the window allows transparency, a left-button press anywhere drags the
		/// window.
		/// </summary>
		public static DependencyProperty AllowMoveProperty = DependencyProperty.Register("AllowMove", typeof(bool), typeof(CustomDialog), new PropertyMetadata(false));

		[DllImport("user32.dll")]
		internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
		#endregion Constants

		#region Fields

		/// <summary>
		/// Windows handled opposite to WindowsHash: disabled while the dialog is visible and
		/// re-enabled after it closes.
		/// </summary>
		HashSet<IntPtr> _external;

		#endregion Fields

		#region Properties

		/// <summary>
		/// SetIsEnabled in WPF has not affect to Enabled of Window when called ShowDialog
		/// It is a workaround.
		/// </summary>
		public bool IsEnabledMinimizeButton { get; set; }

		/// <summary>
		/// Use behavior in which SetIsEnabled of WPF has affect to Enabled
		/// </summary>
		public bool UseWPFBehavior { get; set; }

		public bool IsClosing { get; private set; }

		public bool? DialogResult { get; set; }

		/// <summary>
		/// Flag that allow to move window
		/// </summary>
		public bool AllowMove
		{
			get { return (bool)GetValue(AllowMoveProperty); }
			set { SetValue(AllowMoveProperty, value); }
		}

		#endregion Properties

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The constructor sets IsEnabledMinimizeButton to true, so it must be set to false
			// before the window handle is created for the box to be removed.
			if (!IsEnabledMinimizeButton)
			{
				IntPtr hwnd = new WindowInteropHelper(this).Handle;
				var value = GetWindowLong(hwnd, Evernote.Common.Utils.WinAPI.GWL_STYLE);
				var result = value & ~Evernote.Common.Utils.WinAPI.WS_MINIMIZEBOX;
				// Skips the style write when the window already has no minimize box.
				if (value == result)
					return;
				SetWindowLong(hwnd, Evernote.Common.Utils.WinAPI.GWL_STYLE, result);
			}
		}

		public void SetExternalWindowsToEnableDisable(HashSet<IntPtr> windows)
		{
			_external = windows;
		}

		public CustomDialog()
			: base()
		{
			IsEnabledMinimizeButton = true;
			// UseWPFBehavior still holds its default false here, so WindowsHash is created for
			// every instance.
			if (!UseWPFBehavior)
				WindowsHash = new HashSet<IntPtr>();
		}

		/// <summary>
		/// Cleanup runs only when neither an override nor a Closing handler has cancelled the close;
		/// IsClosing stays set until the window is activated again.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel)
			{
				BeforeClosed();
				IsClosing = true;
			}
		}

		private void BeforeClosed()
		{
			if (UseWPFBehavior)
				return;
			try
			{
				if (OwnedWindows != null)
				{
					// Walks backwards because closing an owned window removes it from
					// OwnedWindows.
					for (int i = OwnedWindows.Count - 1; i >= 0; i--)
						if (OwnedWindows[i] != null)
							OwnedWindows[i].Close();
				}
				if (Owner != null)
				{
					// Replaces the show-time snapshot with the windows still visible and disabled
					// at close time, for AfterClosed to disable again.
					WindowsHash.Clear();
					WinAPI.EnumThreadWindows(WinAPI.GetCurrentThreadId(), GetVisibleDisabledThreadWindows, new HandleRef(null, IntPtr.Zero));
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void AfterClosed()
		{
			if (UseWPFBehavior)
			{
				var appWindow = BaseController.GetMainWindow();
				// Acts only while the main window is disabled, handing activation to its newest
				// owned window other than a ProgressDialog.
				if (!BaseController.IsMainWindowEnabled && appWindow != null && appWindow.OwnedWindows != null && appWindow.OwnedWindows.Count > 0)
				{
					for (int i = appWindow.OwnedWindows.Count - 1; i >= 0; i--)
						if (appWindow.OwnedWindows[i] != null && !(appWindow.OwnedWindows[i] is ProgressDialog))
						{
							appWindow.OwnedWindows[i].Activate();
							break;
						}
				}
			}
			else
			{
				try
				{
					Activated -= OnDialogActivated;
					// Nothing is restored for owner-less dialogs or when no windows were recorded.
					if (Owner == null || WindowsHash.Count == 0)
						return;
					var helper = new WindowInteropHelper(Owner);
					var owner = helper.Handle;
					// The owner is skipped while the recorded windows are disabled again.
					foreach (var window in WindowsHash)
						if (window != owner)
							WinAPI.EnableWindow(window, false);
					if (_external != null)
						foreach (var window in _external)
							WinAPI.EnableWindow(window, true);
				}
				catch (Exception ex)
				{
					Logger.Instance.Error(ex);
				}
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			try
			{
				base.OnMouseLeftButtonDown(e);
			}
			finally
			{
				if (AllowsTransparency && AllowMove)
					DragMove();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Restoration runs before base OnClosed, and so before Closed handlers.
			AfterClosed();
			base.OnClosed(e);
		}

		protected override void OnActivated(EventArgs e)
		{
			IsClosing = false;
			base.OnActivated(e);
			var controllers = ExistingControllers.Instance.GetControllers<PasswordDialogController>();
			if (controllers != null && controllers.Count > 0)
			{
				var helper = new WindowInteropHelper(this);
				var owner = helper.Handle;
				// If this window is disabled while the first open password dialog has no owner and
				// is not closing, that dialog is brought forward instead.
				if (!WinAPI.IsWindowEnabled(owner) && controllers[0].Control.Owner == null && !controllers[0].Control.IsClosing)
					controllers[0].Control.Activate();
			}
		}

		protected HashSet<IntPtr> WindowsHash { get; private set; }

		public bool? ShowCustomDialog()
		{
			try
			{
				if (!UseWPFBehavior)
				{
					// Taken before base.ShowDialog disables the thread's other windows, so the
					// snapshot lists the windows that were usable before showing.
					WinAPI.EnumThreadWindows(WinAPI.GetCurrentThreadId(), GetVisibleEnabledThreadWindows, new HandleRef(null, IntPtr.Zero));
					IsVisibleChanged += CustomDialog_IsVisibleChanged;
					// The exit-message hook is attached only to dialogs owned by a window other
					// than the main window.
					if (Owner != null && Owner != BaseController.GetMainWindow())
						Activated += OnDialogActivated;
				}
				base.ShowDialog();
			}
			finally
			{
				// Removes the visibility handler in case the dialog never became visible.
				IsVisibleChanged -= CustomDialog_IsVisibleChanged;
			}
			// Returns this class's DialogResult property, which hides Window.DialogResult, not the
			// value returned by base.ShowDialog.
			return DialogResult;
		}

		void OnDialogActivated(object sender, EventArgs e)
		{
			try
			{
				// While the exit message is active, activating this dialog brings that message
				// forward instead.
				if (ApplicationController.Instance.IsExitMessageActive)
				{
					AppCommands.Instance.ActivateExitMessage();
					return;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}  
		}

		/// <summary>
		/// The error-level Obsolete attribute makes calls through a CustomDialog reference fail to
		/// compile; calls through a Window reference still reach Window.ShowDialog because of new.
		/// </summary>
		[Obsolete("Please use ShowCustomDialog instead", true)]
		new public bool? ShowDialog()
		{
			throw new NotSupportedException("Please use ShowCustomDialog instead");
		}

		void CustomDialog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (UseWPFBehavior)
				return;
			OnAfterShowDialog();
		}

		bool GetVisibleEnabledThreadWindows(IntPtr hWnd, IntPtr param)
		{
			if (WinAPI.IsWindowEnabled(hWnd) && WinAPI.IsWindowVisible(hWnd))
				WindowsHash.Add(hWnd);
			// Returning true keeps EnumThreadWindows going through every window of the thread.
			return true;
		}

		bool GetVisibleDisabledThreadWindows(IntPtr hWnd, IntPtr param)
		{
			if (!WinAPI.IsWindowEnabled(hWnd) && WinAPI.IsWindowVisible(hWnd))
				WindowsHash.Add(hWnd);
			return true;
		}

		protected virtual void OnAfterShowDialog()
		{
			// Unsubscribes first, so this runs once per show, on the first visibility change.
			IsVisibleChanged -= CustomDialog_IsVisibleChanged;
			if (Owner == null || WindowsHash.Count == 0)
				return;
			var helper = new WindowInteropHelper(Owner);
			var owner = helper.Handle;
			// Re-enables windows disabled by the modal show, except the owner, so they stay usable
			// while the dialog is open.
			foreach (var window in WindowsHash)
				if (window != owner)
					WinAPI.EnableWindow(window, true);

			if (_external != null)
			{
				foreach (var window in _external)
					WinAPI.EnableWindow(window, false);
			}
		}
	}
}
