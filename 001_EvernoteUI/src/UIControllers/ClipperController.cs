/*
 * Hosts a hidden WPF window kept at far off-screen coordinates, whose native message hook takes
 * clipping requests and other commands. Once the window has loaded, Hook is attached to its
 * handle. Hook answers the custom messages, keeps the window off screen, turns WM_COPYDATA
 * payloads into BrowserClipItem entries on ClipQueue, opens the main window, and captures the
 * clipboard on a hotkey. Application closing and system resume are routed through the controller's
 * Invoke and BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.Common.Constants;
using Evernote.UI.Controllers;
using Evernote.Common.Utils;
using Evernote.Core;
using Evernote.UI.Dialogs;
using System.Windows.Controls;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Evernote.UI.UIControllers
{
	public class ClipperController : BaseController<ClipperWindow>
	{
		/// <summary>
		/// Raised with no arguments when a WM_COPYDATA clip arrives while Facade is not connected
		/// and the current context has no user name.
		/// </summary>
		public static event Action ClipperFailed;
		/// <summary>
		/// Raised instead of queuing a clip when WM_COPYDATA arrives while ApplicationController
		/// reports an exit message as active.
		/// </summary>
		public static event Action ActivateErrorMessage;

		/// <summary>
		/// Only subscribes to events here; the hook is added in the Loaded handler, once the window
		/// has a native handle.
		/// </summary>
		public ClipperController(ClipperWindow control)
			: base(control)
		{
			ApplicationController.Instance.OnApplicationClosing += Instance_OnApplicationClosing;
			ApplicationController.Instance.SystemResumed += Instance_SystemResumed;
			control.Loaded += ClipperWindow_Loaded;
		}

		/// <summary>
		/// After a system resume, runs HideWindow through Invoke to put the window back off screen;
		/// failures are logged, not thrown.
		/// </summary>
		void Instance_SystemResumed()
		{
			try
			{
				Action h = HideWindow;
				Invoke(h);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Names the current thread and builds the window at off-screen coordinates without showing
		/// it. The controller is taken from the window's Controller property; Show displays the
		/// window.
		/// </summary>
		public static ClipperController CreateWindow()
		{
			System.Threading.Thread.CurrentThread.Name = "Clipper window thread";

			ClipperWindow fake = new ClipperWindow()
			{
				Top = -32000,
				Left = -32000
			};

			return fake.Controller;
		}

		/// <summary>
		/// Hides the window without closing it, so its handle and hook stay in place for later
		/// messages.
		/// </summary>
		private void HideWindow()
		{
			try
			{
				this._control.Top = -32000;
				this._control.Left = -32000;
				this._control.Visibility = System.Windows.Visibility.Hidden;
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		public void Show()
		{
			this._control.Show();
		}

		/// <summary>
		/// Closes the window through BeginInvoke, so the closing handler returns without waiting
		/// for the close; the cancel argument is left as it is.
		/// </summary>
		private void Instance_OnApplicationClosing(CancelEventArgs obj)
		{
			try
			{
				Action h = this._control.Close;
				BeginInvoke(h);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Gets the native handle after load and adds Hook to its HwndSource, so window messages
		/// pass through Hook.
		/// </summary>
		private void ClipperWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				var helper = new WindowInteropHelper(this._control);
				IntPtr hwnd = helper.Handle;

				HwndSource source = HwndSource.FromHwnd(hwnd);
				source.AddHook(Hook);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Dispatches on the message id. For messages that match no branch, hResult stays
		/// IntPtr.Zero and handled stays false, so WPF processes them normally. Any exception is
		/// logged and zero is returned.
		/// </summary>
		private IntPtr Hook(IntPtr hwnd, int msg, IntPtr param, IntPtr lParam, ref bool handled)
		{
			try
			{
				IntPtr hResult = IntPtr.Zero;

				// Only marks the message handled and returns 16; the clip payload is expected in a
				// later WM_COPYDATA.
				if (msg == ApplicationConstants.ENM_GETLOCALSERVERPORT)
				{
					Logger.Instance.Info("ENM_GETLOCALSERVERPORT received... waiting for WM_COPYDATA message with html package.");
					handled = true;
					hResult = new IntPtr(16);
				}

				else if (msg == (int)WinAPI.WM.WINDOWPOSCHANGING)
				{
					// keep the window off screen
					WinAPI.WINDOWPOS pos = WinAPI.WINDOWPOS.FromIntPtr(lParam);
					// Rewrites the proposed position in the WINDOWPOS structure in place; handled
					// is not set, so default processing sees the altered values.
					pos.x = -32000;
					pos.y = -32000;
					pos.ToIntPtr(lParam, true);
				}

				else if (msg == (int)WinAPI.WM.COPYDATA)
				{
					Logger.Instance.Info(string.Format("Clipper Message Received. Facade.Connected = {0}", Facade.Connected));

					// A clip is accepted when connected or when a user name is known; otherwise
					// the error flag is set and ClipperFailed fires.
					if (Facade.Connected || ApplicationController.Instance.CurrentContext.HasUserName)
					{
						if (ApplicationController.Instance.IsExitMessageActive)
						{
							if (ActivateErrorMessage != null)
								ActivateErrorMessage();
						}
						else if (lParam != IntPtr.Zero)
						{
							// Copies the COPYDATASTRUCT from lParam. GetData's payload becomes a
							// BrowserClipItem on the queue, and WebClippingFlag records that a
							// clip was queued.
							var cpy = Marshal.PtrToStructure(lParam, typeof(WinAPI.COPYDATASTRUCT)) as WinAPI.COPYDATASTRUCT;
							if (cpy != null)
							{
								Logger.Instance.Info("Adding html package to queue");
								var data = cpy.GetData();
								ClipQueue.Instance.Enqueue(new BrowserClipItem(data));
								ApplicationController.Instance.WebClippingFlag = true;
								Logger.Instance.Info("Html successfully added to queue package to queue");

								Marshal.DestroyStructure(lParam, typeof(WinAPI.COPYDATASTRUCT));
							}
						}
					}
					else
					{
						ApplicationController.Instance.WebClippingErrorFlag = true;
						if (ClipperFailed != null) ClipperFailed();
					}
				}

				else if (msg == ApplicationConstants.ENM_SHOWAPP)
				{
					Logger.Instance.Info("ENM_SHOWAPP received... showing main application window.");
					ApplicationController.Instance.ShowForm();
					handled = true;
					hResult = new IntPtr(16);
				}

				else if (msg == (int)WinAPI.WM.HOTKEY)
				{
					Logger.Instance.Info("WM_HOTKEY received... capturing clipboard contents.");

					// Clipboard capture runs synchronously inside the hook, before the message
					// returns.
					Facade.ClipboardCaptureManager.PasteClipboard();

					handled = true;
					hResult = new IntPtr(16);
				}
				else if (msg == ApplicationConstants.EN_CLIPPER_DATA)
				{
					Logger.Instance.Info("EN_CLIPPER_DATA received... waiting for ENM_GETLOCALSERVERPORT message.");

					// Only a message with both parameters zero is marked handled; any other falls
					// through with handled false and a zero result.
					if (param == IntPtr.Zero && lParam == IntPtr.Zero)
					{
						handled = true;
						hResult = new IntPtr(16);
					}
				}

				return hResult;
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
			return IntPtr.Zero;
		}

	}
}
