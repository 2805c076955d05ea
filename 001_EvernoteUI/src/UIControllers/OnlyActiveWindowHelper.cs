/*
 * Keeps one window active while the application's other windows are open. Enable snapshots every
 * other window in Application.Current.Windows and subscribes to their Activated events. It also
 * registers the helper under its window handle in a static, locked dictionary. Disable
 * unsubscribes and removes the entry, and Dispose calls Disable. When another window activates,
 * the helper first activates the first thread window whose parent is the guarded window, then the
 * guarded window itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Common.Utils;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Designed to be used only inside 'using' construction
	/// </summary>
	public class OnlyActiveWindowHelper : IDisposable
	{
		private Window windowToBeOnlyActive;
		private IntPtr hwnd;
		private List<Window> _initialCollection;
		private bool _enabled;

		#region static things

		/// <summary>
		/// Helpers keyed by window handle; a second helper for an already registered handle is not
		/// added.
		/// </summary>
		private static Dictionary<IntPtr, OnlyActiveWindowHelper> _currentHelpers = new Dictionary<IntPtr, OnlyActiveWindowHelper>();
		private static object _syncInstance = new object();

		public bool Enabled
		{
			get { return _enabled; }
		}

		public static bool HasEnabledHelpers()
		{
			lock (_syncInstance)
			{
				if (_currentHelpers.Count == 0)
					return false;

				foreach (var item in _currentHelpers)
				{
					if (item.Value.Enabled)
						return true;
				}
			}
			return false;
		}
		#endregion

		protected OnlyActiveWindowHelper(Window windowToBeOnlyActive)
		{
			this.windowToBeOnlyActive = windowToBeOnlyActive;
			// The handle is read once here. If the window has no native handle yet it is
			// IntPtr.Zero, and OnOtherWindowActivated then never reactivates anything.
			this.hwnd = new WindowInteropHelper(windowToBeOnlyActive).Handle;
			_initialCollection = new List<Window>();
		}

		/// <summary>
		/// With enable false, the helper stays inactive until Enable is called.
		/// </summary>
		public static OnlyActiveWindowHelper GetHelper(Window window, bool enable)
		{
			var helper = new OnlyActiveWindowHelper(window);
			if (enable)
				helper.Enable();
			return helper;
		}

		public void Enable()
		{
			// A repeated Enable does nothing, so handlers are not subscribed twice.
			if (!_enabled)
			{
				PopulateWindowCollection();
				MakeActiveWindow(true);
			}
			_enabled = true;
		}

		/// <summary>
		/// Unsubscribes from the windows captured by the last Enable; Remove on a missing key does
		/// nothing.
		/// </summary>
		public void Disable()
		{
			MakeActiveWindow(false);
			_enabled = false;
		}

		/// <summary>
		/// Windows opened after Enable are not in this list and are not watched.
		/// </summary>
		private void PopulateWindowCollection()
		{
			_initialCollection.Clear();
			var windows = Application.Current.Windows;
			if (windows.Count > 0)
			{
				foreach (Window item in windows)
				{
					if (item != windowToBeOnlyActive)
						_initialCollection.Add(item);
				}
			}
		}

		protected virtual void MakeActiveWindow(bool active)
		{
			foreach (Window item in _initialCollection)
			{
				if (active)
					item.Activated += OnOtherWindowActivated;
				else
					item.Activated -= OnOtherWindowActivated;
			}

			lock (_syncInstance)
			{
				if (active)
				{
					if (!_currentHelpers.ContainsKey(this.hwnd))
						_currentHelpers.Add(this.hwnd, this);
				}
				else
				{
					_currentHelpers.Remove(this.hwnd);
				}
			}
		}

		protected virtual void OnOtherWindowActivated(object sender, EventArgs e)
		{
			try
			{
				if (windowToBeOnlyActive != null
					&& hwnd != IntPtr.Zero
					&& sender != windowToBeOnlyActive)
				{
					// we have to activate back our window

					int tid = WinAPI.GetCurrentThreadId();
					WinAPI.EnumThreadWindows(tid, EnumChildrens, new System.Runtime.InteropServices.HandleRef());
					windowToBeOnlyActive.Activate();
				}
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

		/// <summary>
		/// EnumThreadWindows callback: returning false stops at the first window whose parent is
		/// the guarded handle, after bringing it to the front; true continues the enumeration.
		/// </summary>
		private bool EnumChildrens(IntPtr ptr, IntPtr param)
		{
			if (WinAPI.GetParent(ptr) == this.hwnd)
			{
				WinAPI.SetForegroundWindow(ptr);
				WinAPI.SetActiveWindow(ptr);
				return false;
			}
			return true;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Disable();
		}

		#endregion
	}
}
