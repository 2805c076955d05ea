/*
 * Base for controllers bound to one WPF control. Each instance registers itself with
 * ExistingControllers on creation so other controllers can find it, and it follows the control's
 * Loaded and Unloaded events and the host window's Closing and Closed events. _allowDispose
 * becomes true once the window starts closing, or when the loaded control has no window; both
 * removal from the registry on unload and Dispose depend on it, so an Unloaded event while the
 * window is still open leaves the controller registered. The class also offers dispatcher helpers
 * that run calls on the control's thread, window lookup and activation helpers, and a Dispose that
 * detaches recorded handlers, raises OnDisposed and forces garbage collection.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Helpers;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
	public class BaseController<T> : BaseController, IDisposable where T : Control
	{
		/// <summary>
		/// Key for the OnDisposed delegate in _handlerList, where Dispose fetches the subscribers
		/// before disposing the list.
		/// </summary>
		private static readonly object OnDisposedKey = new object();

		public event Action<BaseController<T>> OnDisposed
		{
			add
			{
				_handlerList.AddHandler(OnDisposedKey, value);
			}
			remove
			{
				_handlerList.RemoveHandler(OnDisposedKey, value);
			}
		}


		protected readonly BaseEventHandlerList _handlerList = new BaseEventHandlerList();
		protected T _control;
		private Window _window;
		private bool _allowDispose;
		private bool _wasLoaded;		

		public BaseController():this(null)
		{
			
		}

		public BaseController(T control)
		{
			AssignControl(control);
		}		

		protected void AssignControl(T control)
		{
			if(Logger.Instance.IsDebugEnabled)
				Logger.Instance.Debug(GetMemoryLog());
			Type type = GetType();
			Logger.Instance.Info(string.Format("Creating controller [{0}]", type));
			if (control != null)
			{
				_control = control;

				AddHandler(_control, FrameworkElement.UnloadedEvent, new RoutedEventHandler(_control_Unloaded));
				
				// Loaded does not fire again for a control that is already loaded, so
				// ControlLoaded runs at once in that case.
				if (_control.IsLoaded)
				{
					ControlLoaded();
				}
				else
				{
					AddHandler(_control, FrameworkElement.LoadedEvent, new RoutedEventHandler(_control_Loaded));
				}
			}
			// Registration is keyed by the runtime type and happens even for a null control.
			ExistingControllers.Instance.AddController(type, this);
		}

		private void _window_Closed(object sender, EventArgs e)
		{
			// The flag is never cleared, so it stays set once either Closing or Closed has fired.
			_allowDispose = true;
		}

		private void _window_Closing(object sender, CancelEventArgs e)
		{
			_allowDispose = true;
		}

		public virtual void SetProgress()
		{
			try
			{
				if (_control != null)
					SetProgress(_control);
				
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		public virtual void ResetProgress()
		{
			try
			{
				if (_control != null)
					ResetProgress(_control);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private string GetMemoryLog()
		{
			return string.Format("Controller creation started [{0}]{1};{2}"
								, GetType(), Environment.NewLine, Logger.Instance.GetMemoryUsageStringAndNewLine());
		}

		private string GetMemoryControlLoaded()
		{
			return string.Format("Control Loaded [{0}]{1};{2}"
					, GetType(), Environment.NewLine, Logger.Instance.GetMemoryUsageStringAndNewLine());
		}

		protected void _control_Loaded(object sender, RoutedEventArgs e)
		{
			ControlLoaded();
			// Detached after the first load, so later reloads do not run ControlLoaded again or
			// attach the window events twice.
			RemoveHandler(_control, FrameworkElement.LoadedEvent, new RoutedEventHandler(_control_Loaded));
		}

		private void ControlLoaded()
		{
			_wasLoaded = true;
			_window = GetParentWindow();
			if (_window != null)
			{
				_window.Closing += new CancelEventHandler(_window_Closing);
				_window.Closed += new EventHandler(_window_Closed);
			}
			else
			{
				// Without a window nothing will signal closing, so disposal is allowed right away.
				_allowDispose = true;
			}
			if(Logger.Instance.IsDebugEnabled)
				Logger.Instance.Debug(GetMemoryControlLoaded());

		}

		public bool IsParentWindowEnabled
		{
			get
			{
				Window window = GetParentWindow();
				return WinAPI.IsWindowEnabled(GetWindowHandle(window));
			}
		}

		private void _control_Unloaded(object sender, RoutedEventArgs e)
		{
			// Unregisters only when closing has begun or the control never loaded.
			if (_allowDispose || !_wasLoaded)
				ExistingControllers.Instance.RemoveController(GetType(), this);
		}

		#region Dispacher Methods
		public object BeginInvoke(Delegate method, System.Windows.Threading.DispatcherPriority priority, params object[] parameters)
		{
			// Returns null once the control is gone, for example after Dispose.
			return _control == null ? null : SafelyInvoker.BeginInvoke(_control.Dispatcher, method, priority, parameters);
		}

		public object BeginInvoke(Delegate method, params object[] parameters)
		{
			return _control == null ? null : SafelyInvoker.BeginInvoke(_control.Dispatcher, method, parameters);
		}

		public object Invoke(bool addDebugInfo, Delegate method, params object[] parameters)
		{
			return _control == null ? null : SafelyInvoker.Invoke(_control.Dispatcher, addDebugInfo, method, parameters);
		}

		public object Invoke(Delegate method, params object[] parameters)
		{
			return Invoke(true, method, parameters);
		}

		#endregion

		#region Window Methods

		public System.Windows.Forms.IWin32Window GetParentIWin32Window()
		{
			return new NativeHWndSource {Handle = GetWindowHandle(GetParentWindow()) };
		}

		public void SafeCloseParentWindow()
		{
			try
			{
				// After Dispose the control is null and Invoke would do nothing, so the call is
				// skipped.
				if(!Disposed)
					Invoke(new Action(CloseParentWindow));
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		protected void CloseParentWindow()
		{
			try
			{
				Window window = GetParentWindow();
				if (window != null)
					window.Close();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		public void BringParentWindowToTop()
		{
			Window window = GetParentWindow();

			if (window != null)
			{
				Logger.Instance.Info("Bringing window to top " + window);
				if (window.WindowState == WindowState.Minimized)
					window.WindowState = WindowState.Normal;

				IntPtr thisWindow = GetParentWindowHandle();
				IntPtr windowForeground = WinAPI.GetForegroundWindow();
				// Up to three attempts to take the foreground.
				int count = 3;
				if (windowForeground != thisWindow)
				{
					// When the current foreground window has class "QWidget", it is first made
					// non-topmost and sent focus and activate messages, and after each failed
					// attempt pending events are pumped with a longer wait.
					bool clipper = WinAPI.GetWindowClass(windowForeground) == "QWidget";
					while (count > 0)
					{
						if (clipper)
						{
							clipper = true;
							WinAPI.SetWindowPos(windowForeground, WinAPI.HwndTop.HWND_NOTOPMOST, 0, 0, 0, 0,
												WinAPI.SetWindowPosFlag.SWP_NOACTIVATE |
												WinAPI.SetWindowPosFlag.SWP_NOSENDCHANGING |
												WinAPI.SetWindowPosFlag.SWP_NOSIZE |
												WinAPI.SetWindowPosFlag.SWP_NOMOVE);

							WinAPI.SendMessage(windowForeground, WinAPI.WM_SETFOCUS, IntPtr.Zero, IntPtr.Zero);
							WinAPI.SendMessage(windowForeground, WinAPI.WM_ACTIVATE, IntPtr.Zero, IntPtr.Zero);
							System.Threading.Thread.Sleep(20);
						}

						
						System.Threading.Thread.Sleep(10);
						if (WinAPI.SetForegroundWindow(thisWindow))
							break;
						Logger.Instance.Info("Can't set windwow '" + window + "' as foreground");
						count--;
						if (clipper)
						{
							DoEvents();
							System.Threading.Thread.Sleep(50);
						}
					}
				}
				System.Threading.Thread.Sleep(10);
				// Runs whether or not SetForegroundWindow succeeded.
				WinAPI.BringWindowToTop(thisWindow);
				if (!WinAPI.SetActiveWindow(thisWindow))
					Logger.Instance.Info("Can't set windwow '" + window + "' as active");

				windowForeground = WinAPI.GetForegroundWindow();
				Logger.Instance.Info("Current foreground window is: '" + Evernote.Common.Utils.WinAPI.GetWindowName(windowForeground) + "' as foreground");
			}
		}

		public void ShowWindowAndActivate()
		{
			BringParentWindowToTop();
			Window window = GetParentWindow();
			window.Show();
			window.Activate();
		}

		public IntPtr GetParentWindowHandle()
		{
			return GetWindowHandle(GetParentWindow());
		}

		public Window GetParentWindow()
		{
			if (_control == null)
				return null;

			RetAction<Window> retAction = GetParentWindowInternal;
			// Window.GetWindow must run on the control's thread, so the lookup goes through its
			// dispatcher.
			Window window = SafelyInvoker.Invoke(_control.Dispatcher, retAction) as Window;
			return window;
		}

		public Window GetTopWindow()
		{
			return BaseController.GetTopWindow(GetParentWindow());
		}


		private Window GetParentWindowInternal()
		{
			return _control == null ? null : Window.GetWindow(_control);
		}

		#endregion

		public virtual void Dispose()
		{
			// A loaded controller whose window has not begun closing ignores Dispose; a controller
			// that never loaded is disposed at once.
			if (!_allowDispose && _wasLoaded)
				return;

			Type type = GetType();
			Logger.Instance.Info(string.Format("Disposing controller [{0}]", type));
			if (_window != null)
			{
				_window.Closing -= new CancelEventHandler(_window_Closing);
				_window.Closed -= new EventHandler(_window_Closed);
			}

			if (_controlHandlers != null)
			{
				foreach (ControlHandlers controlHandlers in _controlHandlers)
				{
		            controlHandlers.Control.RemoveHandler(controlHandlers.Event, controlHandlers.Delegate);
		        }
				_controlHandlers.Clear();
				_controlHandlers = null;
			}

			// Subscribers are read before _handlerList is disposed, because the list holds them.
			Action<BaseController<T>> onDisposed = _handlerList[OnDisposedKey] as Action<BaseController<T>>;

			if (onDisposed != null)
				onDisposed(this);

			_handlerList.Dispose();

			// After this, Control is null, so IsDisposedOrNullControlOrShuttingDown is true and
			// the dispatcher helpers return null.
			Disposed = true;
			_control = null;
			_window = null;
			Logger.Instance.Info(string.Format("Dispose controller finished [{0}]", type));
			// Collect, wait for finalizers, then collect again so objects released by finalizers
			// are reclaimed too; this blocks the calling thread.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		public virtual T Control
		{
			get { return _control; }
		}

		protected Evernote.Core.Managers.Facade Facade
		{
			get
			{
				return ApplicationController.Instance.Facade;
			}
		}

		public bool IsShuttingDown
		{
			get { return ApplicationController.Instance.IsShuttingDown; }
		}

		public bool IsDisposedOrNullControlOrShuttingDown
		{
			get
			{
				return IsShuttingDown || Disposed || Control == null;
			}
		}
	}
}
