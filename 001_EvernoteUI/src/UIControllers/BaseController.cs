/*
 * A shared base for UI controllers. It holds static helpers for finding windows and handles, plus
 * a per-controller record of routed-event handlers. The window helpers walk the owned-window tree
 * below a parent to pick a top window. The main and parent window lookups run on the owning
 * dispatcher through SafelyInvoker, and the main window handle is cached after the first lookup.
 * EnableAllWindows re-enables the handles gathered in the static DisabledWindows set, minus an
 * exception list, then empties it. Handlers added through AddHandler are recorded with their
 * control and event so RemoveHandler can match them again.
 */
namespace Evernote.UI.UIControllers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Controls;
	using System.Windows.Forms;
	using System.Windows.Input;
	using System.Windows.Threading;
	using Evernote.Core.Helpers;
	using Evernote.Core.Entities;
	using Evernote.Common.Utils;
	using Evernote.Common.Logging;
	using System.Windows.Automation.Peers;
	using System.Windows.Automation;
	using System.Windows.Media.Animation;
	using MessageBox = System.Windows.MessageBox;
	using Application = System.Windows.Application;
	using Cursors = System.Windows.Input.Cursors;
	using MenuItem = System.Windows.Controls.MenuItem;

	public class BaseController
	{
		#region controller properties

		/// <summary>
		/// Marks if Dispose was called
		/// </summary>
		public bool Disposed { get; protected set; }

		#endregion

		#region window related properties

		public static Dispatcher MainDispatcher
		{
			get
			{
				Window main = GetMainWindow();
				if (main != null)
					return main.Dispatcher;
				return null;
			}
		}
		public static Window GetTopWindow(Window parent)
		{
			return GetTopWindow(parent, null);
		}

		public static Window GetTopWindow(Window parent, Predicate<Window> filter)
		{
			Window top = null;
			GetTopWindow(parent, ref top, filter);
			return top;
		}

		/// <summary>
		/// Depth-first: a window's owned descendants are visited before the window itself. A
		/// candidate must be enabled, visible, not a NotifyWindow, and accepted by the filter. A
		/// pick is replaced only by an active window when the current pick is inactive. With no
		/// candidate, the parent is returned.
		/// </summary>
		public static void GetTopWindow(Window parent, ref Window top, Predicate<Window> filter)
		{
			if (parent.OwnedWindows.Count > 0)
			{
				foreach (Window form in parent.OwnedWindows)
				{
					if (form.OwnedWindows.Count > 0)
						GetTopWindow(form, ref top, filter);
					WindowInteropHelper windowHelper = new WindowInteropHelper(form);
					if (WinAPI.IsWindowEnabled(windowHelper.Handle))
					{
						// set TOP window only if it's NULL or if the current window is active and the top one isn't
						if (top == null || (!top.IsActive && form.IsActive))
						{
							if (!(form is Evernote.UI.Dialogs.NotifyWindow) && form.IsVisible)
							{
								bool shouldSet = true;
								if (filter != null)
									shouldSet = filter(form);
								if (shouldSet)
									top = form;
							}
						}
					}
				}
			}
			if (top == null)
				top = parent;
		}

		/// <summary>
		/// Collects the handle of every enabled window in the owned tree so the caller can disable
		/// them. Top becomes the first enabled window that is not a NotifyWindow, with deeper
		/// descendants reached first; otherwise it is the parent.
		/// </summary>
		public static void GetTopWindow(Window parent, ref HashSet<IntPtr> windowsToDisable, ref Window top)
		{
			// A null set marks the outermost call, so only the starting parent's handle is added
			// here; recursive calls reuse the same set.
			if (windowsToDisable == null)
			{
				windowsToDisable = new HashSet<IntPtr>();
				WindowInteropHelper helper = new WindowInteropHelper(parent);
				if (WinAPI.IsWindowEnabled(helper.Handle))
				{
					windowsToDisable.Add(helper.Handle);
				}
			}
			if (parent.OwnedWindows.Count > 0)
			{
				foreach (Window form in parent.OwnedWindows)
				{
					if (form.OwnedWindows.Count > 0)
						GetTopWindow(form, ref windowsToDisable, ref top);
					WindowInteropHelper windowHelper = new WindowInteropHelper(form);
					if (WinAPI.IsWindowEnabled(windowHelper.Handle))
					{
						windowsToDisable.Add(windowHelper.Handle);

						if (top == null && !(form is Evernote.UI.Dialogs.NotifyWindow))
						{
							top = form;
						}
					}
				}
			}
			if (top == null)
				top = parent;
		}

		public static Window GetParentWindow(UIElement control)
		{
			if (control == null)
				return null;
			RetAction<Window, UIElement> getParentWindow = GetParentWindowInternal;
			// Window.GetWindow runs on the control's own dispatcher, and the result is cast back
			// to Window.
			Window wnd = SafelyInvoker.Invoke(control.Dispatcher, getParentWindow, control) as Window;
			return wnd;
		}
		private static Window GetParentWindowInternal(UIElement control)
		{
			if (control == null)
				return null;
			return Window.GetWindow(control);
		}

		private delegate Window GetWindowDelegate();

		public static Window GetMainWindow()
		{
			GetWindowDelegate getWindowDelegate = GetWindow;
			if (Application.Current != null && Application.Current.Dispatcher != null)
				return SafelyInvoker.Invoke(Application.Current.Dispatcher, getWindowDelegate) as Window;
			return null; 
		}

		private static Window GetWindow()
		{
			try
			{
				// Any exception while reading MainWindow yields null.
				return Application.Current.MainWindow;
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected static IntPtr GetWindowHandle(Window w)
		{
			WindowInteropHelper helper = new WindowInteropHelper(w);
			return helper.Handle;
		}

		static BaseController()
		{
			DisabledWindows = new HashSet<IntPtr>();
		}
		
		private static IntPtr _mainWindowHandle = IntPtr.Zero;

		public static IntPtr GetMainWindowHandle()
		{
			// Cached once nonzero; while the cache is zero, each call looks the handle up again.
			if (_mainWindowHandle == IntPtr.Zero)
			{
				_mainWindowHandle = GetWindowHandle(GetMainWindow());
			}
			return _mainWindowHandle;
		}

		public static bool IsMainWindowEnabled
		{
			get
			{
				return WinAPI.IsWindowEnabled(GetMainWindowHandle());
			}
			set
			{
				WinAPI.EnableWindow(GetMainWindowHandle(), value);
			}
		}

		public static HashSet<IntPtr> DisabledWindows { get; set; }

		/// <summary>
		/// Re-enables each recorded handle not in exceptList, then clears the whole set, so
		/// excepted handles are dropped from it too. The main window is re-enabled unless its
		/// handle is excepted. Errors are logged, not thrown.
		/// </summary>
		public static void EnableAllWindows(HashSet<IntPtr> exceptList)
		{
			try
			{
				if (DisabledWindows != null)
				{
					foreach (IntPtr ptr in DisabledWindows)
					{
						if (exceptList == null || !exceptList.Contains(ptr))
							WinAPI.EnableWindow(ptr, true);
					}
					DisabledWindows.Clear();
				}
				if(exceptList == null || !exceptList.Contains(GetMainWindowHandle()))
					IsMainWindowEnabled = true;
			}
			catch (Exception x)
			{
				Logger.Instance.Error(x);
			}
		}

		public static System.Windows.Forms.IWin32Window GetMainIWin32Window()
		{
			// Wraps the raw handle so it can serve as an IWin32Window owner for Windows Forms
			// calls.
			NativeHWndSource win32Window = new NativeHWndSource();
			win32Window.Handle = GetMainWindowHandle();
			return win32Window;
		}

		public static System.Windows.Forms.IWin32Window GetIWin32Window(Window window)
		{
			NativeHWndSource win32Window = new NativeHWndSource();
			win32Window.Handle = GetWindowHandle(window);
			return win32Window;
		}

		#endregion

		#region UI related methods

		/// <summary>
		/// Defines progress for the gui element in the controller
		/// </summary>
		public virtual void SetProgress(FrameworkElement element)
		{
			element.Cursor = Cursors.Wait;
		}

		/// <summary>
		/// Hides progress UI in the gui element in the controller
		/// </summary>
		public virtual void ResetProgress(FrameworkElement element)
		{
			element.Cursor = Cursors.Arrow;
		}
		#endregion

		#region event handlers
		internal struct ControlHandlers
		{
			public UIElement Control;
			public RoutedEvent Event;
			public Delegate Delegate;
		}
		/// <summary>
		/// Null until the first AddHandler call; RemoveHandler returns early in that case.
		/// </summary>
		internal List<ControlHandlers> _controlHandlers;

		public void AddHandler(UIElement control, RoutedEvent evt, Delegate del)
		{
			control.AddHandler(evt, del);
			ControlHandlers handlers;
			handlers.Control = control;
			handlers.Event = evt;
			handlers.Delegate = del;
			if (_controlHandlers == null)
			{
				_controlHandlers = new List<ControlHandlers>();
			}
			_controlHandlers.Add(handlers);
		}

		public void RemoveHandler(UIElement control, RoutedEvent evt, Delegate del)
		{
			if (control == null)
				return;
			control.RemoveHandler(evt, del);
			if (_controlHandlers == null)
			{
				return;
			}
			ControlHandlers handlers;
			handlers.Control = control;
			handlers.Event = evt;
			handlers.Delegate = del;
			// Struct equality compares Control, Event and Delegate field by field, so the first
			// entry matching all three is removed. The handler is detached from the control even
			// if no entry was recorded.
			_controlHandlers.Remove(handlers);
		}

		protected void AddClickHandler(System.Windows.Controls.Primitives.ButtonBase button, RoutedEventHandler handler)
		{
			AddHandler(button, System.Windows.Controls.Primitives.ButtonBase.ClickEvent, handler);
		}
		protected void AddClickHandler(MenuItem menuItem, RoutedEventHandler handler)
		{
			AddHandler(menuItem, MenuItem.ClickEvent, handler);
		}

		protected void AddLoadedHandler(FrameworkElement element, RoutedEventHandler handler)
		{
			AddHandler(element, FrameworkElement.LoadedEvent, handler);
		}

		#region routed events, by the short names the controllers use
		/// <summary>
		/// Aliases for the framework's routed events, for use with AddHandler.
		/// </summary>
		protected static readonly RoutedEvent LoadedEvent = FrameworkElement.LoadedEvent;
		protected static readonly RoutedEvent DropEvent = UIElement.DropEvent;
		protected static readonly RoutedEvent DragOverEvent = UIElement.DragOverEvent;
		protected static readonly RoutedEvent MouseUpEvent = UIElement.MouseUpEvent;
		protected static readonly RoutedEvent MouseRightButtonUpEvent = UIElement.MouseRightButtonUpEvent;
		protected static readonly RoutedEvent MouseDoubleClickEvent = System.Windows.Controls.Control.MouseDoubleClickEvent;
		#endregion

		#region MOUSE BUTTON events
		protected void AddMouseButtonEventHandler(UIElement element, RoutedEvent evt, MouseButtonEventHandler handler)
		{
			AddHandler(element, evt, handler);
		}
		#endregion

		#endregion
		/// <summary>
		/// Pushes a nested dispatcher frame and queues a Background-priority callback that ends it.
		/// PushFrame therefore returns once queued work above Background priority has run.
		/// </summary>
		public void DoEvents()
		{
			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
			Dispatcher.PushFrame(frame);
		}
		private object ExitFrame(object f)
		{
			((DispatcherFrame)f).Continue = false;
			return null;
		}
	}

}
