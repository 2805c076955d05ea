/*
 * Hosts one note at a time in a WPF note view and binds the title, author, notebook, source URL,
 * location, dates and tags to that note. The note is shown in either an HTML editor or an ink
 * editor, chosen by the note's IsInk flag. Display requests arrive through ShowNote or the
 * DisplayNoteChanging event; ShowNoteInternal first commits the outgoing note, then swaps
 * CurrentNote under _commitLock, loads the editor and resets the data context. Edits flow back
 * through CommitChanges and UpdateNoteState, which push an UpdateNoteTask. The NotesUpdated
 * handler merges changes made elsewhere into CurrentNote and skips echoes of this editor's own
 * saves. A static timer is shared by every instance but hooked only by the first (integrated)
 * instance, and it periodically commits pending changes of every live controller.
 */
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Tasks;
using Evernote.UI.Tasks.Database;
using Evernote.UI.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// The view passed to the constructor is kept by the base class as _control, and its child
    /// controls are used directly. Work that must run against the view goes through the base
    /// class's Invoke, which returns a result and is awaited, or BeginInvoke, which is queued and
    /// not waited for.
    /// </summary>
    public class NoteViewController : BaseController<NoteView>
    {
        #region consts

        /// <summary>
        /// Compared against the lower-cased name of the current input language. When they match,
        /// Enter pressed in the title box is not turned into a commit, and the key falls through to
        /// the generic branch instead.
        /// </summary>
        private const string JP_CULTURE = "ja-jp";

        #endregion consts

        

        #region fields

        /// <summary>
        /// Hidden host window for the Thumbnailer control, created only when the view asks for a
        /// printer and thumbnailer. Dispose closes it and clears the reference.
        /// </summary>
        private Window _thumbnailWindow;

        /// <summary>
        /// Maps isInk to an editor: false holds the HTML editor controller and true holds the ink
        /// controller. Entries may start out null, and GetEditor fills them lazily on first use.
        /// Dispose clears the map and sets it to null, after which GetEditor returns null and every
        /// commit path stops early.
        /// </summary>
        private Dictionary<bool, INoteContentEditor> _editors;

        /// <summary>
        /// One timer for the whole process, created by the static constructor. Every instance reads
        /// it, but only the integrated instance attaches Elapsed, starts it and disposes it.
        /// Disposing sets the static field to null for all instances at once.
        /// </summary>
        private static System.Timers.Timer _noteChangeTriggerTimer;

        /// <summary>
        /// Backing field for CurrentNote. Its setter only assigns it and raises no notification.
        /// </summary>
        private Note _currentNote;

        /// <summary>
        /// Looked up in control_Loaded and used to push title, author and date edits to the note
        /// list. It is null until the view has loaded and again after Dispose.
        /// </summary>
        private NoteContainerController _containerController;

        /// <summary>
        /// Serialises the swap of CurrentNote against commits and the HasChanges check. C# lock is
        /// re-entrant on the same thread, so CommitChanges can read HasChanges while it already
        /// holds this lock without deadlocking. Other code can reach the lock through the Sync
        /// property.
        /// </summary>
        private readonly object _commitLock = new object();

        /// <summary>
        /// Set only in the constructor, and only while it is still null, so the first
        /// NoteViewController ever built stays the integrated one for the life of the process.
        /// </summary>
        private static NoteViewController _integratedNoteViewController;

        /// <summary>
        /// Taken from the HTML viewer in the constructor. SubscribeContolEvents attaches to its
        /// buttons, so it must be assigned before that call.
        /// </summary>
        private FindWithinNotePanel _findWithinNotePanel;

        /// <summary>
        /// WPF can raise Loaded more than once when the view is re-parented. This flag makes
        /// control_Loaded build the printer, the thumbnailer and the window hooks only on the first
        /// Loaded.
        /// </summary>
        private bool _loaded;

        #endregion fields


        #region events

        /// <summary>
        /// Private static backing event, so a subscriber hears about every instance and receives
        /// the controller that changed. It is raised from the IsActiveEditor setter (only when a
        /// note is shown) and from ShowNoteInternal after a new non-null note is set.
        /// </summary>
        private static event Action<NoteViewController> focusedEditorNoteChanged;
        /// <summary>
        /// Public add and remove accessors forward to the static backing delegate. A handler added
        /// here stays attached until it is removed explicitly.
        /// </summary>
        public static event Action<NoteViewController> FocusedEditorNoteChanged
        {
            add { focusedEditorNoteChanged += value; }
            remove { focusedEditorNoteChanged -= value; }
        }

        #endregion



        /// <summary>
        /// True only for the instance stored in the static integrated field. That instance alone
        /// owns the shared save timer and the list-driven DisplayNoteChanging, NoteListLoadFinished
        /// and NoteDeleted subscriptions.
        /// </summary>
        public bool IntegratedEditor
        {
            get { return _integratedNoteViewController == this; }
        }

        /// <summary>
        /// Remembers that the find-within-note panel was opened. ShowNoteInternal reopens the panel
        /// for the next note unless that note is deleted. The close button and search-next,
        /// search-prev or saved-search changes reset it.
        /// </summary>
        public bool showFindWithinNote = false;


        /// <summary>
        /// Filtered view over the notebook list that feeds the notebook combo box. Its Source is
        /// assigned in SetNotebooks, and _notebooks_Filter decides which items show.
        /// </summary>
        private readonly System.Windows.Data.CollectionViewSource _notebooks;

        /// <summary>
        /// Default enables search highlighting in Instance_QueryDefinitionChanged. EditorDialog
        /// makes MakeEditorActive also focus the parent window. Setting IsEditorView to true
        /// switches this to EditorDialog.
        /// </summary>
        public NoteContentEditorType ViewType { get; set; }

        /// <summary>
        /// Runs once before any instance exists, so _noteChangeTriggerTimer is never null for the
        /// first constructor. The timer is created stopped, and InitSaveTriggers starts it.
        /// </summary>
        static NoteViewController()
        {
            _noteChangeTriggerTimer = new System.Timers.Timer(ApplicationConstants.Instance.NoteChangesTriggerTimeInterval);
        }

        /// <summary>
        /// The order of the steps matters. The integrated slot is claimed before
        /// SubscribeControllersEvents and InitSaveTriggers, because both test IntegratedEditor.
        /// _findWithinNotePanel is read before SubscribeContolEvents attaches handlers to its
        /// buttons.
        /// </summary>
        public NoteViewController(NoteView control)
            : base(control)
        {
            this._notebooks = new CollectionViewSource();
            this._notebooks.Filter += _notebooks_Filter;
            // Only the first constructed controller claims the slot. Later controllers, for
            // example separate note windows, skip the timer and the list-driven events.
            if (_integratedNoteViewController == null)
                _integratedNoteViewController = this;
            _findWithinNotePanel = control.htmlNoteViewer.findWithinNotes;
            _editors = new Dictionary<bool, INoteContentEditor>
              {
                {false, control.htmlNoteViewer.chromium.Controller},
                {true, control.inkNoteViewer.ink.Controller}
              };

            // Does nothing while the database is disconnected or has no notebooks.
            // Facade_OnAfterDatabaseOpen calls it again once the database opens.
            SetNotebooks();

            // Restores the info expander to the last state that expNoteInfo_CollapsedAndExpanded
            // saved, so each new view opens the same way.
            ShowNoteInfoPanel = ApplicationContext.ShowNoteInfo;

            SubscribeControllersEvents();
            SubscribeContolEvents();
            if (IntegratedEditor)
            {
                // Only the integrated instance attaches to and starts the shared timer, so Elapsed
                // is subscribed once however many views exist. Its handler still commits every
                // controller.
                InitSaveTriggers();
            }

            // Attached directly rather than through AddHandler, and the handler is static. It
            // resolves the affected NoteView from the focused element, not from the sender.
            control.PreviewKeyDown += ControlPreviewKeyDown;
        }

        /// <summary>
        /// Items that are not notebooks always pass. A Notebook passes only if its Uid is neither 0
        /// nor -1 and it is not in ImportingNotebooks. For example, a notebook with Uid 5 that is
        /// being imported is hidden from the combo box. If the lookup throws, the error is logged
        /// and Accepted keeps the value it had on entry.
        /// </summary>
        private static void _notebooks_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                e.Accepted = !(e.Item is Notebook) ||
                             (((Notebook)e.Item).Uid != 0 && ((Notebook)e.Item).Uid != -1 &&
                              Notebook.FindNotebookByUid(NotebookController.Instance.ImportingNotebooks, ((Notebook)e.Item).Uid) == null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Points the filtered view at the Items of the first entry in
        /// NotebookController.Notebooks, then binds the combo box to that view. Calling it again
        /// after the database reopens replaces the source, so the combo shows the fresh list.
        /// </summary>
        private void SetNotebooks()
        {
            try
            {
                if (Facade.Connected)
                {
                    if (NotebookController.Instance.Notebooks.Count > 0)
                    {
                        _notebooks.Source = NotebookController.Instance.Notebooks[0].Items;
                        _control.cmbNotebooks.ItemsSource = _notebooks.View;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Escape moves keyboard focus out of whatever field inside a NoteView holds it. In the
        /// main form, focus goes to the note container when that container is visible. Otherwise
        /// the NoteView is made focusable and focused. If focus is not inside a NoteView, nothing
        /// happens.
        /// </summary>
        private static void ControlPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    // Walks up from the element that has keyboard focus, so the handler works for
                    // any NoteView, not just the one that raised the event.
                    NoteView noteView = VisualTreeUtils.GetParent<NoteView>(Keyboard.FocusedElement as DependencyObject, false, true);

                    if (noteView != null)
                    {
                        Window mainWindow = noteView.Controller.GetParentWindow();

                        NoteContainerController containerController;

                        if ((mainWindow is MainForm))
                        {
                            containerController = ExistingControllers.Instance.GetController<NoteContainerController>();
                            if (containerController != null && containerController.Control.Visibility == Visibility.Visible)
                            {
                                containerController.Control.Focus();

                                return;
                            }
                        }
                        // A NoteView is not normally focusable, so it must be made focusable
                        // before Focus() can succeed. The text-key handler later in this class
                        // switches this back off after use.
                        noteView.Focusable = true;
                        noteView.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Hooked in chrome_Loaded, so leaving the HTML editor saves pending edits at once instead
        /// of waiting for the next timer tick.
        /// </summary>
        private void Controller_ChromeFocusLost()
        {
            try
            {
                CommitChanges();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// txtAuthor's KeyDown reaches two handlers: txtNoteTitle_KeyDown and _control_TextKeydown.
        /// The notebook combo routes both PreviewKeyDown and PreviewKeyUp to one handler. The two
        /// hyperlinks use plain Click events in addition to the context-menu handler they share.
        /// </summary>
        private void SubscribeContolEvents()
        {
            AddHandler(_control, FrameworkElement.LoadedEvent, new RoutedEventHandler(control_Loaded));
            AddHandler(_control, UIElement.DropEvent, new DragEventHandler(_control_Drop));
            AddHandler(_control, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            AddHandler(_control, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            AddHandler(_control, UIElement.PreviewGiveFeedbackEvent, new GiveFeedbackEventHandler(_control_GiveFeedback));
            AddHandler(_control.htmlNoteViewer.chromium, FrameworkElement.LoadedEvent, new RoutedEventHandler(chrome_Loaded));
            AddHandler(_control.cmbNotebooks, System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cmbNotebooks_SelectionChanged));
            AddHandler(_control.cmbNotebooks, UIElement.LostFocusEvent, new RoutedEventHandler(cmbNotebooks_LostFocus));
            AddHandler(_control.cmbNotebooks, UIElement.PreviewKeyDownEvent, new KeyEventHandler(cmbNotebooks_PreviewKeyDown));
            // Because key-up also reaches this handler, Enter calls SetNewNotebook twice. The
            // second call finds the note's NotebookID already equal to the selection and does
            // nothing.
            AddHandler(_control.cmbNotebooks, UIElement.PreviewKeyUpEvent, new KeyEventHandler(cmbNotebooks_PreviewKeyDown));
            AddHandler(_control.txtNoteTitle, UIElement.LostFocusEvent, new RoutedEventHandler(waterMarkedTxtBox_LostFocus));
            AddHandler(_control.txtAuthor, UIElement.LostFocusEvent, new RoutedEventHandler(waterMarkedTxtBox_LostFocus));
            AddHandler(_control.txtNoteTitle, UIElement.GotFocusEvent, new RoutedEventHandler(waterMarkedTxtBox_GotFocus));
            AddHandler(_control.txtAuthor, UIElement.GotFocusEvent, new RoutedEventHandler(waterMarkedTxtBox_GotFocus));
            AddHandler(_control.txtNoteTitle, UIElement.KeyDownEvent, new KeyEventHandler(txtNoteTitle_KeyDown));
            // The source-URL hyperlink shares the title's key handler, which is where Tab from its
            // drop-down toggle button jumps into the note editor.
            AddHandler(_control.hlSourceUrl, UIElement.KeyDownEvent, new KeyEventHandler(txtNoteTitle_KeyDown));
            AddHandler(_control.txtAuthor, UIElement.KeyDownEvent, new KeyEventHandler(txtNoteTitle_KeyDown));

            AddHandler(_control.txtAuthor, UIElement.KeyDownEvent, new KeyEventHandler(_control_TextKeydown));
            AddHandler(_control.dpDateCreated, UIElement.KeyDownEvent, new KeyEventHandler(_control_TextKeydown));
            AddHandler(_control.dpDateUpdated, UIElement.KeyDownEvent, new KeyEventHandler(_control_TextKeydown));

            // The find-within-note panel's close, query, next and previous controls all route to
            // handlers in the Find Within Note region.
            AddHandler(_findWithinNotePanel.btnClose, System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(btnClose_Click));
            AddHandler(_findWithinNotePanel.txtQuery, System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler(txtQuery_TextChanged));
            AddHandler(_findWithinNotePanel.btnNext, System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(btnNext_Click));
            AddHandler(_findWithinNotePanel.btnPrev, System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(btnPrev_Click));

            AddHandler(_control.hlNoteHistory, System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(hlNoteHistoty_Click));
            AddHandler(_control.expNoteInfo, Expander.CollapsedEvent, new RoutedEventHandler(expNoteInfo_CollapsedAndExpanded));
            AddHandler(_control.expNoteInfo, Expander.ExpandedEvent, new RoutedEventHandler(expNoteInfo_CollapsedAndExpanded));
            // One handler serves both hyperlink drop-down menus and tells them apart by comparing
            // the sender with hlSourceUrl's menu.
            AddHandler(_control.hlSourceUrl.ContextMenuDropDown, MenuItem.ClickEvent, new RoutedEventHandler(hlSourceUrlLocationMenuItem_Click));
            AddHandler(_control.hlLocation.ContextMenuDropDown, MenuItem.ClickEvent, new RoutedEventHandler(hlSourceUrlLocationMenuItem_Click));
            _control.hlLocation.Click += hlLocation_Click;
            _control.hlSourceUrl.Click += hlLocation_Click;
        }

        /// <summary>
        /// Down opens the closed drop-down. Ctrl+F4, with no other modifiers, exits the application
        /// even while the combo has focus. Enter applies the chosen notebook. Since key-up runs
        /// through here too, releasing Down with the drop-down already open matches no branch.
        /// </summary>
        private void cmbNotebooks_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if ((e.Key == Key.Down) && (!_control.cmbNotebooks.IsDropDownOpen))
                {
                    _control.cmbNotebooks.IsDropDownOpen = true;
                    e.Handled = true;
                }
                else if (e.Key == Key.F4 && Keyboard.Modifiers == (ModifierKeys.Control))
                {
                    AppCommands.Instance.Exit();
                    e.Handled = true;
                }
                else if (e.Key == Key.Enter)
                {
                    SetNewNotebook();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only an empty hyperlink opens the set dialog. A hyperlink that already has text does
        /// nothing here. sender is compared with hlSourceUrl to pick the source-URL dialog over the
        /// location dialog.
        /// </summary>
        private void hlLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CustomHyperlink && string.IsNullOrEmpty(((CustomHyperlink)sender).Text))
                {
                    SetNewValue(sender == this._control.hlSourceUrl);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Source URL path: a modal text dialog whose callback, dialog_sourceUrlInserted, writes
        /// the result into the hyperlink. Location path: a location dialog pre-filled with the
        /// current address and coordinates, whose result is applied in
        /// locationDialogController_Closed. Both dialogs are shown through Invoke, and both carry
        /// the note Uid when a note is displayed.
        /// </summary>
        private void SetNewValue(bool isSourceUrl)
        {
            try
            {
                if (isSourceUrl)
                {
                    AddRemoveSourceUrlDialog dialog = new AddRemoveSourceUrlDialog(dialog_sourceUrlInserted);

                    if (_control.Controller.CurrentNote != null)
                        dialog.Controller.NoteId = _control.Controller.CurrentNote.Uid;

                    dialog.AllowEditEmpty = true;
                    // The dialog title depends on whether the hyperlink is empty. The Create menu
                    // item can reach here with existing text, which turns this into an edit.
                    dialog.Title = string.IsNullOrEmpty(_control.hlSourceUrl.Text) ? Properties.Resources.NoteView_SetSourceUrl : Properties.Resources.NoteView_EditSourceUrl;
                    dialog.Owner = GetTopWindow();
                    dialog.txtItemName.MaxLength = 255;
                    // The text box is filled on Loaded rather than now, because dialog_Loaded
                    // first removes the box's own bindings, which could otherwise overwrite the
                    // value.
                    dialog.Loaded += dialog_Loaded;
                    Action showDialog = delegate { dialog.ShowCustomDialog(); };
                    Invoke(showDialog);
                }
                else
                {
                    LocationDialogController dialogController = LocationDialogController.CreateDialog(GetTopWindow());
                    if (_control.Controller.CurrentNote != null)
                    {
                        dialogController.NoteId = _control.Controller.CurrentNote.Uid;
                    }

                    dialogController.Closed += locationDialogController_Closed;
                    // The address comes from the hyperlink text, while the coordinates come from
                    // the note, so a dialog opened with no note shows only the address.
                    dialogController.Location.Address = _control.hlLocation.Text;
                    if (CurrentNote != null)
                    {
                        dialogController.Location.Longitude = CurrentNote.Longitude;
                        dialogController.Location.Latitude = CurrentNote.Latitude;
                        dialogController.Location.Altitude = CurrentNote.Altitude;
                    }

                    Action showWindow = delegate { dialogController.ShowDialog(); };
                    Invoke(showWindow);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        /// <summary>
        /// OriginalSource is the MenuItem that was clicked; items whose Tag is not a
        /// CategoryMenuItem are ignored. Create reopens the set dialog. Clear empties the source
        /// URL, or zeroes the coordinates and blanks all four geo names. Properties runs the
        /// hyperlink's link.
        /// </summary>
        private void hlSourceUrlLocationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = (MenuItem)e.OriginalSource;
                if (mi.Tag is CategoryMenuItem)
                {
                    bool isSourceUrl = (sender == _control.hlSourceUrl.ContextMenuDropDown);
                    CategoryMenuItem tag = (CategoryMenuItem)mi.Tag;
                    switch (tag)
                    {
                        case CategoryMenuItem.Create:
                        {
                            SetNewValue(isSourceUrl);
                            break;
                        }
                        case CategoryMenuItem.Clear:
                        {
                            if (isSourceUrl)
                            {
                                this._control.hlSourceUrl.Text = string.Empty;
                            }
                            else
                            {
                                if (CurrentNote != null)
                                {
                                    // With latitude and longitude both zero, SetDataContext no
                                    // longer treats the note as having a position, so no
                                    // geolocation lookup is triggered for it later.
                                    this.CurrentNote.Latitude = this.CurrentNote.Longitude = this.CurrentNote.Altitude = 0;
                                    this.CurrentNote.GeoCountry = this.CurrentNote.GeoAdminLevel1 = this.CurrentNote.GeoAdminLevel2 = this.CurrentNote.GeoAdminLevel3 = string.Empty;
                                }
                            }

                            break;
                        }
                        case CategoryMenuItem.Properties:
                        {
                            if (isSourceUrl)
                            {
                                _control.hlSourceUrl.RunLink();
                            }
                            else
                            {
                                _control.hlLocation.RunLink();
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// One-shot: it unsubscribes first. Clearing the bindings stops the dialog's bound value
        /// from replacing the URL written here, and SelectAll lets typing overwrite it directly.
        /// </summary>
        private void dialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = (InsertItemDialog)sender;
                dialog.Loaded -= dialog_Loaded;
                BindingOperations.ClearAllBindings(dialog.txtItemName);
                dialog.txtItemName.Text = _control.hlSourceUrl.Text;
                dialog.txtItemName.SelectAll();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Callback from the source URL dialog. It puts the entered text into the hyperlink and
        /// closes the dialog that raised it.
        /// </summary>
        private void dialog_sourceUrlInserted(string arg1, InsertItemDialog arg2, IList<int> arg3)
        {
            try
            {
                this._control.hlSourceUrl.Text = arg1;
                arg2.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The sender is the dialog itself, whose controller raised Closed. The handler detaches
        /// before anything else, so a reused controller does not fire it twice. Only an accepted
        /// dialog with a note still shown copies the coordinates and queues a GeoLocationTask. That
        /// task's completion fills in the country and admin-level names.
        /// </summary>
        private void locationDialogController_Closed(object sender, EventArgs e)
        {
            try
            {
                var dialog = (LocationDialog)sender;
                dialog.Controller.Closed -= locationDialogController_Closed;
                if (dialog.DialogResult == true && CurrentNote != null)
                {
                    CurrentNote.Longitude = dialog.Controller.Location.Longitude;
                    CurrentNote.Latitude = dialog.Controller.Location.Latitude;
                    CurrentNote.Altitude = dialog.Controller.Location.Altitude;
                    var task = new GeoLocationTask
                    {
                        Latitude = CurrentNote.Latitude,
                        Longitude = CurrentNote.Longitude,
                        Uid = CurrentNote.Uid
                    };
                    task.ExecuteCompleted += geoLocationTask_ExecuteCompleted;
                    Evernote.Core.TaskProcessorCore.TaskProcessorController.Instance.PushTask(task);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Detaches itself, then applies results only if the note shown now has the task's Uid. A
        /// lookup that finishes after the user has moved to another note is dropped. Null names
        /// from the task are stored as empty strings.
        /// </summary>
        private void geoLocationTask_ExecuteCompleted(Evernote.Core.TaskProcessorCore.Task arg1, Evernote.Core.TaskProcessorCore.TaskFinishEventArgs arg2)
        {
            try
            {
                var task = (Evernote.UI.Tasks.GeoLocationTask)arg1;
                task.ExecuteCompleted -= geoLocationTask_ExecuteCompleted;
                if (CurrentNote != null && CurrentNote.Uid == task.Uid)
                {
                    CurrentNote.GeoCountry = string.IsNullOrEmpty(task.GeoCountry) ? string.Empty : task.GeoCountry;
                    CurrentNote.GeoAdminLevel1 = string.IsNullOrEmpty(task.GeoAdminLevel1)
                        ? string.Empty
                        : task.GeoAdminLevel1;
                    CurrentNote.GeoAdminLevel2 = string.IsNullOrEmpty(task.GeoAdminLevel2)
                        ? string.Empty
                        : task.GeoAdminLevel2;
                    CurrentNote.GeoAdminLevel3 = string.IsNullOrEmpty(task.GeoAdminLevel3)
                        ? string.Empty
                        : task.GeoAdminLevel3;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Thin wrapper so the history link's Click can reach the public ViewNoteHistory, with
        /// errors logged rather than thrown.
        /// </summary>
        private void hlNoteHistoty_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewNoteHistory();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Saves the expander state to the application context, and the constructor of the next
        /// view reads it back.
        /// </summary>
        private void expNoteInfo_CollapsedAndExpanded(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplicationContext.ShowNoteInfo = this.ShowNoteInfoPanel;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// GiveFeedback fires repeatedly during a drag. Removing before adding keeps exactly one
        /// _control_SetData subscription, because delegate equality matches the same method on the
        /// same target even for a new delegate instance.
        /// </summary>
        private void _control_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                _control.DragLeave -= new DragEventHandler(_control_SetData);
                _control.DragLeave += new DragEventHandler(_control_SetData);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs when a drag that started here leaves the view. It sets a DragObject for the current
        /// note with a new GUID id and an HTML payload of empty fragment markers. The finally block
        /// detaches it, so it fires once per feedback cycle even if building the object fails.
        /// </summary>
        private void _control_SetData(object sender, DragEventArgs e)
        {
            try
            {
                try
                {
                    string content = "<!--StartFragment-->" + string.Empty + "<!--EndFragment-->";
                    HtmlPackageData packageData = new HtmlPackageData(content);
                    AppCommands.Instance.DragObject = new DragObject(Guid.NewGuid().ToString(), packageData, string.Empty, CurrentNote, DragObject.DragTypes.Default);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
            finally
            {
                _control.DragLeave -= new DragEventHandler(_control_SetData);
            }
        }

        /// <summary>
        /// Lets the view reset its drag-over visuals. The public OnDragLeave entry point does the
        /// same for callers outside WPF drag events.
        /// </summary>
        private void _control_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                OnDragLeave(e.Data);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Free accounts get an upgrade prompt; answering Yes starts the upgrade, and either way
        /// history is not opened. Otherwise the note must have a server GUID; Guid.Empty means
        /// there is nothing to show. An open viewer for that GUID is brought to the front. If there
        /// is none, connectivity is checked first, and then a new 940 by 600 viewer titled with the
        /// note's title is loaded.
        /// </summary>
        public void ViewNoteHistory()
        {
            if (Facade.AccountDetailsManager.IsFreeUser)
            {
                MessageBoxController controller = MessageBoxController.CreateNoteHistoryUpgradeToPremiumMessageBox(GetParentWindow());
                controller.NoteId = Note.GetNoteUID(CurrentNote);
                if (controller.ShowDialog() == System.Windows.MessageBoxResult.Yes)
                {
                    AccountDetailsManager.ProcessUpgradeAccount(SyncController.Instance.GetAuthToken());
                }
                return;
            }
            if (CurrentNote != null)
            {
                int noteId = CurrentNote.Uid;
                Guid noteGUID = NotebookController.Instance.GetGuid(noteId);
                if (noteGUID != Guid.Empty)
                {
                    List<ChromeBrowserController> controllerList = ChromeBrowserController.FindAllVisibleBrowser(ChromeBrowserType.NoteHistoryViewer);

                    if (controllerList != null)
                    {
                        // The cast assumes every browser returned for the NoteHistoryViewer type
                        // is a ChromeBrowserNoteHistoryController. One viewer per note GUID is
                        // reused instead of opening a duplicate.
                        ChromeBrowserController controller = controllerList.Find(c => ((ChromeBrowserNoteHistoryController)c).NoteGUID == noteGUID);
                        if (controller != null)
                        {
                            controller.ShowWindowAndActivate();
                            return;
                        }
                    }

                    string url = ApplicationConstants.GetNoteHistoryLink(noteGUID);
                    if (!string.IsNullOrEmpty(url))
                    {
                        Window parentWindow = GetParentWindow();

                        // Connectivity is checked against a separate link before any window is
                        // created, so an offline user sees the error dialog instead of an empty
                        // viewer.
                        if (!ChromeBrowserController.CheckConnection(ApplicationConstants.GetNoteHistoryLinkToCheckConnection(noteGUID)))
                        {
                            ChromeBrowserController.ShowNetworkErrorMessage(parentWindow);
                            return;
                        }

                        ChromeBrowserNoteHistoryController result = (ChromeBrowserNoteHistoryController)ChromeBrowserController.Create(null, ChromeBrowserType.NoteHistoryViewer);

                        if (result == null)
                            return;

                        result.NoteId = noteId;
                        result.NoteGUID = noteGUID;
                        result.LoadUrl(url);
                        result.SetInitialSize(new Size(940, 600));

                        result.Control.Title = CurrentNote.Title;

                        result.Show();
                    }
                }
            }
        }

        /// <summary>
        /// The position is taken relative to the element that raised the event, and the view uses
        /// it to place its drop indicator.
        /// </summary>
        private void _control_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                Point point = e.GetPosition((IInputElement)e.Source);
                _control.OnNoteViewDragOver(sender, e.Data, point.X, point.Y);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void _control_Drop(object sender, DragEventArgs e)
        {
            try
            {
                OnDrop(e.Data);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Public entry points let drag sources outside WPF events drive the same drop, leave and
        /// over logic. OnDragOver passes a null sender and integer coordinates.
        /// </summary>
        public void OnDrop(IDataObject dataObject)
        {
            try
            {
                _control.OnNoteViewDrop(dataObject);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void OnDragLeave(IDataObject dataObject)
        {
            try
            {
                _control.OnNoteViewDragLeave(dataObject);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void OnDragOver(IDataObject dataObject, int cursorPositionX, int cursorPositionY)
        {
            try
            {
                _control.OnNoteViewDragOver(null, dataObject, cursorPositionX, cursorPositionY);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only a mouse pick commits at once. Moving through the list with the keyboard waits for
        /// Enter or for the combo to lose focus.
        /// </summary>
        void cmbNotebooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (_control.cmbNotebooks.IsSelectedByMouseClick)
                {
                    SetNewNotebook();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Leaving the combo commits whatever is selected. SetNewNotebook ignores the call when the
        /// selection already matches the note.
        /// </summary>
        void cmbNotebooks_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                SetNewNotebook();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Replaces the title text only when the title box is focused, the text differs, and the
        /// main window is not the active one. The write is wrapped in BeginEdit and EndEdit, and
        /// the finally block guarantees EndEdit.
        /// </summary>
        private void UpdateTitleText(string text)
        {
            try
            {
                if (_control.txtNoteTitle.IsFocused && _control.txtNoteTitle.Text != text && !(BaseController.GetMainWindow().IsActive))
                {
                    try
                    {
                        CurrentNote.BeginEdit();
                        _control.txtNoteTitle.Text = text;
                    }
                    finally
                    {
                        CurrentNote.EndEdit();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// While a title or author box has focus, its binding is switched to OneWayToSource. Each
        /// keystroke still reaches the note, but note changes cannot overwrite what is being typed.
        /// The Tag holds a TypeTextBox whose name matches the bound Note property.
        /// </summary>
        private void waterMarkedTxtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentNote != null)
                {
                    TextBox tb = (TextBox)sender;

                    string oldSelectedText = tb.SelectedText;

                    BindingOperations.ClearBinding(tb, TextBox.TextProperty);
                    // The same binding path comes from the Tag, so Author binds Note.Author and
                    // Title binds Note.Title. The switch below reads the matching property.
                    Binding b = new Binding(tb.Tag.ToString())
                                         {
                                             Source = CurrentNote,
                                             Mode = BindingMode.OneWayToSource,
                                             UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                         };

                    string text;
                    try
                    {
                        CurrentNote.BeginEdit();
                        switch ((TypeTextBox)tb.Tag)
                        {
                            case TypeTextBox.Author:
                                {
                                    text = CurrentNote.Author;
                                    break;
                                }
                            case TypeTextBox.Title:
                                {
                                    text = CurrentNote.Title;
                                    break;
                                }
                            default:
                                {
                                    text = string.Empty;
                                    break;
                                }
                        }
                        // Setting Text after the binding is applied seeds the box with the note's
                        // value and pushes it back through the binding. BeginEdit and EndEdit
                        // enclose that write.
                        tb.SetBinding(TextBox.TextProperty, b);
                        tb.Text = text;

                        // Writing Text resets the selection. If the whole value was selected
                        // before, for example title "Plan" fully selected, it is selected again so
                        // typing still replaces it.
                        if (text == oldSelectedText)
                        {
                            tb.SelectAll();
                        }
                    }
                    finally
                    {
                        this.CurrentNote.EndEdit();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Skipped for notes still flagged JustCreated. Otherwise the text is trimmed (" Plan "
        /// becomes "Plan") and written to the note only if it differs. The TwoWay binding is then
        /// restored, and the container controller is told to refresh the note's properties.
        /// </summary>
        private void waterMarkedTxtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentNote != null && !CurrentNote.JustCreated)
                {
                    TextBox tb = (TextBox)sender;
                    tb.Text = tb.Text.Trim();

                    switch ((TypeTextBox)tb.Tag)
                    {
                        case TypeTextBox.Author:
                            {
                                if (CurrentNote.Author != tb.Text)
                                {
                                    // update note properties when "leaving" a note and back to it
                                    CurrentNote.Author = tb.Text;
                                }
                                break;
                            }
                        case TypeTextBox.Title:
                            {
                                if (CurrentNote.Title != tb.Text)
                                {
                                    // update note properties when "leaving" a note and back to it
                                    CurrentNote.Title = tb.Text;
                                }
                                break;
                            }
                    }
                    // Returns the box to TwoWay binding, so later changes to the note, such as
                    // from sync, show up while it is unfocused.
                    BindingOperations.ClearBinding(tb, TextBox.TextProperty);
                    Binding b = new Binding(tb.Tag.ToString())
                                         {
                                             Source = CurrentNote,
                                             Mode = BindingMode.TwoWay,
                                             UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                         };
                    tb.SetBinding(TextBox.TextProperty, b);

                    _containerController.UpdateNoteProperties(CurrentNote);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The HTML editor's controller is reached only after the editor has loaded. This is where
        /// leaving it gets tied to CommitChanges.
        /// </summary>
        private void chrome_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.htmlNoteViewer.chromium.Controller.ChromeFocusLost += Controller_ChromeFocusLost;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Right after a note is displayed, both buttons are disabled regardless of editor state.
        /// At any other time they mirror the editor's CanUndo and CanRedo. With no editor, the
        /// buttons are left untouched.
        /// </summary>
        public void SetUndoRedoButtons(bool onNoteDisplayed)
        {
            var editor = CurrentNoteEditor;
            if (editor != null)
            {
                if (onNoteDisplayed)
                {
                    _control.htmlNoteViewer.btnUndo.IsEnabled = _control.htmlNoteViewer.btnRedo.IsEnabled = false;
                    return;
                }
                _control.htmlNoteViewer.btnUndo.IsEnabled = editor.CanUndo();
                _control.htmlNoteViewer.btnRedo.IsEnabled = editor.CanRedo();
            }
        }

        /// <summary>
        /// The three list-driven NoteController events are wired only for the integrated instance.
        /// Every other subscription applies to every instance. Dispose removes the same set in the
        /// same split.
        /// </summary>
        private void SubscribeControllersEvents()
        {
            Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;

            ApplicationController.Instance.OnApplicationClosing += Instance_OnApplicationClosing;
            ApplicationController.Instance.BeforeApplicationClosing += Instance_BeforeApplicationClosing;

            if (IntegratedEditor)
            {
                NoteController.Instance.DisplayNoteChanging += NoteController_DisplayNoteChanging;
                NoteController.Instance.NoteListLoadFinished += Instance_NoteListLoadFinished;
                NoteController.Instance.NoteDeleted += NoteController_NoteDeleted;
            }
            NoteController.Instance.NotesUpdated += NoteController_NoteUpdated;

            QueryDefinition.Instance.QueryDefinitionChanged += Instance_QueryDefinitionChanged;
            SyncController.Instance.SyncCommitted += Instance_SyncCommitted;
            NotebookController.Instance.UpdatedNotebookSource += Instance_UpdatedNotebookSource;

            ApplicationController.Instance.SystemSuspended += Instance_SystemSuspended;
            ApplicationController.Instance.SystemResumed += Instance_SystemResumed;
        }

        /// <summary>
        /// Re-reads the combo's SelectedValue from its source after the notebook collection
        /// changes, so the note's notebook stays selected.
        /// </summary>
        private void Instance_UpdatedNotebookSource()
        {
            try
            {
                if (this._control != null && this._control.cmbNotebooks != null)
                {
                    BindingExpressionBase expression = this._control.cmbNotebooks.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedValueProperty);
                    if (expression != null)
                    {
                        expression.UpdateTarget();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// After the note list reloads, editability is recomputed from the note the editor is
        /// actually showing. Deleted notes become read-only, and the change goes through Invoke.
        /// </summary>
        private void Instance_NoteListLoadFinished(NoteSource noteSource, NoteSource arg3, int[] arg4, ReasonOfNoteLoad arg5)
        {
            try
            {
                var editor = CurrentNoteEditor;
                if (editor != null)
                {
                    Note note = editor.CurrentNote;
                    if (note != null)
                    {
                        Invoke((Action<bool>)SetContentEditable, !note.IsDeletedNote);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The thumbnail window is closed in its own try, so a failure there does not stop the
        /// remaining cleanup. The static and singleton events are then detached; without that,
        /// those publishers would keep this controller reachable. Fields are cleared next, and
        /// base.Dispose runs last. An exception in a later step skips the steps after it but is
        /// logged.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                try
                {
                    if (_thumbnailWindow != null)
                    {
                        _thumbnailWindow.Close();
                        _thumbnailWindow = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }

                Facade.OnAfterDatabaseOpen -= Facade_OnAfterDatabaseOpen;

                ApplicationController.Instance.OnApplicationClosing -= Instance_OnApplicationClosing;

                ApplicationController.Instance.BeforeApplicationClosing -= Instance_BeforeApplicationClosing;

                if (IntegratedEditor)
                {
                    NoteController.Instance.DisplayNoteChanging -= NoteController_DisplayNoteChanging;
                    NoteController.Instance.NoteDeleted -= NoteController_NoteDeleted;
                    NoteController.Instance.NoteListLoadFinished -= Instance_NoteListLoadFinished;
                }
                NoteController.Instance.NotesUpdated -= NoteController_NoteUpdated;

                QueryDefinition.Instance.QueryDefinitionChanged -= Instance_QueryDefinitionChanged;
                SyncController.Instance.SyncCommitted -= Instance_SyncCommitted;
                NotebookController.Instance.UpdatedNotebookSource -= Instance_UpdatedNotebookSource;

                ApplicationController.Instance.SystemSuspended -= Instance_SystemSuspended;
                ApplicationController.Instance.SystemResumed -= Instance_SystemResumed;

                // Disposes the shared timer only when this is the integrated instance. Other
                // instances leave it running for the rest.
                DisposeCommitChangesTimer();
                _tools = null;
                _findWithinNotePanel = null;
                _currentNote = null;
                _containerController = null;

                // _notebooks is readonly and set in the constructor, so only the filter handler is
                // detached, not the view itself.
                if (_notebooks != null)
                    this._notebooks.Filter -= _notebooks_Filter;

                if (_editors != null)
                {
                    _editors.Clear();
                    _editors = null;
                }

                base.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Resuming restarts the shared timer. Suspend stopped it, so periodic commits pause while
        /// the system sleeps.
        /// </summary>
        private void Instance_SystemResumed()
        {
            try
            {
                _noteChangeTriggerTimer.Start();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void Instance_SystemSuspended()
        {
            try
            {
                _noteChangeTriggerTimer.Stop();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Unlike the two accessors below, this one returns null instead of throwing when the view
        /// or HTML viewer is gone.
        /// </summary>
        public StylableChromeController StylableChromeController
        {
            get
            {
                if (_control == null || _control.htmlNoteViewer == null)
                    return null;

                return _control.htmlNoteViewer.Controller;
            }
        }
        public ChromeController ChromeController
        {
            get
            {
                return _control.htmlNoteViewer.chromium.Controller;
            }
        }
        public InkController InkController
        {
            get
            {
                return _control.inkNoteViewer.ink.Controller;
            }
        }

        /// <summary>
        /// Skipped once disposed. Enabling turns on every property control. Disabling also
        /// collapses the tag view, and collapses each hyperlink only if it has no text, so a
        /// read-only note still shows its source URL and location.
        /// </summary>
        private void EnableControlInternal(bool value)
        {
            try
            {
                if (!Disposed)
                {
                    _control.txtAuthor.IsEnabled = value;
                    _control.txtNoteTitle.IsEnabled = value;
                    _control.hlSourceUrl.IsEnabled = value;
                    _control.hlSourceUrl.Visibility = value || !string.IsNullOrEmpty(_control.hlSourceUrl.Text) ? Visibility.Visible : Visibility.Collapsed;
                    _control.hlLocation.IsEnabled = value;
                    _control.hlLocation.Visibility = value || !string.IsNullOrEmpty(_control.hlLocation.Text) ? Visibility.Visible : Visibility.Collapsed;
                    _control.cmbNotebooks.IsEnabled = value;
                    _control.tpDateCreated.IsEnabled = value;
                    _control.tpDateUpdated.IsEnabled = value;
                    _control.dpDateCreated.IsEnabled = value;
                    _control.dpDateUpdated.IsEnabled = value;
                    _control.noteTagsView.IsEnabled = value;
                    _control.noteTagsView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #region Find Within Note
        public string GetFindWithinNotesText()
        {
            return _control.htmlNoteViewer.findWithinNotes.txtQuery.Text;
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommands.Instance.FindPrevBySearch();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppCommands.Instance.FindNextBySearch();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Non-empty query text is parsed and normalised into tokens. An empty box falls back to
        /// the global search terms without negation, so clearing the box restores the note-list
        /// search highlights. Nothing happens if the HTML editor has been disposed.
        /// </summary>
        private void txtQuery_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ChromeController chromeController = _control.htmlNoteViewer.chromium.Controller;
                if (!chromeController.Disposed)
                {
                    string queryText = _control.htmlNoteViewer.findWithinNotes.txtQuery.Text;
                    string[] result = null;
                    if (!string.IsNullOrEmpty(queryText))
                    {
                        QueryTokens tokens = QueryStringParser.ParseQuery(queryText);
                        result = QueryStringParser.GetNormalizedTokensStrings(tokens);
                    }

                    chromeController.HighlightSearch(result ?? QueryDefinition.Instance.SearchTermsWithoutNegation, true, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Besides hiding the panel and clearing the query, this resets showFindWithinNote so the
        /// next note opens without the panel.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _findWithinNotePanel.Visibility = Visibility.Collapsed;
                _control.htmlNoteViewer.findWithinNotes.txtQuery.Clear();
                showFindWithinNote = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Getter: ANDs IsContentEditable across the non-null editors, so it is true only if all of
        /// them are editable, and also true when there are none. Setter: pushes the value to each
        /// editor, shows each toolbar only if editable and enabled by the relevant setting, then
        /// enables or disables the property controls.
        /// </summary>
        public bool IsContentEditable
        {
            get
            {
                bool result = true;
                foreach (var editor in _editors)
                {
                    if (editor.Value != null)
                    {
                        result &= editor.Value.IsContentEditable;
                    }
                }

                return result;
            }
            set
            {
                foreach (var editor in _editors)
                {
                    if (editor.Value != null)
                    {
                        editor.Value.IsContentEditable = value;
                    }
                }

                // The integrated controller uses the main-window toolbar setting; other windows
                // use the separate-window setting.
                if (AppCommands.Instance.IntegratedControllerInUse())
                {
                    _control.htmlNoteViewer.pnlFont.Visibility = value && ApplicationContext.ShowMainEditingToolbar ? Visibility.Visible : Visibility.Collapsed;
                    _control.inkNoteViewer.pnlInkTools.Visibility = value && ApplicationContext.ShowMainEditingToolbar ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    _control.htmlNoteViewer.pnlFont.Visibility = value && ApplicationContext.ShowSeparateEditingToolbar ? Visibility.Visible : Visibility.Collapsed;
                    _control.inkNoteViewer.pnlInkTools.Visibility = value && ApplicationContext.ShowSeparateEditingToolbar ? Visibility.Visible : Visibility.Collapsed;
                }

                EnableControl(value);
            }
        }

        /// <summary>
        /// Routes EnableControlInternal through Invoke, so callers off the view's thread can still
        /// toggle the controls.
        /// </summary>
        public void EnableControl(bool state)
        {
            try
            {
                Invoke((Action<bool>)this.EnableControlInternal, state);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #region focus
        /// <summary>
        /// MakeEditorActive sets this flag on one controller and clears it on all others.
        /// GetFocusedNoteController returns the first controller whose flag is set.
        /// </summary>
        private bool _isActiveEditor;
        public bool IsActiveEditor
        {
            get { return _isActiveEditor; }
            // The change event fires on every assignment, true or false, as long as a note is
            // shown. Listeners therefore also hear about editors losing activation.
            private set
            {
                _isActiveEditor = value;
                if (focusedEditorNoteChanged != null && CurrentNote != null)
                    focusedEditorNoteChanged(this);
            }
        }

        private void window_Activated(object sender, EventArgs e)
        {
            MakeEditorActive();
        }

        /// <summary>
        /// This instance is set active before the others are cleared, so the event for this one
        /// fires first. An editor dialog also focuses its own window. Called from control_Loaded
        /// and on every activation of the parent window.
        /// </summary>
        private void MakeEditorActive()
        {
            try
            {
                IsActiveEditor = true;
                if (ViewType == NoteContentEditorType.EditorDialog)
                {
                    Window window = GetParentWindow();
                    if (window != null)
                    {
                        window.Focus();
                    }
                }

                List<NoteViewController> controllers = ExistingControllers.Instance.GetControllers<NoteViewController>();
                if (controllers != null)
                {
                    foreach (var controller in controllers)
                    {
                        if (controller != this)
                        {
                            controller.IsActiveEditor = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion
        /// <summary>
        /// SetNotebooks needs a connected database, so it is retried here for views built before
        /// the database opened.
        /// </summary>
        private void Facade_OnAfterDatabaseOpen()
        {
            try
            {
                SetNotebooks();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Enter raises LostFocus on the field by hand, which runs the trim-and-save handler, then
        /// moves focus to the note editor. Tab with no modifiers from the source URL's toggle
        /// button also jumps to the editor. Any other key marks the editor as changed.
        /// </summary>
        private void txtNoteTitle_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The exception applies only to the title box under the ja-jp input language. For
                // example, Enter in the author box still commits when that language is active.
                if ((e.Key == Key.Enter) && !(InputLanguageManager.Current.CurrentInputLanguage.Name.ToLower() == JP_CULTURE && sender == _control.txtNoteTitle))
                {
                    ((UIElement)sender).RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent, sender));
                    CurrentNoteEditor.Focus();
                    e.Handled = true;
                }
                else if (e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && sender == _control.hlSourceUrl && e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton)
                {
                    CurrentNoteEditor.Focus();
                    e.Handled = true;
                }
                else
                {
                    // The HasChanges setter only sets the editor's flag. The next timer tick or
                    // focus loss then commits.
                    HasChanges = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Called through Invoke from UpdateNoteState. A null result there abandons the commit.
        /// </summary>
        private bool GetTitleEditorVisible()
        {
            try
            {
                return _control != null && _control.txtNoteTitle.IsLoaded;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the cached editor for the kind, or reads it from the view when the slot is empty
        /// and caches it. Either the ink or the HTML controller is cast to its concrete type. After
        /// Dispose the map is null and this returns null.
        /// </summary>
        public INoteContentEditor GetEditor(bool isInk)
        {
            INoteContentEditor editor = null;
            try
            {
                if (_editors == null)
                    return null;
                _editors.TryGetValue(isInk, out editor);
                if (editor == null)
                {
                    if (isInk)
                        editor = (InkController)_control.inkNoteViewer.ink.Controller;
                    else
                        editor = (ChromeController)_control.htmlNoteViewer.chromium.Controller;

                    if (editor != null)
                    {
                        if (_editors.ContainsKey(isInk))
                        {
                            _editors[isInk] = editor;
                        }
                        else
                        {
                            _editors.Add(isInk, editor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return editor;
        }

        /// <summary>
        /// A shown note picks its editor by IsInk. With no note, the HTML editor is returned, which
        /// is what ClearView clears.
        /// </summary>
        public INoteContentEditor CurrentNoteEditor
        {
            get
            {
                bool isInk = false;
                if (CurrentNote != null)
                    isInk = CurrentNote.IsInk;

                return GetEditor(isInk);
            }
        }

        /// <summary>
        /// The native sync arguments are not used. The queued UpdateNoteUid only refreshes a
        /// binding.
        /// </summary>
        private void Instance_SyncCommitted(IntPtr sync, IntPtr transaction, Evernote.Core.NativeObjects.SyncHints hints)
        {
            try
            {
                BeginInvoke((Action)UpdateNoteUid);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Re-reads the history link's Visibility binding, since a committed sync can change
        /// whether the note's history is available.
        /// </summary>
        private void UpdateNoteUid()
        {
            try
            {
                BindingExpressionBase be = _control.hlNoteHistory.GetBindingExpression(UIElement.VisibilityProperty);
                if (be != null)
                {
                    be.UpdateTarget();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Enter in the author box or a date picker pushes the note's properties to the container
        /// controller, scrolls the box back to its start, and pulls keyboard focus onto the
        /// NoteView.
        /// </summary>
        private void _control_TextKeydown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter || (e.Key == Key.Enter && (InputLanguageManager.Current.CurrentInputLanguage.Name.ToLower() == JP_CULTURE && sender == _control.txtAuthor)))
                {
                    _containerController.UpdateNoteProperties(CurrentNote);
                    ((TextBox)sender).ScrollToHome();

                    // Move the keyboard focus to the NoteView so that it leaves the text box
                    Style controlStyle = _control.FocusVisualStyle;
                    // The focus visual is set to null before focusing and restored afterwards, so
                    // the NoteView takes focus without showing a focus rectangle.
                    _control.FocusVisualStyle = null;
                    _control.Focusable = true;
                    _control.Focus();
                    // Focusable is turned back off once focus has moved, so the NoteView does not
                    // become a tab stop.
                    _control.Focusable = false;
                    _control.FocusVisualStyle = controlStyle;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs its body only once. When asked to, it builds the HTML thumbnailer, the printer and
        /// the ink thumbnailer. It caches the container controller, marks this editor active, and
        /// re-activates it whenever the parent window is activated.
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_loaded)
                    return;

                if (_control.CreatePrinterAndThumbnailer)
                {
                    _control.Thumbnailer = new ChromeControl(NoteContentEditorType.Thumbnailer);
                    _control.Printer = new ChromeControl(NoteContentEditorType.Printer);
                    _control.InkThumbnailer = new InkControl(NoteContentEditorType.Thumbnailer);
                    _control.AddVisualChild(_control.InkThumbnailer);
                    // Show() lets WPF load the Thumbnailer inside a real window. The window is
                    // then hidden and stays alive until Dispose closes it.
                    _thumbnailWindow = new Window();
                    _thumbnailWindow.Top = -32000;
                    _thumbnailWindow.Left = -32000;
                    _thumbnailWindow.ShowInTaskbar = false;
                    _thumbnailWindow.Content = _control.Thumbnailer;
                    _thumbnailWindow.Show();
                    _thumbnailWindow.Visibility = Visibility.Hidden;
                    // Subscribed before the printer joins the visual tree, so PrinterLoaded sees
                    // its first Loaded and can hand the controller over.
                    _control.Printer.Loaded += PrinterLoaded;

                    _control.AddVisualChild(_control.Printer);
                }

                _containerController = ExistingControllers.Instance.GetController<NoteContainerController>();

                Window window = GetParentWindow();
                MakeEditorActive();
                if (window != null)
                {
                    window.Activated += window_Activated;
                }


                _loaded = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// One-shot: after detaching, it registers the printer's controller with the application
        /// commands, which can happen only once the printer has loaded.
        /// </summary>
        private void PrinterLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.Printer.Loaded -= PrinterLoaded;
                AppCommands.Instance.SetPrinterController(_control.Printer.Controller);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only default views react. Each reason is a flag test, so SearchNext combined with other
        /// flags still counts. On a match the find panel is closed through BeginInvoke, matches are
        /// highlighted if the main window is enabled, and the HTML editor refreshes its images.
        /// </summary>
        private void Instance_QueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
        {
            try
            {
                if (CurrentNoteEditor == null)
                    return;

                if (ViewType == NoteContentEditorType.Default)
                {
                    bool isSearchNext = (reason & QueryDefinition.ReasonOfChange.SearchNext) == QueryDefinition.ReasonOfChange.SearchNext;
                    bool isSearchPrev = (reason & QueryDefinition.ReasonOfChange.SearchPrev) == QueryDefinition.ReasonOfChange.SearchPrev;

                    if (isSearchNext || isSearchPrev || (reason & QueryDefinition.ReasonOfChange.SavedSearch) == QueryDefinition.ReasonOfChange.SavedSearch)
                    {
                        showFindWithinNote = false;
                        BeginInvoke((Action<bool>)ShowFindWithinNotePanel, false);
                        if (BaseController.IsMainWindowEnabled)
                            CurrentNoteEditor.HighlightSearch(true, null);

                        if (CurrentNoteEditor.IsNoteEditor)
                        {
                            ChromeController cc = (ChromeController)CurrentNoteEditor;
                            cc.RefreshNoteImages();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void ShowFindWithinNotePanel(bool visibility)
        {
            try
            {
                this.Control.htmlNoteViewer.findWithinNotes.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Visibility is set before content, so the right editor shows before it starts loading. A
        /// null note hides both editors and clears nothing itself.
        /// </summary>
        private void SetEditorContent(Note note)
        {
            try
            {
                SetEditorVisiblity(note);
                if (CurrentNoteEditor != null)
                {
                    CurrentNoteEditor.SetContent(note);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// A null note hides every editor that exists. Otherwise the ink editor is visible exactly
        /// when the note is ink and the HTML editor is visible otherwise. A missing editor throws
        /// here, and the error is logged.
        /// </summary>
        private void SetEditorVisiblity(Note note)
        {
            try
            {
                if (note == null)
                {
                    foreach (INoteContentEditor editor in _editors.Values)
                    {
                        if (editor != null)
                        {
                            editor.SetVisibility(false);
                        }
                    }
                }
                else
                {
                    bool isInk = note.IsInk;
                    GetEditor(true).SetVisibility(isInk);
                    GetEditor(false).SetVisibility(!isInk);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Phase one copies each flagged field from a matching update into CurrentNote and clears
        /// that flag, so the next commit does not resend it as a local edit. Phase two applies
        /// notebook, content and encrypted-content changes, but only when the update did not come
        /// from this editor. After that, both notes' change flags are reset.
        /// </summary>
        private void NoteController_NoteUpdated(List<UpdatedNote> updatedNotes, IBrowserWrapper sender)
        {
            try
            {
                Note notesToUpdate; NoteChanges noteChanges;
                foreach (var note in updatedNotes)
                {
                    notesToUpdate = note.Note;
                    noteChanges = note.NoteChanges;
                    if (CurrentNote != null && notesToUpdate != null && CurrentNote.Uid == notesToUpdate.Uid)
                    {
                        if ((noteChanges & NoteChanges.Tags_Changed) == NoteChanges.Tags_Changed)
                        {
                            // Tags are diffed by Uid. For example, current {1,2} against updated
                            // {2,3} records 3 as Add and 1 as Remove, and the tag view applies
                            // only that difference.
                            int[] currentTagIds = CurrentNote.Tags.Select(t => t.Uid).ToArray();
                            HashSet<int> hsCurrentTagIds = new HashSet<int>(currentTagIds);

                            //AddedTags and DeletedTags
                            IDictionary<Tag, NoteTagChange> changedTags = new Dictionary<Tag, NoteTagChange>();
                            // The updated note's tag collection is read under its own Sync lock,
                            // so it cannot change between the two passes.
                            lock (notesToUpdate.Tags.Sync)
                            {
                                for (int i = 0; i < notesToUpdate.Tags.Count; i++)
                                {
                                    if (!hsCurrentTagIds.Contains(notesToUpdate.Tags[i].Uid))
                                        changedTags.Add(notesToUpdate.Tags[i], NoteTagChange.Add);
                                }

                                for (int i = 0; i < CurrentNote.Tags.Count; i++)
                                {
                                    Tag currentTag = CurrentNote.Tags[i];
                                    Tag t = notesToUpdate.Tags.FirstOrDefault(tt => tt.Uid == currentTag.Uid);
                                    if (t == null)
                                        changedTags.Add(currentTag, NoteTagChange.Remove);
                                }
                            }

                            _control.noteTagsView.Controller.InvokeChangedTagCollection(changedTags);
                        }
                        if ((noteChanges & NoteChanges.Title_Changed) == NoteChanges.Title_Changed)
                        {
                            CurrentNote.Title = notesToUpdate.Title;
                            CurrentNote.NoteChanges &= ~NoteChanges.Title_Changed;
                        }
                        if ((noteChanges & NoteChanges.SourceUrl_Changed) == NoteChanges.SourceUrl_Changed)
                        {
                            CurrentNote.SourceURL = notesToUpdate.SourceURL;
                            CurrentNote.NoteChanges &= ~NoteChanges.SourceUrl_Changed;
                        }
                        if ((noteChanges & NoteChanges.Author_Changed) == NoteChanges.Author_Changed)
                        {
                            CurrentNote.Author = notesToUpdate.Author;
                            CurrentNote.NoteChanges &= ~NoteChanges.Author_Changed;
                        }
                        if ((noteChanges & NoteChanges.Longitude_Changed) == NoteChanges.Longitude_Changed)
                        {
                            CurrentNote.Longitude = notesToUpdate.Longitude;
                            CurrentNote.NoteChanges &= ~NoteChanges.Longitude_Changed;
                        }
                        if ((noteChanges & NoteChanges.Latitude_Changed) == NoteChanges.Latitude_Changed)
                        {
                            CurrentNote.Latitude = notesToUpdate.Latitude;
                            CurrentNote.NoteChanges &= ~NoteChanges.Latitude_Changed;
                        }
                        if ((noteChanges & NoteChanges.Altitude_Changed) == NoteChanges.Altitude_Changed)
                        {
                            CurrentNote.Altitude = notesToUpdate.Altitude;
                            CurrentNote.NoteChanges &= ~NoteChanges.Altitude_Changed;
                        }
                        if ((noteChanges & NoteChanges.GeoCountry_Changed) == NoteChanges.GeoCountry_Changed)
                        {
                            CurrentNote.GeoCountry = notesToUpdate.GeoCountry;
                            CurrentNote.NoteChanges &= ~NoteChanges.GeoCountry_Changed;
                        }
                        if ((noteChanges & NoteChanges.GeoAdminLevel1_Changed) == NoteChanges.GeoAdminLevel1_Changed)
                        {
                            CurrentNote.GeoAdminLevel1 = notesToUpdate.GeoAdminLevel1;
                            CurrentNote.NoteChanges &= ~NoteChanges.GeoAdminLevel1_Changed;
                        }
                        if ((noteChanges & NoteChanges.GeoAdminLevel2_Changed) == NoteChanges.GeoAdminLevel2_Changed)
                        {
                            CurrentNote.GeoAdminLevel2 = notesToUpdate.GeoAdminLevel2;
                            CurrentNote.NoteChanges &= ~NoteChanges.GeoAdminLevel2_Changed;
                        }
                        if ((noteChanges & NoteChanges.GeoAdminLevel3_Changed) == NoteChanges.GeoAdminLevel3_Changed)
                        {
                            CurrentNote.GeoAdminLevel3 = notesToUpdate.GeoAdminLevel3;
                            CurrentNote.NoteChanges &= ~NoteChanges.GeoAdminLevel3_Changed;
                        }
                        if ((noteChanges & NoteChanges.DateUpdated_Changed) == NoteChanges.DateUpdated_Changed)
                        {
                            CurrentNote.DateUpdated = notesToUpdate.DateUpdated;
                            CurrentNote.NoteChanges &= ~NoteChanges.DateUpdated_Changed;
                        }
                        if ((noteChanges & NoteChanges.DateCreated_Changed) == NoteChanges.DateCreated_Changed)
                        {
                            CurrentNote.DateCreated = notesToUpdate.DateCreated;
                            CurrentNote.NoteChanges &= ~NoteChanges.DateCreated_Changed;
                        }
                    }
                }
                // With no editor, the content and notebook merge below is skipped. The property
                // merge above has already been applied.
                if (CurrentNoteEditor == null)
                    return;

                #region HTML or Ink is changed

                UpdatedNote withNoteUpdated = null; Note noteToUpdate = null; NoteChanges noteUpdatedChanges = 0;
                if (CurrentNote != null)
                {
                    int currentId = CurrentNote.Uid;
                    // Uses the first entry whose note has the current Uid, which may differ from
                    // the entry that matched in the loop above.
                    withNoteUpdated = updatedNotes.Find(u => u.Note.Uid == currentId);
                }
                if (withNoteUpdated != null)
                {
                    noteToUpdate = withNoteUpdated.Note;
                    noteUpdatedChanges = withNoteUpdated.NoteChanges;
                }

                // UpdateNoteState passes editor.Tag into UpdateNoteTask. An update whose sender
                // equals that tag is this editor's own save coming back, and its content must not
                // be reloaded over newer typing.
                if (sender == null || sender != CurrentNoteEditor.Tag)
                {
                    if (noteToUpdate != null && CurrentNote != null && CurrentNote.Uid == noteToUpdate.Uid)
                    {
                        if ((noteUpdatedChanges & NoteChanges.Notebook_Changed) == NoteChanges.Notebook_Changed)
                        {
                            CurrentNote.NotebookID = noteToUpdate.NotebookID;
                            CurrentNote.NoteChanges &= ~NoteChanges.Notebook_Changed;
                        }

                        if ((noteUpdatedChanges & NoteChanges.Content_Changed) == NoteChanges.Content_Changed)
                        {
                            // Content, title, resources and HTML are copied. The resources are
                            // replaced as a whole inside an edit bracket. DecryptedRegion is then
                            // cleared, so a region decrypted for the old content is not reused for
                            // the new one.
                            CurrentNote.Content = noteToUpdate.Content;
                            try
                            {
                                CurrentNote.BeginEdit();
                                CurrentNote.Title = noteToUpdate.Title;
                                CurrentNote.Resources.Clear();
                                CurrentNote.Resources.AddRange(noteToUpdate.Resources);
                            }
                            finally
                            {
                                CurrentNote.EndEdit();
                            }

                            CurrentNote.HtmlContent = noteToUpdate.HtmlContent;
                            CurrentNote.DecryptedRegion = null;
                            // Queued, not waited for: a save forced on the UI thread (Ctrl+S in
                            // another window of this note) waits for this handler to end.
                            BeginInvoke(new Action<Note>(SetEditorContent), CurrentNote);
                        }

                        if ((noteUpdatedChanges & NoteChanges.CryptedContent_Changed) == NoteChanges.CryptedContent_Changed)
                        {
                            CurrentNote.CryptedContents.Clear();
                            CurrentNote.CryptedContents.AddRange(noteToUpdate.CryptedContents);
                        }

                        // Clearing the flags on both notes stops the merged remote values from
                        // being sent back in the next commit.
                        CurrentNote.NoteChanges = NoteChanges.None;
                        noteToUpdate.NoteChanges = NoteChanges.None;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// For each update matching the shown note with a changed title, UpdateTitleText runs
        /// through Invoke. That method applies only while the title box is focused and the main
        /// window is inactive.
        /// </summary>
        private void UpdateNoteTitle(List<UpdatedNote> updatedNotes)
        {
            foreach (var note in updatedNotes)
            {
                Note notesToUpdate = note.Note;
                NoteChanges noteChanges = note.NoteChanges;
                if (CurrentNote != null && notesToUpdate != null && CurrentNote.Uid == notesToUpdate.Uid)
                {
                    if ((noteChanges & NoteChanges.Title_Changed) == NoteChanges.Title_Changed)
                    {
                        Invoke((Action<string>)UpdateTitleText, notesToUpdate.Title);
                    }
                }
            }
        }

        /// <summary>
        /// A view moved into its own window detaches from list-driven display and reload events, so
        /// it keeps its note when the list selection changes. NoteDeleted and NotesUpdated stay
        /// attached.
        /// </summary>
        public void SetSeparateWindowMode()
        {
            NoteController.Instance.DisplayNoteChanging -= NoteController_DisplayNoteChanging;
            NoteController.Instance.NoteListLoadFinished -= Instance_NoteListLoadFinished;
        }

        /// <summary>
        /// All display work goes through Invoke, so callers on any thread reach the same path.
        /// </summary>
        public void ShowNote(Note note)
        {
            Invoke((Action<Note>)ShowNoteInternal, note);
        }

        /// <summary>
        /// Switching to a different note, or to none, first commits the current one. Under
        /// _commitLock, a null-to-null call just clears the view, the same Uid with the same tag
        /// count is ignored, and otherwise CurrentNote is replaced. Outside the lock, content,
        /// bindings, editability, toolbars and undo buttons are refreshed for the new note.
        /// </summary>
        private void ShowNoteInternal(Note note)
        {
            try
            {
                if (CurrentNote != null)
                {
                    if (note == null || CurrentNote.Uid != note.Uid)
                    {
                        CommitChanges();
                    }
                }

                lock (_commitLock)
                {
                    if (CurrentNote == null && note == null)
                    {
                        SetEditorContent(null);
                        ClearView();
                        return;
                    }
                    // Tag count is part of the sameness test. For example, note 42 shown with 3
                    // tags and requested with 4 is displayed again, so the tag view refreshes.
                    if (CurrentNote != null && note != null && CurrentNote.Uid == note.Uid && CurrentNote.Tags.Count == note.Tags.Count)
                        return;
                    CurrentNote = note;
                }

                if (note == null)
                {
                    SetEditorContent(null);
                    ClearView();
                    return;
                }

                if (focusedEditorNoteChanged != null)
                {
                    focusedEditorNoteChanged(this);
                }

                Logger.Instance.Info(string.Format("Displaying Note. {0}", note));

                lock (_commitLock)
                {
                    if (string.IsNullOrEmpty(note.HtmlContent))
                    {
                        // Empty HTML is replaced with a minimal document before the editor
                        // receives the note.
                        note.HtmlContent = "<html></html>";
                    }

                    if (CurrentNoteEditor != null)
                    {
                        SetEditorContent(note);
                        ShowFindWithinNotePanel(showFindWithinNote && !note.IsDeletedNote);
                    }
                }

                Logger.Instance.Info(string.Format("Displaying Note. SetDataContext {0}", note));
                SetDataContext(CurrentNote);
                // Deleted notes are shown read-only, and the toolbars below are hidden for them as
                // well.
                SetContentEditable(!note.IsDeletedNote);

                if (AppCommands.Instance.IntegratedControllerInUse())
                {
                    _control.htmlNoteViewer.pnlFont.Visibility = ApplicationContext.ShowMainEditingToolbar && !note.IsDeletedNote ? Visibility.Visible : Visibility.Collapsed;
                    _control.inkNoteViewer.pnlInkTools.Visibility = ApplicationContext.ShowMainEditingToolbar && !note.IsDeletedNote ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    _control.htmlNoteViewer.pnlFont.Visibility = ApplicationContext.ShowSeparateEditingToolbar && !note.IsDeletedNote ? Visibility.Visible : Visibility.Collapsed;
                    _control.inkNoteViewer.pnlInkTools.Visibility = ApplicationContext.ShowSeparateEditingToolbar && !note.IsDeletedNote ? Visibility.Visible : Visibility.Collapsed;
                }

                SetUndoRedoButtons(true);

                Logger.Instance.Info(string.Format("Displaying Note Completed. {0}", note));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Restores the normal TwoWay binding for the box whose Tag names the Note property. For a
        /// note still flagged JustCreated, the title box is focused so the user can name it.
        /// </summary>
        private void SetDefaultValue(FrameworkElement textBox)
        {
            try
            {
                if (CurrentNote != null && textBox != null)
                {
                    TypeTextBox type = (TypeTextBox)textBox.Tag;

                    BindingOperations.ClearBinding(textBox, TextBox.TextProperty);
                    Binding b = new Binding(textBox.Tag.ToString())
                                         {
                                             Source = CurrentNote,
                                             Mode = BindingMode.TwoWay,
                                             UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                         };
                    textBox.SetBinding(TextBox.TextProperty, b);
                    if (type == TypeTextBox.Title && CurrentNote.JustCreated)
                    {
                        SetTitleFocus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Method form of the IsContentEditable setter, so it can be passed to Invoke as an
        /// Action&lt;bool&gt;.
        /// </summary>
        private void SetContentEditable(bool value)
        {
            IsContentEditable = value;
        }

        private void SetTitleOnActivate(object sender, EventArgs e)
        {
            try
            {
                var window = (Window)sender;
                window.Activated -= SetTitleOnActivate;
                _control.txtNoteTitle.Focus();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// With the window active, the title is focused and selected now; otherwise this waits for
        /// the next activation, removing before adding so it subscribes once. An empty title waits
        /// for its first text before selecting. Clearing JustCreated lets the LostFocus handler
        /// save the title and keeps this from running again for the same note.
        /// </summary>
        public void SetTitleFocus()
        {
            try
            {
                Window window = GetParentWindow();
                if (window != null)
                {
                    if (window.IsActive)
                    {
                        _control.txtNoteTitle.Focus();
                        _control.txtNoteTitle.SelectAll();
                    }
                    else
                    {
                        window.Activated -= SetTitleOnActivate;
                        window.Activated += SetTitleOnActivate;
                    }
                }

                if (string.IsNullOrEmpty(_control.txtNoteTitle.Text))
                {
                    _control.txtNoteTitle.TextChanged += txtNoteTitle_TextChanged;
                }
                else
                {
                    _control.txtNoteTitle.SelectAll();
                }

                if (CurrentNote != null)
                    CurrentNote.JustCreated = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// One-shot: the first text typed into an empty title is selected. The SelectAll is queued
        /// so it runs after the text change completes.
        /// </summary>
        private void txtNoteTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                _control.txtNoteTitle.TextChanged -= txtNoteTitle_TextChanged;
                if (!string.IsNullOrEmpty(_control.txtNoteTitle.Text) && _control.IsLoaded)
                {
                    Action selectAll = _control.txtNoteTitle.SelectAll;
                    BeginInvoke(selectAll);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The geolocation decision is made before DataContext is replaced, because it compares
        /// against the note shown until now. A note with no country but a non-zero coordinate, such
        /// as latitude 48.85 with an empty GeoCountry, queues a lookup. So does the same note whose
        /// coordinates moved while its geo names stayed the same. When the previous DataContext is
        /// not a Note, no lookup is queued.
        /// </summary>
        private void SetDataContext(Note note)
        {
            try
            {
                bool geolocTaskShouldBeTriggered = false;
                if (_control.DataContext != null && _control.DataContext is Note)
                {
                    Note oldNote = (Note)_control.DataContext;

                    if (string.IsNullOrEmpty(note.GeoCountry) && (note.Latitude != 0 || note.Longitude != 0))
                    {
                        //Note not geolocalised, one position set => Triggering GeoLocTask
                        geolocTaskShouldBeTriggered = true;
                    }
                    else if (oldNote.Uid == note.Uid && (oldNote.Latitude != note.Latitude || oldNote.Longitude != note.Longitude)
                        && (oldNote.GeoCountry == note.GeoCountry && oldNote.GeoAdminLevel1 == note.GeoAdminLevel1 && oldNote.GeoAdminLevel2 == note.GeoAdminLevel2 && oldNote.GeoAdminLevel3 == note.GeoAdminLevel3))
                    {
                        //Specific scenario where position is changed in the query, but geolocTask is not triggered (loadNoteTask only)
                        geolocTaskShouldBeTriggered = true;
                    }
                }

                // DataContext is replaced before the title and author bindings are rebuilt, so
                // both boxes read the new note.
                _control.DataContext = note;
                SetDefaultValue(_control.txtNoteTitle);
                SetDefaultValue(_control.txtAuthor);

                if (geolocTaskShouldBeTriggered)
                {
                    //Triggering GeoLoc task
                    var task = new GeoLocationTask
                    {
                        Latitude = note.Latitude,
                        Longitude = note.Longitude,
                        Uid = note.Uid
                    };
                    task.ExecuteCompleted += geoLocationTask_ExecuteCompleted;
                    Evernote.Core.TaskProcessorCore.TaskProcessorController.Instance.PushTask(task);
                }

                // A title box that already has focus gets GotFocus raised again, which swaps its
                // binding to OneWayToSource for the new note.
                if (_control.txtNoteTitle.IsFocused)
                {
                    _control.txtNoteTitle.RaiseEvent(new RoutedEventArgs(UIElement.GotFocusEvent));
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Holding Escape reverts the combo from the note. Otherwise a selection that differs from
        /// the note's NotebookID is written into the note through the binding and committed at
        /// once. A null SelectedValue makes the int cast throw, and the error is logged.
        /// </summary>
        private void SetNewNotebook()
        {
            try
            {
                if (CurrentNote != null)
                {
                    BindingExpressionBase be = this._control.cmbNotebooks.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedValueProperty);
                    if (be != null)
                    {
                        if (Keyboard.IsKeyDown(Key.Escape))
                        {
                            be.UpdateTarget();
                        }
                        else
                        {
                            bool isDirty = (CurrentNote.NotebookID != (int)_control.cmbNotebooks.SelectedValue);
                            if (isDirty)
                            {
                                be.UpdateSource();
                                CommitChanges();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only a note list emptied by the deletion clears this view; deletions that leave notes in
        /// the list are handled elsewhere.
        /// </summary>
        private void NoteController_NoteDeleted(IEnumerable<Note> notes, NoteController.DeleteNotesReason arg2)
        {
            try
            {
                if (NoteController.Instance.CurrentNoteSource.Count == 0)
                {
                    Invoke((Action)ClearView);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// CurrentNote is cleared first, so CurrentNoteEditor resolves to the HTML editor (isInk
        /// false), and that is the editor cleared.
        /// </summary>
        public void ClearView()
        {
            CurrentNote = null;
            if (CurrentNoteEditor != null)
            {
                CurrentNoteEditor.Clear();
            }
        }

        #region Properties
        public object Sync
        {
            get { return _commitLock; }
        }

        /// <summary>
        /// True when the shown note has change flags or the editor reports unsaved edits. It is
        /// read under _commitLock, and the re-entrant lock lets CommitChanges call it while already
        /// holding the lock. The setter touches only the editor's flag, never the note's flags.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                lock (_commitLock)
                {
                    return CurrentNote != null && (CurrentNote.NoteChanges != NoteChanges.None || (CurrentNoteEditor != null && CurrentNoteEditor.HasChanges));
                }
            }
            set
            {
                if (CurrentNoteEditor != null)
                    CurrentNoteEditor.HasChanges = value;
            }
        }

        public Note CurrentNote
        {
            get
            {
                return _currentNote;
            }
            set
            {
                if (_currentNote != value)
                {
                    _currentNote = value;
                }
            }
        }

        /// <summary>
        /// Null when no note is shown, otherwise the note's IsInk value boxed as a nullable bool.
        /// </summary>
        public bool? IsInkNote { get { return CurrentNote != null ? CurrentNote.IsInk as bool? : null; } }

        #endregion

        #region timer

        void Instance_OnApplicationClosing(CancelEventArgs obj)
        {
            try
            {
                DisposeCommitChangesTimer();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Only the integrated instance stops and disposes the shared timer and nulls the static
        /// field. Calls from any other instance do nothing.
        /// </summary>
        private void DisposeCommitChangesTimer()
        {
            try
            {
                if (_noteChangeTriggerTimer != null && IntegratedEditor)
                {
                    _noteChangeTriggerTimer.Stop();
                    _noteChangeTriggerTimer.Dispose();
                    _noteChangeTriggerTimer = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Static because the timer is static. Its only caller is the integrated instance's
        /// constructor, so Elapsed is attached once.
        /// </summary>
        private static void InitSaveTriggers()
        {
            _noteChangeTriggerTimer.Elapsed += NoteChangeTriggerTimer_Elapsed;
            _noteChangeTriggerTimer.Start();
        }

        /// <summary>
        /// A final commit before shutdown, so edits made since the last timer tick are queued for
        /// saving.
        /// </summary>
        private void Instance_BeforeApplicationClosing()
        {
            try
            {
                CommitChanges();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on pool threads, so ticks can overlap. TryEnter waits
        /// at most one interval for the previous tick; if that tick still holds the lock, this tick
        /// skips its commit pass.
        /// </summary>
        private static readonly object _timerSync = new object();
        private static void NoteChangeTriggerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Nothing is committed while the database is disconnected, and the next tick tries
                // again.
                if (!ApplicationController.Instance.Facade.Connected)
                    return;

                string t = Thread.CurrentThread.Name;
                // Pool threads are reused, so the name is assigned only when it differs, which
                // avoids renaming a thread that already carries it.
                if (t != "CommitChanges trigger timer")
                {
                    Thread.CurrentThread.Name = "CommitChanges trigger timer";
                }

                if (Monitor.TryEnter(_timerSync, TimeSpan.FromMilliseconds(ApplicationConstants.Instance.NoteChangesTriggerTimeInterval)))
                {
                    try
                    {
                        List<NoteViewController> noteViewControllers = ExistingControllers.Instance.GetControllers<NoteViewController>();
                        if (noteViewControllers != null && noteViewControllers.Count > 0)
                        {
                            for (int i = 0; i < noteViewControllers.Count; i++)
                            {
                                NoteViewController controller = noteViewControllers[i];

                                // Disposed controllers, and controllers without a view, are
                                // skipped. Each remaining controller commits through its own
                                // Invoke.
                                if (controller.Disposed || controller.Control == null)
                                    continue;

                                controller.Invoke(false, (Action)controller.CommitChanges);
                            }
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_timerSync);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public void CommitChanges()
        {
            CommitChanges(false);
        }
        /// <summary>
        /// Connected is checked again inside the lock, because the connection may drop while
        /// waiting for a commit or a note swap. forced is passed on so UpdateNoteState waits for
        /// the save task.
        /// </summary>
        public void CommitChanges(bool forced)
        {
            try
            {
                if (Facade.Connected)
                {
                    if (CurrentNoteEditor == null)
                        return;
                    lock (_commitLock)
                    {
                        if (Facade.Connected && HasChanges)
                        {
                            UpdateNoteState(CurrentNote, forced);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion
        private bool _isEditorView;
        public bool IsEditorView
        {
            get { return _isEditorView; }
            // True switches ViewType to EditorDialog. False leaves ViewType as it was.
            set
            {
                _isEditorView = value;
                if (value)
                    ViewType = NoteContentEditorType.EditorDialog;
            }
        }

        /// <summary>
        /// For an HTML note it reads the editor's content and sets Content_Changed when it differs.
        /// An ink note is always saved and flagged. With no flags it just clears HasChanges.
        /// Otherwise it stamps DateUpdated when required and pushes a high-priority UpdateNoteTask
        /// tagged with editor.Tag, waiting for it only when forced. The note's own flags stay set
        /// here and are not cleared.
        /// </summary>
        private void UpdateNoteState(Note note, bool forced)
        {
            try
            {
                if (note == null)
                {
                    HasChanges = false;
                    return;
                }

                INoteContentEditor editor = CurrentNoteEditor;
                if (editor == null)
                {
                    HasChanges = false;
                    return;
                }

                if (!editor.IsInkEditor)
                {
                    ChromeController chromeController = (ChromeController)editor;
                    // A non-editable HTML editor, for example one showing a deleted note, or one
                    // that has not finished loading, is not read, and its pending flag is dropped.
                    if (!chromeController.IsContentEditable || !chromeController.IsContentLoaded)
                    {
                        HasChanges = false;
                        return;
                    }

                    string content = chromeController.ChromeEncryptionController.GetContent(chromeController, note);

                    if (HtmlPackageData.CompareHtmlStrings(content, note.HtmlContent, true, true) != 0)
                    {
                        note.HtmlContent = content;
                        note.NoteChanges |= NoteChanges.Content_Changed;
                    }
                }

                // If the title-visibility call through Invoke returns null, the commit is
                // abandoned and the editor flag cleared.
                object result = Invoke(new RetAction<bool>(this.GetTitleEditorVisible));
                if (result == null)
                {
                    HasChanges = false;
                    return;
                }

                // Starts true, so non-ink notes always stamp DateUpdated when
                // ShouldForceDateUpdated agrees. For ink it is decided right after SaveNote,
                // before Content_Changed is added.
                bool forceDateUpdated = true;
                if (note.IsInk)
                {
                    editor.SaveNote();
                    forceDateUpdated = note.ShouldForceDateUpdated();
                    if (forceDateUpdated)
                        note.DateUpdated = DateTime.Now;
                    note.NoteChanges |= NoteChanges.Content_Changed;
                }

                if (note.NoteChanges == NoteChanges.None)
                {
                    HasChanges = false;
                    return;
                }

                // A second check after flags may have changed. For ink, DateUpdated was already
                // stamped above when forceDateUpdated is true, and this stamps it again with a
                // later time.
                if (note.ShouldForceDateUpdated())
                {
                    if (!note.IsInk || forceDateUpdated)
                        note.DateUpdated = DateTime.Now;
                }

                NoteContainerController noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();

                if (noteContainerController == null)
                    return;

                if (note.NoteChanges < 0 || note.NoteChanges == NoteChanges.None)
                    return;

                // The final argument is true only if DateUpdated_Changed is set and the note is
                // HTML or an ink note whose date was forced. For example, an ink save with
                // forceDateUpdated false passes false.
                UpdateNoteTask task = new UpdateNoteTask(note, null, noteContainerController.CurrentSource.NoteList,
                    editor.Tag, (!note.IsInk || forceDateUpdated) && (note.NoteChanges & NoteChanges.DateUpdated_Changed) == NoteChanges.DateUpdated_Changed);
                task.Priority = Evernote.Core.TaskProcessorCore.TaskPrioirty.High;
                task.ExecuteCompleted += UpdatedNote_ExecuteCompleted;
                task.MarshalCompletedToDefaultThread = true;
                Evernote.Core.TaskProcessorCore.TaskProcessorController.Instance.PushTask(task);
                if (forced)
                {
                    // A forced save blocks here until the task finishes. This is why the
                    // NotesUpdated handler queues its editor reload instead of waiting for it.
                    task.WaitOne();
                }
                HasChanges = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs only if the saved note is still shown. For HTML notes, resources with a non-zero
        /// PreviousUid that are not deleted are mapped from old id to resource, and the editor's
        /// image links are rewritten through Invoke.
        /// </summary>
        private void UpdatedNote_ExecuteCompleted(Evernote.Core.TaskProcessorCore.Task arg1, Evernote.Core.TaskProcessorCore.TaskFinishEventArgs arg2)
        {
            try
            {
                var task = arg1 as UpdateNoteTask;
                if (task != null)
                {
                    Note note = task.Note;
                    if (CurrentNote == null || note == null)
                        return;
                    if (CurrentNote.Uid != note.Uid)
                        return;

                    if (!note.IsInk && note.Resources.Count > 0)
                    {
                        Dictionary<int, Resource> undeletedResources = note.Resources.Where(r => r.PreviousUid != 0 && !r.IsDeleted).ToDictionary(r => r.PreviousUid, r => r);
                        if (undeletedResources.Count > 0)
                        {
                            Invoke((Action<Dictionary<int, Resource>>)UpdateUndeletedResourcesLinks, undeletedResources);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Each image's resource id, type and context are parsed from its src. An id found among
        /// the old ids gets a new URL built from the matching resource with the same type and
        /// context. For example, an image pointing at id 17 is repointed to the resource whose
        /// PreviousUid is 17. PreviousUid is then reset to 0, so later saves do not redo it.
        /// </summary>
        private void UpdateUndeletedResourcesLinks(Dictionary<int, Resource> undeletedResources)
        {
            try
            {
                if (CurrentNoteEditor != null && CurrentNoteEditor.IsNoteEditor)
                {
                    ChromeController chromeController = (ChromeController)CurrentNoteEditor;

                    if (chromeController != null && !chromeController.Disposed &&
                        chromeController.ChromeWrapper != null && !chromeController.ChromeWrapper.Disposed)
                    {
                        List<ChromeImage> chromeImages = chromeController.ChromeWrapper.GetImageCollection();
                        if (chromeImages != null && chromeImages.Count > 0)
                        {
                            foreach (ChromeImage image in chromeImages)
                            {
                                int type, context;
                                int resourceID = Resource.GetResourceIdFromUrl(image.Src, out type, out context);

                                Resource resource;
                                if (undeletedResources.TryGetValue(resourceID, out resource))
                                {
                                    image.UpdateImageSrc(Resource.GetResourceUrl(resource, type, context));
                                }
                            }
                        }

                        foreach (var res in undeletedResources)
                        {
                            res.Value.PreviousUid = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public bool IsFocused { get; set; }

        /// <summary>
        /// The same note with the same tag count is ignored. Otherwise the outgoing note's old
        /// resources are deleted and the find panel cleared (queued). If the editor shows a
        /// different note object, the new note is displayed. The same reference reaches the else
        /// branch only when both are null, because a non-null match would have returned above, so
        /// ShowNote(null) clears.
        /// </summary>
        public void NoteController_DisplayNoteChanging(Note note)
        {
            try
            {
                INoteContentEditor contentEditor = CurrentNoteEditor;
                if (contentEditor != null && contentEditor.CurrentNote != null && note != null
                    && contentEditor.CurrentNote.Uid == note.Uid && contentEditor.CurrentNote.Tags.Count == note.Tags.Count)
                    return;
                NoteController.Instance.DeleteOldResources(CurrentNote);
                BeginInvoke((Action)ClearSearchWithin);
                if (contentEditor == null || contentEditor.CurrentNote != note)
                    ShowNote(note);
                else
                    ShowNote(null);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Reads and writes the expander directly. Expanding or collapsing it by hand also saves
        /// the state through the expander handler.
        /// </summary>
        public bool ShowNoteInfoPanel
        {
            get { return _control.expNoteInfo.IsExpanded; }
            set
            {
                _control.expNoteInfo.IsExpanded = value;
            }
        }

        private Tools _tools;

        public void SetToolsControl(Tools tools)
        {
            _tools = tools;
        }

        public bool HasToolsControl
        {
            get
            {
                return _tools != null;
            }
        }

        /// <summary>
        /// Prefers the editor marked active and falls back to the integrated one. It is null only
        /// if no controller is active and none was ever constructed.
        /// </summary>
        public static NoteViewController GetFocusedOrIntegratedController
        {
            get
            {
                return GetFocusedNoteController() ?? GetIntegratedNoteViewController;
            }
        }

        /// <summary>
        /// Returns the first controller whose IsActiveEditor is set, or null when none is set.
        /// </summary>
        public static NoteViewController GetFocusedNoteController()
        {
            List<NoteViewController> noteControllers = ExistingControllers.Instance.GetControllers<NoteViewController>();
            if (noteControllers != null)
            {
                foreach (var noteController in noteControllers)
                {
                    if (noteController.IsActiveEditor)
                    {
                        return noteController;
                    }
                }
            }
            return null;
        }

        public static NoteViewController GetIntegratedNoteViewController
        {
            get { return _integratedNoteViewController; }
        }

        /// <summary>
        /// Uses the focused controller's note to decide. For a non-deleted note it shows this
        /// view's panel, focuses the query box (deferred to Loaded if the box is not loaded yet),
        /// seeds the query from AppCommands, selects the text, and sets the reopen flag.
        /// </summary>
        public void FindWithinNote()
        {
            try
            {
                NoteViewController noteController = NoteViewController.GetFocusedNoteController();
                Note selNote = noteController.CurrentNote;
                if (!selNote.IsDeletedNote)
                {
                    _findWithinNotePanel.Visibility = Visibility.Visible;
                    if (!_findWithinNotePanel.txtQuery.IsLoaded)
                    {
                        _findWithinNotePanel.txtQuery.Loaded += txtQuery_Loaded;
                    }
                    _findWithinNotePanel.txtQuery.Visibility = Visibility.Visible;
                    _findWithinNotePanel.txtQuery.Focus();
                    Keyboard.Focus(_findWithinNotePanel.txtQuery);
                    _findWithinNotePanel.txtQuery.Text = AppCommands.Instance.SetFindWithinText();
                    _findWithinNotePanel.txtQuery.SelectAll();
                    showFindWithinNote = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// One-shot: focuses the query box once it has loaded, for panels opened before their box
        /// was in the tree.
        /// </summary>
        private void txtQuery_Loaded(object sender, RoutedEventArgs e)
        {
            _findWithinNotePanel.txtQuery.Loaded -= txtQuery_Loaded;
            _findWithinNotePanel.txtQuery.Focus();
        }

        /// <summary>
        /// Hides and empties the panel but leaves showFindWithinNote unchanged, so ShowNoteInternal
        /// can reopen it for the next note.
        /// </summary>
        public void ClearSearchWithin()
        {
            try
            {
                _findWithinNotePanel.txtQuery.Clear();
                _findWithinNotePanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Loads a fresh copy of the shown note by Uid, with all fields and HTML content and
        /// resources without their data. Completion is raised on the default thread.
        /// </summary>
        public void ReloadNoteAfterSync()
        {
            try
            {
                if (CurrentNote != null)
                {
                    NoteController.LoadNoteArgs args =
                      new NoteController.LoadNoteArgs
                      {
                          Note = new Note(CurrentNote.Uid),
                          FieldsToLoad = NoteLoad.AllWithHtmlContent,
                          ResourceLoad = ResourceLoad.AllNoData
                      };

                    NoteController.LoadNoteTask task = new NoteController.LoadNoteTask(NoteController.Instance, args);
                    task.MarshalCompletedToDefaultThread = true;
                    task.ExecuteCompleted += ReloadNoteAfterSync_ExecuteCompleted;
                    Evernote.Core.TaskProcessorCore.TaskProcessorController.Instance.PushTask(task);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Applied only if the note shown now still has the loaded Uid. The fresh object replaces
        /// CurrentNote, the editor is reloaded, and then the bindings are reset. SetDataContext
        /// compares it with the previous object and may queue a geolocation lookup.
        /// </summary>
        private void ReloadNoteAfterSync_ExecuteCompleted(Evernote.Core.TaskProcessorCore.Task arg1, Evernote.Core.TaskProcessorCore.TaskFinishEventArgs arg2)
        {
            try
            {
                NoteController.LoadNoteTask loadTask = arg1 as NoteController.LoadNoteTask;
                if (loadTask != null && CurrentNote != null && CurrentNote.Uid == loadTask.Args.Note.Uid)
                {
                    CurrentNote = loadTask.Args.Note;
                    Invoke((Action<Note>)SetEditorContent, loadTask.Args.Note);
                    Invoke((Action<Note>)SetDataContext, CurrentNote);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
