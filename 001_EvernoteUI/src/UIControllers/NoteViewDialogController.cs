/*
 * Runs a separate window for one note: it loads and shows the note, saves the window's size and
 * position in ApplicationContext, adds dropped tags to the note, and closes the window when its
 * note, its notebook, the database or the application goes away. ShowNote either brings forward an
 * existing dialog with the same note uid or shows this one and asks NoteController to load the
 * note. The load callback runs SafeShowNote on the control's thread, and the editor's DataLoaded
 * event then focuses the editor. Shared singleton events are subscribed in the constructor and
 * removed in Dispose. Pending edits are committed when the window is deactivated, but only after
 * content has been shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;
using Evernote.UI.Utils;

namespace Evernote.UI.UIControllers
{
	public class NoteViewDialogController : BaseController<NoteViewDialog>
	{
		/// <summary>
		/// Passed to NoteController.ShowSeparateNote as the load callback; set to null in Dispose.
		/// </summary>
		private NoteLoadedForDisplayEventHandler _loadNoteHandler;
		/// <summary>
		/// Cached delegate so Instance_NoteLoaded can Invoke SafeShowNote on the control's thread.
		/// </summary>
		private readonly Action<Note> _safeShowHandler;
		/// <summary>
		/// Flag from ShowNote, applied through EnableNoteView once the note has been shown.
		/// </summary>
		private bool _isEnabled;
		/// <summary>
		/// Becomes true only after SafeShowNote has shown a note; control_Deactivated commits
		/// changes only when it is set.
		/// </summary>
		private bool _htmlLoaded;
		private readonly FocusHelper _focusHelper;
		private ToolTip _draggingTooltip;
		/// <summary>
		/// Ensures noteView_Loaded does its setup once, even if the Loaded event is raised again.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// Set in ShowNote; used to find an existing dialog for the same note and to match deleted
		/// note uids.
		/// </summary>
		public int NoteUid { get; private set; }

		public Note CurrentNote { get; protected set; }

		public NoteViewDialogController(NoteViewDialog control)
			: base(control)
		{
			// Any exception here is logged, which can leave the controller only partly wired.
			try
			{
				_loadNoteHandler = Instance_NoteLoaded;
				_safeShowHandler = SafeShowNote;

				control.noteView.Controller.IsEditorView = true;
				control.noteView.Controller.SetSeparateWindowMode();

				ApplicationController.Instance.BeforeApplicationClosing += Instance_BeforeApplicationClosing;
				NoteController.Instance.NoteDeleted += Instance_NoteDeleted;
				NoteController.Instance.AfterEmptyTrash += AfterNotesDeleted;
				NotebookController.Instance.NotebookListChanged += Instance_NotebookListChanged;
				Facade.OnBeforeDatabaseClose += Facade_OnBeforeDatabaseClose;

				_focusHelper = new FocusHelper(true);
				control.noteView.Controller.ViewType = NoteContentEditorType.EditorDialog;

				control.Deactivated += control_Deactivated;
				control.Activated += control_Activated;
				control.noteView.htmlNoteViewer.chromium.Loaded += chromium_Loaded;

				AddHandler(_control, UIElement.GotFocusEvent, new RoutedEventHandler(_control_GotFocus));
				AddHandler(_control, UIElement.DragEnterEvent, new DragEventHandler(control_DragEnter));
				AddHandler(control.noteView, FrameworkElement.LoadedEvent, new RoutedEventHandler(noteView_Loaded));

				control.noteView.NoteViewDrop += noteView_NoteViewDrop;
				control.noteView.NoteViewDragLeave += noteView_NoteViewDragLeave;
				control.noteView.NoteViewDragOver += noteView_NoteViewDragOver;
				control.LocationChanged += control_LocationChanged;

				// Main window shortcuts and commands also work in this dialog; Dispose clears both
				// collections.
				control.InputBindings.AddRange(BaseController.GetMainWindow().InputBindings);
				control.CommandBindings.AddRange(BaseController.GetMainWindow().CommandBindings);

				AddHandler(_control, FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(control_SizeChanged));

				// Size comes from the values saved by control_SizeChanged, so a new dialog opens
				// at the last size.
				control.Width = ApplicationContext.NoteDialogWidth;
				control.Height = ApplicationContext.NoteDialogHeight;
				control.Top = GeometryUtils.SetDialogTop();
				control.Left = GeometryUtils.SetDialogLeft();

				AddHandler(_control, UIElement.KeyDownEvent, new KeyEventHandler(control_PreviewKeyDown));
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The position is not saved while the window is minimized.
		/// </summary>
		private void control_LocationChanged(object sender, EventArgs e)
		{
			if (_control.WindowState != WindowState.Minimized)
			{
				ApplicationContext.NoteDialogTop = _control.Top;
				ApplicationContext.NoteDialogLeft = _control.Left;
			}
		}

		private void noteView_NoteViewDragOver(object sender, IDataObject dataObject, double x, double y)
		{
			try
			{
				// Tag true means a drag is still over the view, so a pending timer_Tick leaves the
				// tooltip open. _draggingTooltip is created in noteView_Loaded; if it is still
				// null, the exception is logged.
				_draggingTooltip.Tag = true;

				if (dataObject.GetDataPresent(DragObjectType.TagList.ToString()))
				{
					_draggingTooltip.PlacementTarget = _control;
					var formatter = new NumeralsFormatter();
					NoteDragDropController.SetNewDataDragDropToolTip(sender, _draggingTooltip, new Point(x, y),
						string.Format(formatter, Resources.dnd_TagToNote, 1));
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Marks the drag as gone and starts a 0.2 second one-shot timer. If a drag-over sets Tag
		/// back to true before it fires, the tooltip stays open.
		/// </summary>
		private void noteView_NoteViewDragLeave(IDataObject obj)
		{
			try
			{
				_draggingTooltip.Tag = false;

				var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.2) };
				timer.Tick += timer_Tick;
				timer.Start();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Only tag lists are handled. Each dropped tag uid is mapped to true and applied to the
		/// current note. A repeated uid makes Hashtable.Add throw, which is logged and adds no
		/// tags. The finally block closes the tooltip on every path, including the early returns.
		/// </summary>
		private void noteView_NoteViewDrop(IDataObject dataObject)
		{
			try
			{
				if (dataObject == null || CurrentNote == null)
					return;

				if (dataObject.GetDataPresent(DragObjectType.TagList.ToString()))
				{
					var tags = (List<Tag>)dataObject.GetData(DragObjectType.TagList.ToString());
					if (tags == null)
						return;

					var tagsToAdd = new Hashtable();
					foreach (var tag in tags)
					{
						tagsToAdd.Add(tag.Uid, true);
					}

					TagController.Instance.AddRemoveNotesToTags(tagsToAdd, new HashSet<int> { CurrentNote.Uid });
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
			finally
			{
				CloseDraggingTooltip();
			}
		}

		private void CloseDraggingTooltip()
		{
			try
			{
				if (_draggingTooltip != null)
				{
					_draggingTooltip.Tag = false;
					_draggingTooltip.IsOpen = false;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The timer stops and unsubscribes itself, so it fires once. It closes the tooltip only if
		/// no drag-over has set Tag back to true since the leave.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			try
			{
				var timer = (DispatcherTimer)sender;
				timer.Stop();
				timer.Tick -= timer_Tick;

				if (_draggingTooltip != null && !(bool)_draggingTooltip.Tag)
				{
					_draggingTooltip.IsOpen = false;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void control_DragEnter(object sender, DragEventArgs e)
		{
			try
			{
				// Recomputed on every drag enter: a drop is allowed only for a tag list onto a
				// loaded note that is not deleted.
				_control.noteView.AllowDrop = e.Data.GetDataPresent(DragObjectType.TagList.ToString())
					&& CurrentNote != null
					&& !CurrentNote.IsDeletedNote;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Registered for KeyDownEvent. For a plain Tab, focus leaving the author field goes to the
		/// location link when that link is empty. Focus leaving an element whose Uid is "IsTag"
		/// goes to the source URL link when that link is empty. Both cases mark the key handled, so
		/// default tab navigation does not run.
		/// </summary>
		private void control_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				e.Handled = ProcessKeyEvent(e);

				if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && Keyboard.FocusedElement != null)
				{
					var focused = Keyboard.FocusedElement as UIElement;

					if (focused == _control.noteView.txtAuthor && !_control.noteView.hlLocation.HasText)
					{
						_control.noteView.hlLocation.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
						e.Handled = true;
					}
					else if (focused != null && focused.Uid == "IsTag" && !_control.noteView.hlSourceUrl.HasText)
					{
						_control.noteView.hlSourceUrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Last));
						e.Handled = true;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Escape closes the parent window only when the dialog is active and focus is neither on a
		/// menu item nor inside the NoteView. Focus on the Chromium host counts as outside the
		/// NoteView, so Escape there closes the window. Returns true only when it closed the
		/// window.
		/// </summary>
		private bool ProcessKeyEvent(KeyEventArgs e)
		{
			if (e.Key == Key.Escape && Control.IsActive)
			{
				Window parentWindow = GetParentWindow();
				bool isInNoteView = false;

				var noteView = VisualTreeUtils.GetParent<NoteView>(Keyboard.FocusedElement as DependencyObject, false, true);
				if (noteView != null && !(Keyboard.FocusedElement is ChromiumHwndHost))
				{
					isInNoteView = true;
				}

				if (Keyboard.FocusedElement is MenuItem || isInNoteView)
					return false;

				parentWindow.Close();
				return true;
			}

			return false;
		}

		private void control_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ApplicationContext.NoteDialogWidth = _control.ActualWidth;
			ApplicationContext.NoteDialogHeight = _control.ActualHeight;
		}

		private void _control_GotFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				_focusHelper.OnGotFocus(sender, e, Control);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Closes the window asynchronously when the notebook holding the current note is deleted.
		/// </summary>
		private void Instance_NotebookListChanged(NotebookListChangedEventArgs obj)
		{
			try
			{
				if (obj.ChangeReason == NotebookListChangedReason.Deleted
					&& obj.Notebook != null
					&& CurrentNote != null
					&& obj.Notebook.Uid == CurrentNote.NotebookID)
				{
					BeginInvoke(new Action(_control.Close), new object[0]);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		public override void Dispose()
		{
			// When GetControllers returns a non-empty list, the saved position is shifted 30 units
			// up and left, so Top 200 is stored as 170. Otherwise the position is saved unchanged.
			var dialogControllers = ExistingControllers.Instance.GetControllers<NoteViewDialogController>();
			if (dialogControllers != null && dialogControllers.Count > 0)
			{
				ApplicationContext.NoteDialogTop = _control.Top - 30d;
				ApplicationContext.NoteDialogLeft = _control.Left - 30d;
			}
			else
			{
				ApplicationContext.NoteDialogTop = _control.Top;
				ApplicationContext.NoteDialogLeft = _control.Left;
			}

			_loadNoteHandler = null;

			// Unsubscribing the singleton events stops them from calling into this controller
			// after disposal.
			ApplicationController.Instance.BeforeApplicationClosing -= Instance_BeforeApplicationClosing;
			NoteController.Instance.NoteDeleted -= Instance_NoteDeleted;
			NoteController.Instance.AfterEmptyTrash -= AfterNotesDeleted;
			NotebookController.Instance.NotebookListChanged -= Instance_NotebookListChanged;
			Facade.OnBeforeDatabaseClose -= Facade_OnBeforeDatabaseClose;

			if (_control.noteView != null)
			{
				_control.noteView.NoteViewDragLeave -= noteView_NoteViewDragLeave;
				_control.noteView.NoteViewDrop -= noteView_NoteViewDrop;
				_control.noteView.NoteViewDragOver -= noteView_NoteViewDragOver;
			}

			_control.Deactivated -= control_Deactivated;
			_control.Activated -= control_Activated;
			_control.InputBindings.Clear();
			_control.CommandBindings.Clear();

			CurrentNote = null;

			base.Dispose();
		}

		/// <summary>
		/// Runs once, since it removes itself. It then marks both the note view and the Chrome
		/// editor as EditorDialog. If the cast fails, the exception is logged.
		/// </summary>
		private void chromium_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				_control.noteView.htmlNoteViewer.chromium.Loaded -= chromium_Loaded;

				var chromeController = (ChromeController)_control.noteView.Controller.GetEditor(false);
				_control.noteView.Controller.ViewType = NoteContentEditorType.EditorDialog;
				chromeController.EditorType = NoteContentEditorType.EditorDialog;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void noteView_Loaded(object sender, EventArgs e)
		{
			try
			{
				if (_loaded)
					return;

				_draggingTooltip = new ToolTip { ToolTip = string.Empty };

				try
				{
					_draggingTooltip.Template = (ControlTemplate)Application.Current.Resources["evernoteTooltip"];
				}
				catch (Exception ex)
				{
					Logger.Instance.Error(ex);
				}

				// Editing is enabled only if an editor already exists at this point.
				if (_control.noteView.Controller.CurrentNoteEditor != null)
				{
					_control.noteView.Controller.CurrentNoteEditor.IsContentEditable = true;
				}

				_loaded = true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void control_Activated(object sender, EventArgs e)
		{
			try
			{
				// While the exit message is showing, it is brought forward and nothing else runs.
				if (ApplicationController.Instance.IsExitMessageActive)
				{
					AppCommands.Instance.ActivateExitMessage();
					return;
				}

				// A password dialog that has no owner and is not closing is made to act modally.
				// This window is disabled, its handle is recorded in
				// BaseController.DisabledWindows, and the password dialog is activated.
				var passwordControllers = ExistingControllers.Instance.GetControllers<PasswordDialogController>();
				if (passwordControllers != null && passwordControllers.Count > 0
					&& passwordControllers[0].Control.Owner == null
					&& !passwordControllers[0].Control.IsClosing)
				{
					IntPtr handle = BaseController.GetWindowHandle(_control);
					if (WinAPI.IsWindowEnabled(handle))
					{
						if (BaseController.DisabledWindows == null)
						{
							BaseController.DisabledWindows = new HashSet<IntPtr>();
						}

						BaseController.DisabledWindows.Add(handle);
						WinAPI.EnableWindow(handle, false);
					}

					passwordControllers[0].Control.Activate();
				}

				NoteViewController integratedController = NoteViewController.GetIntegratedNoteViewController;
				if (integratedController == null || integratedController.Disposed)
					return;

				Note integratedNote = integratedController.CurrentNote;
				if (integratedNote == null)
					return;

				Note dialogNote = null;
				if (_control != null && _control.noteView.Controller != null)
				{
					dialogNote = _control.noteView.Controller.CurrentNote;
				}

				// If the main window's integrated note view has focus and shows the same note, or
				// this dialog has no note yet, its pending changes are committed and its focus
				// flag is cleared.
				if (dialogNote == null || dialogNote.Uid == integratedNote.Uid)
				{
					if (integratedController.IsFocused)
					{
						integratedController.IsFocused = false;
						integratedController.HasChanges = true;
						integratedController.CommitChanges();
					}
				}

				// Restoring focus to the previously focused Chrome editor is queued with
				// BeginInvoke.
				if (dialogNote != null && _control != null && _control.noteView.Controller != null
					&& _control.noteView.Controller.CurrentNoteEditor.IsPreviousFocusedChrome)
				{
					BeginInvoke(new Action(_control.noteView.Controller.ChromeController.ActivatePreviouslyFocusedChrome), new object[0]);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void control_Deactivated(object sender, EventArgs e)
		{
			try
			{
				NoteViewController noteViewController = _control.noteView.Controller;
				if (noteViewController != null && !noteViewController.Disposed && _htmlLoaded)
				{
					noteViewController.HasChanges = true;
					noteViewController.CommitChanges();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Shared by NoteDeleted and AfterEmptyTrash; CloseWindow runs on the control's thread
		/// through Invoke.
		/// </summary>
		private void AfterNotesDeleted(HashSet<int> uids)
		{
			try
			{
				if (uids.Contains(NoteUid))
				{
					Invoke(new Action(CloseWindow), new object[0]);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Owned windows are closed before the dialog itself.
		/// </summary>
		private void CloseWindow()
		{
			try
			{
				if (Control.OwnedWindows.Count > 0)
				{
					for (int i = 0; i < Control.OwnedWindows.Count; i++)
					{
						if (Control.OwnedWindows[i] != null)
						{
							Control.OwnedWindows[i].Close();
						}
					}
				}

				Control.Close();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void Instance_NoteDeleted(IEnumerable<Note> notes, NoteController.DeleteNotesReason reason)
		{
			try
			{
				var uids = new HashSet<int>();
				foreach (var note in notes)
				{
					uids.Add(note.Uid);
				}

				AfterNotesDeleted(uids);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Closing the database is handled the same way as closing the application.
		/// </summary>
		private void Facade_OnBeforeDatabaseClose(CloseDatabaseArguments obj)
		{
			Instance_BeforeApplicationClosing();
		}

		private void Instance_BeforeApplicationClosing()
		{
			try
			{
				if (_control != null)
				{
					Invoke(new Action(_control.Close), new object[0]);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// If a dialog for the same note uid exists, it is restored and activated and this window
		/// is never shown, so each note has one window. Otherwise the window is shown, its state is
		/// recorded, and loading is requested; the result arrives through _loadNoteHandler. A null
		/// note throws and is logged.
		/// </summary>
		public void ShowNote(Note note, bool isEnabled)
		{
			try
			{
				var dialogControllers = ExistingControllers.Instance.GetControllers<NoteViewDialogController>();

				if (dialogControllers != null && dialogControllers.Find(v => v.NoteUid == note.Uid) != null)
				{
					var existingController = dialogControllers.FirstOrDefault(v => v.NoteUid == note.Uid);
					existingController.Control.WindowState = WindowState.Normal;
					existingController.Control.Activate();
					return;
				}

				_control.Show();
				_isEnabled = isEnabled;
				NoteUid = note.Uid;
				CurrentNote = note;
				NoteController.Instance.ShowSeparateNote(CurrentNote, _loadNoteHandler);
				_control.Activate();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void Instance_NoteLoaded(Note note)
		{
			Invoke(_safeShowHandler, new object[] { note });
		}

		/// <summary>
		/// DataLoaded is subscribed before ShowNote so the event raised by this load is caught; the
		/// handler removes itself.
		/// </summary>
		private void SafeShowNote(Note note)
		{
			try
			{
				if (note == null)
					return;

				_control.DataContext = note;
				_control.noteView.Controller.CurrentNoteEditor.DataLoaded += CurrentNoteEditor_DataLoaded;
				_control.noteView.Controller.ShowNote(note);
				EnableNoteView(_isEnabled);
				_htmlLoaded = true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Returns early without unsubscribing if the controller is disposed or shutting down.
		/// Focus is queued at ContextIdle priority and only for notes not just created. JustCreated
		/// is then cleared, so later loads do focus the editor.
		/// </summary>
		private void CurrentNoteEditor_DataLoaded()
		{
			try
			{
				if (_control.noteView.Controller.Disposed || IsShuttingDown)
					return;

				_control.noteView.Controller.CurrentNoteEditor.DataLoaded -= CurrentNoteEditor_DataLoaded;

				if (!CurrentNote.JustCreated)
				{
					BeginInvoke(new Action(FocusEditor), DispatcherPriority.ContextIdle, new object[0]);
				}

				CurrentNote.JustCreated = false;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Checks are repeated because this runs later, when the dialog may already be disposed.
		/// </summary>
		private void FocusEditor()
		{
			try
			{
				if (Disposed || IsShuttingDown || Control == null)
					return;

				NoteViewController noteViewController = Control.noteView.Controller;
				if (noteViewController == null || noteViewController.Disposed)
					return;

				if (noteViewController.CurrentNoteEditor != null)
				{
					noteViewController.CurrentNoteEditor.Focus();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void EnableNoteView(bool value)
		{
			try
			{
				_control.noteView.Controller.EnableControl(value);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
	}
}
