/*
 * Keeps focus bookkeeping for one window. OnGotFocus and OnLostFocus take the routed event and the
 * owning window, toggle IsActive on IInOutFocusControl sources and remember the active one. They
 * also tell the focused note's editor whether focus last came from a note-view toolbar. Menu items
 * and the two embedded hwnd hosts are ignored, and exceptions from either handler are logged and
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;
namespace Evernote.UI.Utils
{
	public class FocusHelper
	{
		#region private and protected fields

		private List<IFocusablePane> _panels;
		private IInOutFocusControl _focusedInOutFocusControl;

		#endregion
		#region Constructors
		public FocusHelper() : this(false) {}
		/// <summary>
		/// Only passing true creates the panel list; otherwise LogicalFocusPanels stays null.
		/// </summary>
		public FocusHelper(bool createPanels)
		{
			if (createPanels)
			{
				_panels = new List<IFocusablePane>();
			}
		}
		#endregion
		#region public properties
		public IInOutFocusControl CurrentInOutFocusControl { get { return _focusedInOutFocusControl; } }
		public List<IFocusablePane> LogicalFocusPanels { get { return _panels; } }
		#endregion
		#region Public methods
		public void OnGotFocus(object sender, RoutedEventArgs e, Window parentWindow)
		{
			try
			{
				ChromeController chromeController = AppCommands.Instance.GetChromeController();
				// A menu item itself is ignored only while a chrome controller exists, but an
				// element nested inside a MenuItem is ignored below in every case.
				if(e.OriginalSource is MenuItem && chromeController != null)
				{
					return;
				}

				if (VisualTreeUtils.GetParent<MenuItem>(e.OriginalSource as DependencyObject, false, true) != null)
					return;
				if (e.OriginalSource is ChromiumHwndHost || e.OriginalSource is InkHwndHost)
					return;
				else
				{
					ToolBar headerBar = VisualTreeUtils.GetParent<ToolBar>(e.OriginalSource as DependencyObject, false, true);
					if (headerBar != null)
					{
						//check if this is the noteView toolbar and set the previous variable on the editor.
						StylableChromeControl chromeControl = VisualTreeUtils.GetParent<StylableChromeControl>(headerBar);
						// A toolbar inside a StylableChromeControl marks the focused note's editor
						// as last focused on chrome, and focus elsewhere in parentWindow clears
						// that mark.
						if (chromeControl != null && chromeController != null)
						{
							NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
							if (noteViewController != null)
								noteViewController.CurrentNoteEditor.IsPreviousFocusedChrome = true;
						}
					}
					else if (Window.GetWindow(e.OriginalSource as DependencyObject) == parentWindow)
					{
						if (chromeController != null)
						{
							NoteViewController noteViewController = NoteViewController.GetFocusedNoteController();
							if (noteViewController != null)
								noteViewController.CurrentNoteEditor.IsPreviousFocusedChrome = false;
						}
					}

					if (parentWindow != null)
					{
						// Activation goes by e.Source rather than OriginalSource, and a control
						// that is already active is left alone and not remembered again.
						if (e.Source is IInOutFocusControl && !((IInOutFocusControl)e.Source).IsActive)
						{
							((IInOutFocusControl)e.Source).IsActive = true;
							_focusedInOutFocusControl = e.Source as IInOutFocusControl;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
		public void OnLostFocus(object sender, RoutedEventArgs e, Window parentWindow)
		{
			try
			{
				if (parentWindow != null)
				{
					// The remembered control is cleared only if it is the one losing focus, while
					// IsActive is reset on any IInOutFocusControl source.
					if (e.Source is IInOutFocusControl)
					{
						//reset flag
						if (_focusedInOutFocusControl == e.Source)
							_focusedInOutFocusControl = null;
						((IInOutFocusControl)e.Source).IsActive = false;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
		#endregion
	}
}
