/*
 * Handles drag and drop for the notes list and the panels around it. It starts a drag of the
 * pressed or selected notes from the list, and it shows one shared tooltip saying what a drop
 * would do while the pointer is over the tag list, notebook list, trash, notes panel or note view.
 * A drop then moves notes to a notebook, adds them to a tag, deletes them, or adds dropped tags to
 * notes or a whole group. Outside content (files, attachment descriptors, HTML, RTF, plain text or
 * images) becomes a new note inside one transaction. The static format sets built in the static
 * constructor decide which clipboard formats count as supported, and the public static helpers
 * reuse them for paste checks and clipboard dumps. The drag-over handlers set the shared state
 * (_targetDrop, the tooltip's Tag flag, the press position and IsDragging), and drop, leave,
 * mouse-up, a short timer and the main window's mouse-move handler clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.UI.Entities.Localization;
using Evernote.UI.Properties;
using Evernote.UI.Tasks.Database;
using Evernote.UI.Tasks.UI;
using Evernote.UI.Utils;
using CustomWebClient = Evernote.UI.Utils.CustomWebClient;
using DataObject = System.Windows.DataObject;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using Evernote.Core.TaskProcessorCore;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// The base controller gets the container's Control, and the constructor wires every event at
    /// once. Because SubscribeControlEvents uses _noteView and GetMainWindow() without null checks,
    /// both must exist when the controller is built.
    /// </summary>
    public class NoteDragDropController : BaseController<NoteContainer>
    {
        #region Public properties.

        /// <summary>
        /// Source note container (list that contains notes) that is controlled by current controller.
        /// </summary>
        public NoteContainer CurrentContainer
        {
            // Read through the container controller each time, so it always reflects the control
            // that controller holds at that moment.
            get { return _containerController.Control; }
        }

        #endregion

        #region Private properties.

        /// <summary>
        /// Attachment drop from Outlook data format name.
        /// </summary>
        public const string OutlookAttachmentDataFormat = "FileGroupDescriptorW";

        /// <summary>
        /// HTML paste from FF.
        /// </summary>
        public const string FFNativeImageDrop           = "application/x-moz-nativeimage";

        /// <summary>
        /// Content from Outlook 2013.
        /// </summary>
        public const string OLNotesClipboard            = "Rich Text Format Without Objects";

        /// <summary>
        /// Clipboard format names for GIF and PNG. GetBitmapFromDataObject expects the data under
        /// these names to be a MemoryStream and returns its bytes unchanged.
        /// </summary>
        public const string ImageGifDataFormat          = "GIF";
        public const string ImagePNGDataFormat          = "PNG";

        /// <summary>
        /// The union of the rich text, plain text, image, attachment-descriptor and file-drop
        /// formats, filled once by the static constructor. SupportPasteDrop(IDataObject) and
        /// DumpClipboardForNote test offered formats against it.
        /// </summary>
        public static readonly HashSet<string> SupportedDataFormats;

        #region Register dataformat groups.

        /// <summary>
        /// The rich text and plain text formats together. The static constructor fills this set and
        /// then adds it to GroupedDataFormatTypes under KeyAllTextDataFormats. Field initializers
        /// run before the constructor body, which is why it cannot appear in that dictionary's own
        /// initializer.
        /// </summary>
        public static readonly HashSet<string> AllTextDataFormats;
        /// <summary>
        /// A HashSet keeps no order, so PrepareNoteFromDataObject does not follow this set. It
        /// tries these formats in its own fixed order: the HtmlPackageData format, then HTML, then
        /// RTF.
        /// </summary>
        public static readonly HashSet<string> RichTextDataFormats = new HashSet<string>
        {
            HtmlPackageData.CF_FORMAT,
            DataFormats.Html,
            DataFormats.Rtf
        };

        public static readonly HashSet<string> TextDataFormats = new HashSet<string>
        {
            DataFormats.UnicodeText,
            DataFormats.Text
        };

        /// <summary>
        /// If any one of these formats is offered, SupportPasteDrop returns true for
        /// KeyImageDataFormats. GetBitmapFromDataObject then chooses among them by its own
        /// preference order.
        /// </summary>
        public static readonly HashSet<string> ImageDataFormats = new HashSet<string>
        {
            DataFormats.Bitmap,
            DataFormats.Dib,
            ImageGifDataFormat,
            ImagePNGDataFormat,
            DataFormats.Tiff,
            DataFormats.EnhancedMetafile,
            DataFormats.MetafilePicture
        };

        /// <summary>
        /// A set with a single member, so the attachment descriptor joins SupportedDataFormats
        /// through the same helper as the other groups.
        /// </summary>
        public static readonly HashSet<string> OLAttachmentDataFormats = new HashSet<string> { OutlookAttachmentDataFormat };

        /// <summary>
        /// Looked up by SupportPasteDrop(dataObject, type). A type with no entry, or with an empty
        /// set, makes that check return false. The fourth key, KeyAllTextDataFormats, is added by
        /// the static constructor.
        /// </summary>
        public static readonly Dictionary<DataFormatType, HashSet<string>> GroupedDataFormatTypes = new Dictionary<DataFormatType, HashSet<string>>
        {
            {DataFormatType.KeyRichTextDataFormats, RichTextDataFormats},
            {DataFormatType.KeyTextDataFormats, TextDataFormats},
            {DataFormatType.KeyImageDataFormats, ImageDataFormats}
        };

        /// <summary>
        /// Data format type registred in GroupedDataFormatTypes.
        /// </summary>
        public enum DataFormatType
        {
            KeyRichTextDataFormats,
            KeyTextDataFormats,
            KeyImageDataFormats,
            KeyAllTextDataFormats
        }
        #endregion

        private readonly TagList _tagList;
        private readonly NotebookList _notebookList;
        private readonly TrashPanel _trash;
        private readonly NoteContainerController _containerController;
        /// <summary>
        /// Key for a dragged note selection. lstNotes_ItemMouseMove hands a List&lt;Note&gt; to
        /// DoDragDrop, WPF stores it under that type's name, and so GetDataPresent(_noteType) tells
        /// note drags apart from tags or outside content.
        /// </summary>
        private readonly Type _noteType = typeof(List<Note>);
        /// <summary>
        /// One tooltip is reused for every target. Its Tag holds a bool saying whether a drag-over
        /// still wants it shown. SetNewDataDragDropToolTip sets it true when there is a message,
        /// and leave and close set it false.
        /// </summary>
        private readonly ToolTip _draggingTooltip;

        /// <summary>
        /// If dragging goes off Evernote window then _panelNotes.DragLeave fires that with some delay
        /// before other drop targets fire DragDrop.DragLeave event. If they do fire that, this trick
        /// is overriden and tooltip is not hidden.
        /// </summary>
        private readonly Panel _panelNotes;
        /// <summary>
        /// Sentinel meaning that no left-button press is recorded. OnMouseDown replaces it, and
        /// Control_MouseLeftButtonUp puts it back. A drag can start only while the stored position
        /// differs from it.
        /// </summary>
        private static readonly Point NullPoint = new Point(-32000, -32000);
        private Point _lButtonClickPosition = NullPoint;
        /// <summary>
        /// The element under the pointer at the latest drag-over, or null after a drop or leave.
        /// When the pointer next moves over the main window, a DependencyObject stored here is used
        /// to clear that element's drag-over highlight.
        /// </summary>
        private object _targetDrop;
        private readonly NoteView _noteView;

        /// <summary>
        /// Is Mouse First Button pressed?
        /// Used to correctly define the D&D by beginnig of the mouse move to
        /// the element
        /// </summary>
        private bool IsDragging { get; set; }

        #endregion

        #region ctors

        /// <summary>
        /// Runs after all field initializers, so the group sets and GroupedDataFormatTypes already
        /// exist here. The file-drop format goes into SupportedDataFormats only and belongs to no
        /// group, so SupportPasteDrop with a DataFormatType never matches it.
        /// </summary>
        static NoteDragDropController()
        {
            SupportedDataFormats = new HashSet<string>();
            InitSupportedDataFormats(RichTextDataFormats);
            InitSupportedDataFormats(TextDataFormats);
            InitSupportedDataFormats(ImageDataFormats);
            InitSupportedDataFormats(OLAttachmentDataFormats);
            InitSupportedDataFormats(new[] { DataFormats.FileDrop });

            AllTextDataFormats = new HashSet<string>();
            InitAllTextDataFormats(RichTextDataFormats);
            InitAllTextDataFormats(TextDataFormats);
            // This runs once per type, and Dictionary.Add would throw on an existing key. That
            // holds because the initializer above registers only the other three keys.
            GroupedDataFormatTypes.Add(DataFormatType.KeyAllTextDataFormats, AllTextDataFormats);
        }

        /// <summary>
        /// Initialize new instance of the controller.
        /// </summary>
        /// <param name="noteContainer">Controlled container.</param>
        /// <param name="tagList">TagList control.</param>
        /// <param name="notebookList">Notebook list control.</param>
        /// <param name="trashPanel">Trash panel.</param>
        /// <param name="noteView"></param>
        /// <param name="panelNotes"></param>
        public NoteDragDropController(NoteContainerController noteContainer, TagList tagList, NotebookList notebookList, TrashPanel trashPanel,
                                      NoteView noteView, Panel panelNotes)
            : base(noteContainer.Control)
        {
            _draggingTooltip = new ToolTip { ToolTip = string.Empty };
            // If the resource is of another type, the cast throws. The error is logged and
            // construction goes on with the tooltip's existing template, so a styling problem
            // never stops the controller from being built.
            try {
                _draggingTooltip.Template = (ControlTemplate)Application.Current.Resources["evernoteTooltip"];
            } catch (Exception e) {
                Logger.Instance.Error(e);
            }
            _draggingTooltip.Placement = PlacementMode.Center;
            _containerController = noteContainer;
            _tagList = tagList;
            this._trash = trashPanel;
            this._notebookList = notebookList;
            this._noteView = noteView;
            _panelNotes = panelNotes;

            SubscribeControlEvents();
            // ContainerDrop is a plain event of the container controller, not a routed one.
            // Dispose detaches it together with the three note view events.
            _containerController.ContainerDrop += _containerController_ContainerDrop;
        }

        #endregion

        public override void Dispose()
        {
            _containerController.ContainerDrop -= _containerController_ContainerDrop;

            if (_noteView != null)
            {
                _noteView.NoteViewDragLeave -= _noteView_NoteViewDragLeave;
                _noteView.NoteViewDrop -= _noteView_NoteViewDrop;
                _noteView.NoteViewDragOver -= _noteView_NoteViewDragOver;
            }

            base.Dispose();
        }


        #region Private methods.

        /// <summary>
        /// A null group is ignored. A format that appears in several groups is kept once, because
        /// HashSet.Add returns false rather than throwing on a duplicate.
        /// </summary>
        private static void InitSupportedDataFormats(IEnumerable<string> formats)
        {
            if (formats != null)
            {
                foreach (var format in formats)
                    SupportedDataFormats.Add(format);
            }
        }

        /// <summary>
        /// Does the same as InitSupportedDataFormats, but fills AllTextDataFormats.
        /// </summary>
        private static void InitAllTextDataFormats(IEnumerable<string> formats)
        {
            if (formats == null)
                return;
            foreach (var format in formats)
                AllTextDataFormats.Add(format);
        }

        /// <summary>
        /// Wires four kinds of events. Press and move on the list view start a drag. Drop on each
        /// target carries the drop out. Left-button release on every surface resets the drag state.
        /// PreviewDragOver and DragLeave on every surface drive the tooltip. The note view raises
        /// its own non-routed events instead, and the main window's PreviewMouseMove clears the
        /// hover state after a drag.
        /// </summary>
        private void SubscribeControlEvents()
        {
            AddHandler(_control.ListView, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseDown));
            AddHandler(_control.ListView, UIElement.PreviewMouseMoveEvent, new MouseEventHandler(lstNotes_ItemMouseMove)); // Occurs when the control is beginning to process item objects.
            AddHandler(_tagList, UIElement.DropEvent, new DragEventHandler(_tagList_Drop));
            AddHandler(_notebookList, UIElement.DropEvent, new DragEventHandler(_notebookList_Drop));
            AddHandler(_trash, UIElement.DropEvent, new DragEventHandler(_trash_Drop));
            _noteView.NoteViewDrop += _noteView_NoteViewDrop;
            AddHandler(_panelNotes, UIElement.DropEvent, new DragEventHandler(_panelNotes_Drop));

            // Releasing the button over any of these surfaces forgets the press, so a later move
            // made without a new press cannot start a drag.
            AddHandler(_control, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Control_MouseLeftButtonUp));
            AddHandler(_tagList, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Control_MouseLeftButtonUp));
            AddHandler(_notebookList, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Control_MouseLeftButtonUp));
            AddHandler(_trash, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Control_MouseLeftButtonUp));
            AddHandler(_panelNotes, UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Control_MouseLeftButtonUp));

            // PreviewDragOver is a tunnelling event, so this handler runs before child elements
            // see DragOver, and a child that handles the bubbling event cannot hide the update
            // from the tooltip.
            AddHandler(_control, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            AddHandler(_control.ListView, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            AddHandler(_notebookList, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            AddHandler(_tagList, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            AddHandler(_trash, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            AddHandler(_panelNotes, UIElement.PreviewDragOverEvent, new DragEventHandler(_control_DragOver));
            _noteView.NoteViewDragOver += _noteView_NoteViewDragOver;

            AddHandler(_control, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            AddHandler(_control.ListView, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            AddHandler(_tagList, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            AddHandler(_notebookList, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            AddHandler(_trash, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            AddHandler(_panelNotes, UIElement.DragLeaveEvent, new DragEventHandler(_control_DragLeave));
            _noteView.NoteViewDragLeave += _noteView_NoteViewDragLeave;

            // Attached to the whole main window rather than to one list, so the cleanup runs
            // wherever the pointer moves once the modal drag loop has returned.
            GetMainWindow().PreviewMouseMove += NoteDragDropController_PreviewMouseMove;
        }

        /// <summary>
        /// Hacked Threading.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NoteDragDropController_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try {
                // Only a DependencyObject stored by a drag-over triggers the cleanup: the nearest
                // TreeListItem ancestor loses its drag-over highlight and the tooltip closes.
                // _targetDrop is then replaced by a value that is not a DependencyObject, so later
                // moves skip this block until another drag-over stores an element.
                if(_targetDrop != null
                    && _targetDrop is DependencyObject)
                {
                    var hoverElement = VisualTreeUtils.GetParent<TreeListItem>((DependencyObject)_targetDrop);
                    if(hoverElement != null)
                        hoverElement.SetValue(TreeListItem.IsDragOverPropertyKey, false);
                    _targetDrop = true;
                    CloseDraggingTooltip();
                }
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        private void _panelNotes_Drop(object sender, DragEventArgs e)
        {
            try {
                _targetDrop = null;
                var notebook = NotebookController.Instance.SelectedNotebook;

                // Passing false for isTagDrag lets dropped outside content create a new note in
                // the notebook currently selected in the sidebar. If no notebook is selected,
                // DropNote shows a message instead.
                DropNote(false, notebook, e.Data, null);
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Перешли на обработку DragOver
        /// </summary>
        private void _control_DragOver(object sender, DragEventArgs e)
        {
            try {
                // Over the notebook or tag list, an item may be open for rename. The first test
                // compares the runtime type name of the original source. The fallback treats any
                // TreeListItem that holds keyboard focus as still being edited.
                if (sender == _notebookList || sender == _tagList) {
                    bool isInRename = e.OriginalSource.GetType().Name == "TextBoxView";
                    if (!isInRename) {
                        // if edited item has no focus (forced focus lost), then also
                        // treat it as a rename state.
                        var editedTLI = VisualTreeUtils.GetParent<TreeListItem>((DependencyObject)e.OriginalSource);
                        isInRename = editedTLI != null && editedTLI.IsKeyboardFocusWithin;
                    }

                    if (isInRename) {
                        // for rename textBox we want to allow default behavior.
                        _targetDrop = null;
                        CloseDraggingTooltip();
                        return;
                    }
                }

                // Stored so the main window's mouse-move cleanup can find the hovered
                // TreeListItem. The sender goes on to OnDragOver and picks its message branch
                // there; the position is taken relative to e.Source.
                _targetDrop = e.OriginalSource;
                OnDragOver(sender, e.Data, e.GetPosition((IInputElement)e.Source));
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        private void _noteView_NoteViewDragOver(object sender, IDataObject arg1, double x, double y)
        {
            try {
                // The note view itself is stored as the target and passed as sender, which puts
                // OnDragOver into the branch it shares with the list and the notes panel.
                _targetDrop = sender;
                // z coordinate could be > _noteView.ActualWidth or >_noteView.ActualHeight if note view is hugely scrolled. Checks from main window prevent this.
                OnDragOver(sender, arg1, new Point(x, y));
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        private void _noteView_NoteViewDragLeave(IDataObject obj)
        {
            try{ 
            _targetDrop = null;
            // Reuses the routed leave path with null arguments. _control_DragLeave reads neither
            // argument, so the delayed tooltip close applies here as well.
            _control_DragLeave(null,null);
            } catch (Exception e) {
                Logger.Instance.Error(e);
            }
        }
        private void _noteView_NoteViewDrop(IDataObject obj)
        {
            try {
                _targetDrop = null;
                var notebook = NotebookController.Instance.SelectedNotebook;
                // The drop is treated as a tag drag (true) and has no event args. So outside
                // content dropped here creates no note, while dropped tags go to the note open in
                // the view.
                DropNote(true, notebook, obj, null);
            } catch (Exception e) {
                Logger.Instance.Error(e);
            }
        }

        private void _control_DragLeave(object sender, DragEventArgs e)
        {
            try {
                _targetDrop = null;
                // Tag is cleared now, but the tooltip is closed only 0.2 s later by timer_Tick,
                // and only if no drag-over has set Tag back to true in the meantime. Moving from
                // one target to the next therefore keeps it open.
                _draggingTooltip.Tag = false;
                // http://stackoverflow.com/a/23843899/90413
                var timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(0.2)};
                // Each leave creates its own timer. timer_Tick stops and unhooks whichever timer
                // fired, so every timer fires exactly once.
                timer.Tick += timer_Tick;
                timer.Start();
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs args)
        {
            // The position is relative to the list view that raised the event.
            // lstNotes_ItemMouseMove uses the same reference, so the two points can be compared
            // directly.
            _lButtonClickPosition = args.GetPosition((IInputElement)sender);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try {
                var localTimer = (DispatcherTimer)sender;
                localTimer.Stop();
                localTimer.Tick -= timer_Tick;
                // _control_DragLeave stored a bool in Tag before starting this timer, so the cast
                // has a value. True means a newer drag-over wants the tooltip kept open.
                if (_draggingTooltip != null && !(bool)_draggingTooltip.Tag)
                    _draggingTooltip.IsOpen = false;
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        private void OnDragOver(object sender, IDataObject dataObject, Point point)
        {
            try {
                // Classifies the drag. A List<Note> from this controller comes first, then data
                // stored under the TagList name, and anything else counts as Util. No branch below
                // builds a message for Util, so such drags only clear Tag.
                var dragObjectType = dataObject.GetDataPresent(_noteType)
                                         ? DragObjectType.Res
                                         : dataObject.GetDataPresent(DragObjectType.TagList.ToString())
                                               ? DragObjectType.TagList
                                               : DragObjectType.Util;

                string message = null;
                var numeralsFormatter = new NumeralsFormatter();
                // rowsCounter stays 0 when the data under the detected key is not the expected
                // list type. The count is what the resource strings below receive as their number
                // argument.
                int rowsCounter = 0;

                if (dragObjectType == DragObjectType.Res 
                    && dataObject.GetData(_noteType) is List<Note>)
                {
                    rowsCounter = ((List<Note>)dataObject.GetData(_noteType)).Count; 
                }
                else if (dragObjectType == DragObjectType.TagList
                    && dataObject.GetData(DragObjectType.TagList.ToString()) is List<Tag>)
                {
                    rowsCounter = ((List<Tag>)dataObject.GetData(DragObjectType.TagList.ToString())).Count;
                }

                // Over the tag list, notes dropped on a named tag say they will be added to it;
                // anywhere else they say a tag will be created. Tags dropped on a tag with a
                // positive Uid say they will be nested; otherwise they will become top level.
                // tagItem is passed as a format argument, so the resource text decides how it is
                // shown.
                if (sender == _tagList) {
                    var targetItem = VisualTreeUtils.GetItemAtLocation<Tag>(point, _tagList);
                    var tagItem = targetItem == null ? null : (Tag)targetItem.DataContext;
                    string messageKey = string.Empty;

                    if (dragObjectType == DragObjectType.Res)
                        messageKey = tagItem != null && !string.IsNullOrEmpty(tagItem.Name)
                                         ? Resources.dnd_NoteToTags
                                         : Resources.dnd_CreateNoteTag;
                    else if (dragObjectType == DragObjectType.TagList)
                        messageKey = tagItem != null && tagItem.Uid > 0 ? Resources.dnd_TagToTag : Resources.dnd_TopLevelTag;

                    if (!string.IsNullOrEmpty(messageKey))
                        message = string.Format(numeralsFormatter, messageKey, rowsCounter, tagItem);
                } else if (sender == _notebookList && (dragObjectType == DragObjectType.Res || dragObjectType == DragObjectType.NotebookSharingWrapper)) {
                    // A miss, or a notebook with Uid below 1, falls back to the default notebook.
                    // _notebookList_Drop applies the same Uid rule when the drop happens, so the
                    // tooltip names the notebook that will receive the moved notes.
                    Notebook destinationNotebook =
                        VisualTreeUtils.GetItemDataContextAtLocation<Notebook>(point, _notebookList);
                    if (destinationNotebook == null || destinationNotebook.Uid < 1) {
                        destinationNotebook = NotebookController.Instance.GetDefaultNotebook();
                    }
                    message = dragObjectType == DragObjectType.Res
                                  ? string.Format(numeralsFormatter, Resources.dnd_NoteToNotebooks, rowsCounter,
                                                  destinationNotebook)
                                  : string.Format(Resources.dnd_CreateNewNote, destinationNotebook);

                } else if (sender == _trash && dragObjectType == DragObjectType.Res) {
                    // Notes can't be dragged into Trash when you are in Trash
                    message = string.Format(numeralsFormatter, Resources.dnd_NoteToTrash, rowsCounter);
                } else if (sender == _containerController.Control.ListView || sender == _panelNotes || sender == _containerController.Control || sender == _noteView || sender == null) {
                    // The note view and a null sender are excluded here, so only the list, the
                    // notes panel and the container reach this Res case. Besides setting the
                    // message, it opens the list view to drops and item drops.
                    if (dragObjectType == DragObjectType.Res && sender != _noteView && sender != null) {
                        //Currently in this state can't be - no place in application, which have such situation.
                        //sender == null - if we drag from one shortcut and drop to another
                        var destinationNotebook = NotebookController.Instance.SelectedNotebook as Notebook;
                        if (destinationNotebook == null || destinationNotebook.Uid < 1)
                            destinationNotebook = NotebookController.Instance.GetDefaultNotebook();
                        message = string.Format(Resources.dnd_CreateNewNote, destinationNotebook);
                        _control.ListView.AllowDrop = _control.ListView.AllowDropItem = true;
                    } else if(dragObjectType == DragObjectType.TagList && sender != _panelNotes) {
                        if (_noteView != null)
                            _noteView.AllowDrop = true;
                        _control.ListView.AllowDropItem = true;
                        bool groupDrag = true;

                        if (NoteContainerController.ShowInGroups && sender != _noteView) {
                            var destinationGroup =
                                VisualTreeUtils.GetItemDataContextAtLocation<CollectionViewGroup>(point, _control.ListView);
                            if (destinationGroup != null) {
                                groupDrag = false;
                                message = string.Format(numeralsFormatter, Resources.dnd_TagToGroup, destinationGroup.Items.Count, destinationGroup.Name);
                            }
                        }
                        if(groupDrag) {
                            Note destinationNote =
                                VisualTreeUtils.GetItemDataContextAtLocation<Note>(point, _control.ListView);
                            rowsCounter = destinationNote == null || !NoteController.Instance.SelectedNotes.Contains(destinationNote)
                                                                ? 1
                                                                : NoteController.Instance.SelectedNotes.Count;
                            message = string.Format(numeralsFormatter, Resources.dnd_TagToNote, rowsCounter);
                        }
                    }
                }
                // Called even with a null message, so the tooltip's Tag drops to false and a
                // pending timer_Tick can close it.
                SetNewDataDragDropToolTip(sender, _draggingTooltip, point, message);
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        public static void SetNewDataDragDropToolTip(object sender, ToolTip toolTip, Point point, string message)
        {
            try {
                // A non-empty message opens the tooltip and sets Tag to true. An empty message
                // only clears Tag, and closing is left to timer_Tick or CloseDraggingTooltip.
                if (!string.IsNullOrEmpty(message)) {
                    toolTip.Content = message;
                    toolTip.Tag = true;
                    toolTip.IsOpen = true;
                    // With an element as sender, the tooltip is centred on that element and the
                    // offsets shift it from that centre. With a null sender it is placed at an
                    // absolute point, and the offsets are screen coordinates.
                    toolTip.Placement = sender != null ? PlacementMode.Center : PlacementMode.AbsolutePoint;
                    toolTip.PlacementTarget = sender as UIElement;
                    // The horizontal offset moves the tooltip's centre to the pointer. For a
                    // sender 200 wide and point.X of 30, the offset is 30 - 100 = -70, which puts
                    // the centre at x 30. The vertical offset does the same with the height, plus
                    // cursor height, hover height and drag distance, so the tooltip sits below the
                    // cursor.
                    var newHorizontalOffset = point.X - (sender != null ? ((FrameworkElement)sender).ActualWidth / 2 : toolTip.ActualWidth / 2);

                    // Drag objects is about CursorHeight + MouseHoverHeight;
                    var newVerticalOffset = point.Y +
                                            SystemParameters.CursorHeight + (SystemParameters.MouseHoverHeight) + SystemParameters.MinimumVerticalDragDistance -
                        (sender != null ? ((FrameworkElement)sender).ActualHeight / 2 : toolTip.ActualHeight / 2);

                    // In absolute mode the offsets are pulled back inside the primary screen's
                    // right and bottom edges. For example, a 100-high tooltip at offset 1000 on a
                    // screen 1080 high would end at 1100, so 20 is subtracted and its bottom edge
                    // lands on 1080.
                    if (sender == null) {
                        //When we place it with Placement.AbsolutePoint
                        var screenHeight = SystemParameters.PrimaryScreenHeight;
                        var screenWidth = SystemParameters.PrimaryScreenWidth;

                        if (screenHeight <= (newVerticalOffset + toolTip.ActualHeight)) {
                            newVerticalOffset -= newVerticalOffset + toolTip.ActualHeight - screenHeight;
                        }

                        if (screenWidth <= (newHorizontalOffset + toolTip.ActualWidth)) {
                            newHorizontalOffset -= newHorizontalOffset + toolTip.ActualWidth - screenWidth;
                        }
                    }
                    toolTip.HorizontalOffset = newHorizontalOffset;
                    toolTip.VerticalOffset = newVerticalOffset;
                } else {
                    toolTip.Tag = false;
                }
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        private void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _lButtonClickPosition = NullPoint;
            IsDragging = false;
        }

        private void _trash_Drop(object sender, DragEventArgs e)
        {
            try
            {
                _targetDrop = null;

                if (_draggingTooltip != null)
                    _draggingTooltip.IsOpen = false;
                IsDragging = false;

                // Only a note drag acts here. Which notes are deleted is decided by the container
                // controller's DeleteSelectedNotes; the list carried in e.Data is not read.
                if (!e.Data.GetDataPresent(_noteType)) return;

                _containerController.DeleteSelectedNotes();
            }
            catch (Exception error) {
                Logger.Instance.Error(error);
            }
            finally {
                // Runs on the early return as well, so the tooltip is closed and its Tag cleared
                // whichever way the drop ends.
                CloseDraggingTooltip();
            }
        }

        /// <summary>
        /// Check, if data types to paste contain any type supported for current container's controller.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool SupportPasteDrop(IDataObject dataObject, DataFormatType type)
        {
            if (dataObject != null)
            {
                var dataFormats = dataObject.GetFormats();
                HashSet<string> registeredDataFormat;
                if (dataFormats != null && dataFormats.Length > 0 
                    && GroupedDataFormatTypes.TryGetValue(type, out registeredDataFormat) && registeredDataFormat.Count > 0)
                {
                    // True when at least one offered format is in the group registered for type.
                    // For example, data offering only UnicodeText passes for KeyTextDataFormats
                    // and KeyAllTextDataFormats but not for KeyImageDataFormats or
                    // KeyRichTextDataFormats.
                    dataFormats = registeredDataFormat.Intersect(dataFormats).ToArray();
                    if (dataFormats.Count() > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check, if drop contains data type supported by current container's controller.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        public static bool SupportPasteDrop(IDataObject dataObject)
        {
            if(dataObject != null)
            {
                var formats = dataObject.GetFormats();
                if(formats != null && formats.Length > 0)
                {
                    // Any offered format from SupportedDataFormats is enough, whether rich text,
                    // text, image, attachment descriptor or file drop. Empty or null format lists
                    // return false.
                    formats = SupportedDataFormats.Intersect(formats).ToArray();
                    if (formats.Count() > 0)
                        return true;
                    if (OLDataObject.SupportsDropPaste(formats))
                        return true;
                }
            }
            return false;
        }

        public static bool IsMSOLNoteDataObject(IDataObject dataObject)
        {
            if (dataObject == null)
                return false;
            var formats = dataObject.GetFormats();
            // An exact, case-sensitive match of OLNotesClipboard against the offered format names.
            return formats.Contains(OLNotesClipboard);
        }

        private void DropNote(bool isTagDrag,
                              Notebook notebook,
                              IDataObject dataObject,
                              DragEventArgs e)
        {
            try {

                // Closed before the checks, so the tooltip does not stay open over the message box
                // shown below.
                if (_draggingTooltip != null)
                    _draggingTooltip.IsOpen = false;

                if (_trash.Controller.TrashSelected && notebook == null) {
                    // Notes can't be dragged into Deleted Notes > All Notes. However, if a notebook is selected, then it's fine.
                    return;
                }

                // Reached only outside the trash view. With no notebook selected, the user is told
                // and nothing is created.
                if (notebook == null) {
                    MessageBoxController.CreateMessageBox(GetMainWindow(),
                                                          Resources.
                                                              DragDropController_NoNotebookSelected,
                                                          MessageBoxButton.OK).ShowDialog();
                    return;
                }

                if (dataObject == null) return;
                // Two kinds of drop pass this check: any supported outside format, or a tag list.
                // The tag list is tested first inside, so tag data that also carries supported
                // formats is handled as tags.
                if (SupportPasteDrop(dataObject) || dataObject.GetDataPresent(DragObjectType.TagList.ToString())) {
                    if (!dataObject.GetDataPresent(DragObjectType.TagList.ToString())) {
                        // We don't want to create a new note when we drop a tag onto the row/grid
                        if (isTagDrag) return;
                        // The new note and all its resources are written inside one transaction.
                        // PrepareNoteFromDataObject may cancel and replace the transaction, and
                        // may set the note to null, when files accepted by Resource.IsENEX are
                        // dropped; that is why both are passed by ref.
                        var tran = Facade.TransactionManager.CreateTransaction();
                        try
                        {
                            var note = Facade.NoteManager.CreateNote(String.Empty, NoteType.General, tran, 3);
                            // A notebook with Uid below 1 is replaced by the default notebook, as
                            // in the other drop paths.
                            if (notebook.Uid < 1) notebook = NotebookController.Instance.GetDefaultNotebook();
                            note.NotebookID = notebook.Uid;

                            // A false result or a null note cancels the transaction and stops. The
                            // note comes back null when the dropped files were only ones accepted
                            // by Resource.IsENEX, which the attachment readers handle without this
                            // note.
                            if (PrepareNoteFromDataObject(ref note, ref tran, dataObject, true) && note != null)
                            {
                                // An untitled note that has resources takes the file name of its
                                // first resource as its title, or failing that its source URL. A
                                // resource from docs\report.pdf gives the title report.pdf.
                                if ((note.Resources.Count > 0) && string.IsNullOrEmpty(note.Title))
                                {
                                    var firstRes = note.Resources[0];
                                    var str = firstRes.FileName ?? firstRes.SourceUrl;
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        note.Title = Path.GetFileName(str);
                                    }
                                }

                                // The note is saved as new. NotifyNoteCreated runs only when
                                // Commit reports success, and the finally block disposes the
                                // transaction on every path, the cancelled one included.
                                NoteController.Instance.UpdateNote(note, tran, updateRecentlyUsedNotes: false, isNewNote: true);
                                if (tran.Commit())
                                    NoteController.Instance.NotifyNoteCreated(note);
                            }
                            else
                            {
                                tran.Cancel();
                                return;
                            }
                        }
                        finally
                        {
                            if (tran != null)
                                tran.Dispose();
                        }

                        // Focus moves to the note editor only after a note has been created; the
                        // early returns above skip this.
                        _noteView.Controller.CurrentNoteEditor.Focus();
                    } else {
                        Note destinationNote = null;
                        CollectionViewGroup destinationGroup = null;
                        if (!isTagDrag || e != null) // we have to have check null for funny cases, when user expand/collapse previous windows of notes, which triggers it.
                        {
                            // Routed drops carry event args, so the target is found by hit-testing
                            // the list: a group header first in grouped mode, otherwise a note
                            // row. The note view path (isTagDrag true, no args) uses the note open
                            // in the view.
                            if (NoteContainerController.ShowInGroups)
                            {
                                destinationGroup =
                                    VisualTreeUtils.GetItemDataContextAtLocation<CollectionViewGroup>(e.GetPosition(_containerController.Control.ListView), _containerController.Control.ListView);
                            }
                            if (destinationGroup == null)
                            {
                                destinationNote = VisualTreeUtils.GetItemDataContextAtLocation<Note>(
                                    e.GetPosition(_containerController.Control.ListView), _containerController.Control.ListView);
                            }
                        }
                        else {
                            destinationNote = _noteView.Controller.CurrentNote;
                        }

                        var dropTags = (List<Tag>)dataObject.GetData(DragObjectType.TagList.ToString());

                        // Nothing happens without a target note or group, or without at least one
                        // tag.
                        if ((destinationNote == null && destinationGroup == null) || dropTags == null || dropTags.Count == 0)
                            return;

                        // Tag Uids become the keys of the Hashtable. A tag listed twice would make
                        // Hashtable.Add throw, and the outer catch would log it.
                        var tagsToAdd = new Hashtable();
                        foreach (var dropTag in dropTags)
                        {
                            tagsToAdd.Add(dropTag.Uid, true);
                        }

                        // The target notes are either all items of the group, or the selection
                        // when the hovered note is part of it, plus the hovered note itself. This
                        // matches the count OnDragOver shows.
                        var selectedNotesUids = new HashSet<int>();
                        if (destinationGroup == null)
                        {
                            if (NoteController.Instance.SelectedNotes.Contains(destinationNote))
                            {
                                foreach (Note note in NoteController.Instance.SelectedNotes)
                                {
                                    selectedNotesUids.Add(note.Uid);
                                }
                            }
                            selectedNotesUids.Add(destinationNote.Uid); //always add destination
                        }
                        else {
                            foreach (Note note in destinationGroup.Items)
                            {
                                selectedNotesUids.Add(note.Uid);
                            }
                        }


                        TagController.Instance.AddRemoveNotesToTags(tagsToAdd, selectedNotesUids);
                    }

                }
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            } finally {
                CloseDraggingTooltip();
            }
        }

        public static bool PrepareNoteFromDataObject(ref Note note, ref Transaction tran, IDataObject dataObject, bool isDragDrop)
        {
            Facade facade = ApplicationController.Instance.Facade;

            // Data that carries FFNativeImageDrop skips the file-drop and attachment branches even
            // if it also offers those formats, and is read as HTML, text or image instead.
            bool hasFFImageDrop = HasFFImageDrop(dataObject);
            // The branches exclude each other: file drop first, then attachment descriptor, then
            // content formats. Only the file branch can report failure; the other two return true
            // even when nothing was read.
            if(dataObject.GetDataPresent(DataFormats.FileDrop) && !hasFFImageDrop)
            {
                // RT-11266
                if (PrepareNoteFormFileDrop(dataObject, ref tran, ref note, isDragDrop) == false)
                    return false;
            }
            else if (OLDataObject.SupportsDropPaste(dataObject) && !hasFFImageDrop)
            {
                PrepareOLAttachmentsDataFormat(dataObject, note, tran);
            }
            else
            {
                // Content formats are tried from richest to plainest, and the first that yields
                // non-empty HTML wins. A format that is present but yields nothing lets the next
                // one try. For example, data offering HTML and UnicodeText whose HTML
                // HtmlPackageData.IsMSHTML accepts is refused by PrepareTextDataFormat and falls
                // through to UnicodeText.
                if (dataObject.GetDataPresent(DataFormats.GetDataFormat(100).Name)
                    && PrepareTextDataFormat2(dataObject, note, tran))
                    return true;

                if (dataObject.GetDataPresent(HtmlPackageData.CF_FORMAT) && PrepareTextDataFormat(dataObject, note, tran))
                    return true;

                if (dataObject.GetDataPresent(DataFormats.Html) && PrepareTextDataFormat(dataObject, note, tran, DataFormats.Html))
                    return true;

                if (dataObject.GetDataPresent(DataFormats.Rtf) && PrepareTextDataFormat(dataObject, note, tran, DataFormats.Rtf))
                    return true;

                if (dataObject.GetDataPresent(DataFormats.UnicodeText) && PrepareTextDataFormat(dataObject, note, tran, DataFormats.UnicodeText))
                    return true;

                if (dataObject.GetDataPresent(DataFormats.Text) && PrepareTextDataFormat(dataObject, note, tran, DataFormats.Text))
                    return true;

                // Reached only when no text format produced content. The image bytes are stored as
                // a resource under a random GUID file name ending in .png, and the note body is
                // just that resource's HTML.
                if (SupportPasteDrop(dataObject, DataFormatType.KeyImageDataFormats)) {
                    var bitmap = GetBitmapFromDataObject(dataObject, null);
                    if (bitmap != null) {
                        var resource = new Resource {Content = bitmap, FileName = Guid.NewGuid() + ".png"};
                        facade.ResourceManager.CreateResource(tran, note.Uid, resource);

                        note.Resources.Add(resource);
                        note.HtmlContent = string.Format("<html>{0}</html>", resource.GetHtmlRepresentation());
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Handle dropping multiple Files
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="tran"></param>
        /// <param name="note"></param>
        /// <param name="isDragDrop"></param>
        /// <returns></returns>
        /// <note>
        /// Should happen only in these cases: 
        /// - NoteView (=ListView) on MainWindow
        /// - TagList on MainWindow (and Tags dialog, maybe)
        /// - NotebookList on MainWindow
        /// - NoteView (in Search results) in SearchWindow
        /// - NoteView (in Recent Notes) on MainWindow's DrawerPanel
        /// - NoteView in Note Window
        /// </note>
        private static bool PrepareNoteFormFileDrop(IDataObject dataObject, ref Transaction tran, ref Note note, bool isDragDrop)
        {
            // Read before any transaction swap and passed to every attachment reader, so they know
            // the target notebook even when the note is later set to null.
            var notebookUid = note.NotebookID;
            var url = (string[])dataObject.GetData(DataFormats.FileDrop);
            var facade = tran.Facade;

            // When AllowStoreResources returns false for the path list, the whole drop is refused.
            // A notification task is queued for the focused window, and the false result makes
            // DropNote cancel the transaction.
            if (!facade.AccountDetailsManager.AllowStoreResources(url))
            {
                var ownerWindow = AppCommands.Instance.GetFocusedWindow();

                var task = new NotifyWrongAttachmentsTask
                {
                    IsAsync = true,
                    Owner = ownerWindow,
                    NoteId = Note.GetNoteUID(note)
                };
                TaskProcessorController.Instance.PushTask(task);

                return false;
            }

            var sbContents = new StringBuilder();

            if (url != null)
            {

                // Paths are split into files accepted by Resource.IsENEX and the rest. The rest
                // are added to the current note; the others go through their readers after the
                // transaction has been settled below.
                var urlenexOnly = url.Where(containsUrl => Resource.IsENEX(containsUrl)).ToList();
                // Get Regular attachments
                var urlNoEnex = url.Except(urlenexOnly); //regular attachments

                var hasEnex = urlenexOnly.Count() > 0;
                var hasRegularAttachments = urlNoEnex.Count() > 0;
                if (hasRegularAttachments)
	            {
		        foreach (var containsUrl in urlNoEnex)
		        {
                    // Extensions that AttachmentProcessor marks for custom handling are read by a
                    // reader that works on the note directly, and its Contents is appended. A
                    // result that would exceed the note size shows the limit dialog and aborts the
                    // drop. A result flagged IsEnex adds nothing to the body.
                    if (AttachmentProcessor.ShouldBeCustomProcessed(Path.GetExtension(containsUrl), AttachType.DropIntoApp)) // these are attachments that should be processed via custom attachmentreaders. This is useful for .ics attachments, for instance
                    {
                        var readerCustomAttachments = AttachmentProcessor.GetAttachmentsReader(containsUrl, AttachType.DropIntoApp);
                        var readData = readerCustomAttachments.ProcessAttachment(note, tran, notebookUid);
                        if (!readData.IsEnex)
                        {
                            if (readData.WillExceedNoteSize)
                            {
                                FireNoteSizeExceedForFileDrop(facade, isDragDrop);
                                return false;
                            }
                            else
                            {
                                sbContents.Append(readData.Contents);
                            }
                        }
                        else {
                            continue; //skip for this iteration but continue with the rest
                        }
                    }
                    else {
                        // Other paths become resources through PopulateNoteResourceFromUrl. Its
                        // first failure aborts the whole drop, and the caller then cancels the
                        // transaction that holds any files added earlier in the same drop.
                        if (!PopulateNoteResourceFromUrl(tran.Facade, tran, note, containsUrl, sbContents, isDragDrop))
                            return false;
                    }
		        }

                    // The body wraps all appended fragments. The title is the file name of the
                    // first dropped path in the original order, even when that path is one of the
                    // IsENEX files.
                    note.HtmlContent = string.Format("<html><body>{0}</body></html>", sbContents);
                    var title = url.FirstOrDefault();
                    if(!string.IsNullOrEmpty(title))
                        note.Title = Path.GetFileName(title);
                }

                //from enex import will go to do in BG
                if (hasEnex)
                {
                    try {
                        // The current transaction is settled before the IsENEX files are read. It
                        // is cancelled when it holds nothing else, or saved and committed when
                        // regular attachments were added. tran is then null, so the readers below
                        // receive a null transaction.
                        if (tran != null) {
                            if (!hasRegularAttachments)
                                tran.Cancel();
                            else {
                                NoteController.Instance.UpdateNote(note, tran, updateRecentlyUsedNotes: false, isNewNote: true); //SaveContentChanges
                                tran.Commit();
                            }
                            tran.Dispose();
                            tran = null;
                        }

                        foreach (var currentUrl in urlenexOnly) {
                            var readerCustomAttachments = AttachmentProcessor.GetAttachmentsReader(currentUrl, AttachType.DropIntoApp);
                            readerCustomAttachments.ProcessAttachment(note, tran, notebookUid);
                        }

                        // With only IsENEX files, note becomes null, which tells DropNote that no
                        // note was made here.
                        if (!hasRegularAttachments)
                            note = null;
                    } finally {
                        // A fresh transaction is handed back through ref even if a reader throws,
                        // so the caller never receives a null or disposed transaction to cancel or
                        // dispose.
                        if (tran == null)
                            tran = facade.TransactionManager.CreateTransaction();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Tries to extract bitmap from IDataObject using most appropriate (and supported by us) type.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="bmpSource"></param>
        /// <returns></returns>
        public static byte[] GetBitmapFromDataObject(IDataObject dataObject, BitmapSource bmpSource)
        {
            byte[] content = null;
            var availableFormats = dataObject.GetFormats();
            string desiredFormat = null;
            bool isBitmapSource = false;

            // Preference order: Bitmap, then Tiff (both read as BitmapSource), then PNG, then GIF
            // (raw stream bytes), then enhanced metafile, then metafile picture. A bmpSource
            // passed by the caller takes precedence over anything looked up from the data object.
            if (availableFormats.Contains(DataFormats.Bitmap))
            {
                desiredFormat = DataFormats.Bitmap;
                isBitmapSource = true;
            }
            else if (availableFormats.Contains(DataFormats.Tiff))
            {
                desiredFormat = DataFormats.Tiff;
                isBitmapSource = true;
            }

            if (isBitmapSource || bmpSource != null)
            {
                // some source insert all available image formats to clipboard, like
                // Firefox                
                var data = bmpSource ?? dataObject.GetData(desiredFormat) as BitmapSource;
                if (data != null)
                {
                    var encoder = new BmpBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(data));
                    using (var stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        // BmpBitmapEncoder produces bmp, so we have to convert it
                        // to alpha-enabled png. NOTE: empty alpha channel corresponds
                        // to full opaque pixel - just a special handling of alpha channel.
                        using (var sys = System.Drawing.Image.FromStream(stream))
                        {
                            using (var msPng = new MemoryStream())
                            {
                                sys.Save(msPng, System.Drawing.Imaging.ImageFormat.Png);
                                content = msPng.ToArray();
                            }
                        }
                    }
                }
            }
            else
            {
                bool isMemoryStream = false;
                if (availableFormats.Contains(ImagePNGDataFormat))
                {
                    desiredFormat = ImagePNGDataFormat;
                    isMemoryStream = true;
                }
                else if (availableFormats.Contains(ImageGifDataFormat))
                {
                    desiredFormat = ImageGifDataFormat;
                    isMemoryStream = true;
                }

                // PNG and GIF bytes come back unchanged. MemoryStream.ToArray returns the whole
                // buffer whatever the stream's Position.
                if (isMemoryStream)
                {
                    var ms = dataObject.GetData(desiredFormat) as MemoryStream;
                    if (ms != null)
                    {
                        content = ms.ToArray();
                    }
                }
                else 
                {
                    if (availableFormats.Contains(DataFormats.EnhancedMetafile))
                    {
                        desiredFormat = DataFormats.EnhancedMetafile;
                    }
                    else if (availableFormats.Contains(DataFormats.MetafilePicture))
                    {
                        desiredFormat = DataFormats.MetafilePicture;
                    }

                    // Metafiles are rendered to PNG through System.Drawing. If the object under
                    // these formats is not a Metafile, or no listed format matched, the result
                    // stays null.
                    if (desiredFormat != null)
                    {
                        var metaFile = dataObject.GetData(desiredFormat) as System.Drawing.Imaging.Metafile;
                        if (metaFile != null)
                        {
                            using (var stream = new MemoryStream())
                            {
                                metaFile.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                content = stream.ToArray();
                            }
                        }
                    }
                }
            }

            // Callers receive null whenever no image could be read. PrepareNoteFromDataObject then
            // adds no resource.
            return content;
        }



        /// <summary>
        /// Return copy of dataObject with formats supported for note data.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <returns></returns>
        public static Dictionary<string, object> DumpClipboardForNote(IDataObject dataObject)
        {
            return DumpClipboardForNote(dataObject, false);
        }

        public static Dictionary<string, object> DumpClipboardForNote(IDataObject dataObject, bool clearEmptyFormats)
        {
            try
            {
                var result = new Dictionary<string, object>();
                if (dataObject != null)
                {
                    var dataFormats = dataObject.GetFormats();
                    // Only formats in SupportedDataFormats are read. Each GetData runs in its own
                    // try, so a format that cannot be read is logged with its name under CF_FORMAT
                    // while the rest are still copied.
                    var formatsToProcess = SupportedDataFormats.Intersect(dataFormats).ToArray();

                    foreach (var type in formatsToProcess)
                    {
                        try
                        {
                            var data = dataObject.GetData(type);

                            // With clearEmptyFormats set, null data and empty strings are left
                            // out. Other empty values, such as a zero-length stream, are kept.
                            if (clearEmptyFormats)
                            {
                                if (data == null)
                                {
                                    continue;
                                }
                                
                                // check if text is empty
                                if (data is string)
                                {
                                    var text = (string)data;
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        continue;
                                    }
                                }
                            }

                            result.Add(type, data);
                        }
                        catch (Exception ex)
                        {
                            // Store the format string so that it shows up in the log
                            ex.Data["CF_FORMAT"] = type;
                            Logger.Instance.Error(ex);
                        }
                    }
                }
                return result;
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            // Returns null rather than an empty dictionary, and only when something fails outside
            // the per-format loop.
            return null;
        }

        /// <summary>
        /// Tell if dataObject constains FF native image drop formats.
        /// </summary>
        /// <param name="dataObject"><see cref="System.Windows.IDataObject"/> to check.</param>
        /// <returns>True, if contains FF native image drop format.</returns>
        private static bool HasFFImageDrop(IDataObject dataObject)
        {
            if (dataObject == null)
                return false;
            var formats = dataObject.GetFormats();
            return formats.Contains(FFNativeImageDrop);
        }

        /// <summary>
        /// Populate resource content using url and append HTML content to builder
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="tran"></param>
        /// <param name="note"></param>
        /// <param name="url"></param>
        /// <param name="builder"></param>
        /// <param name="isNewNote">Parameter to show the correct NoteSizeExceed Dialog view. </param>
        /// <returns></returns>
        internal static bool PopulateNoteResourceFromUrl(Facade facade, Transaction tran, Note note, string url, StringBuilder builder, bool isNewNote)
        {
            // Trailing NUL characters are removed before parsing, so a path that ends in them
            // still parses.
            url = url.TrimEnd('\0');

            Uri uri;
            // Only absolute URIs are accepted. A local path such as C:\a.txt parses as a file URI,
            // while a bare relative name does not parse, so the method returns false.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                byte[] content = null;
                // Schemes starting with http or ftp, https included, are downloaded. Every other
                // scheme is read as a local file through FileInfo, and a missing file leaves
                // content null.
                if (!uri.Scheme.StartsWith("http") && !uri.Scheme.StartsWith("ftp")) //The issue with the else is that tsp scheme doesn't start with file so it will go into the else construct and crash with a 400 bad request
                {
                    FileInfo fInfo = new FileInfo(url);
                    if (fInfo.Exists)
                    {
                        // For a local file the size is checked from FileInfo before reading, so an
                        // oversized file shows the limit dialog and is never loaded.
                        if (note.WillExceedMaxSize(fInfo.Length)){
                            FireNoteSizeExceedForFileDrop(facade, isNewNote);
                            return false;
                        }

                        content = ExternalEditorManager.GetResourceFileData(fInfo.FullName);
                    }
                }
                else if (!Directory.Exists(url))
                    {
                        using (var client = new CustomWebClient())
                        {
                            content = client.DownloadData(uri);
                        }
                    }

                string fileName = Path.GetFileName(url);
                bool isAttachment = Resource.IsAttachmentByDefault(fileName, url);
                // Missing content or an empty download returns false without any message.
                if (content == null || content.Length == 0) return false;

                // Two limits apply: the room left in the note (WillExceedMaxSize) and the
                // account's per-note maximum (CurrentMaxNoteSize). Breaking either clears all of
                // the note's resources and raises a note limit error. The room-left message takes
                // precedence; the other names the file and the maximum as converted by
                // NoteSizeInMB.
                bool willExceedAvailableNoteSize = note.WillExceedMaxSize(content.LongLength);

                int maxResourceSize = facade.AccountDetailsManager.CurrentMaxNoteSize; 
                if (content.Length > maxResourceSize || willExceedAvailableNoteSize)
                {
                    note.Resources.Clear();
                    if (willExceedAvailableNoteSize)
                    {
                        NoteController.Instance.FireNoteLimitError(Resources.NoteLimit_FreeUserAddAttachemnt, Resources.MessageBox_NoteSizeExceeded);
                    }
                    else
                    {
                        NoteController.Instance.FireNoteLimitError(Resources.NoteLimit_FreeUserCreateNoteFromAttachment,
                                                                   string.Format(Resources.DropFileOnShortcut_ErrorMaxSize, fileName, AccountDetailsManager.NoteSizeInMB(maxResourceSize)));
                    }
                    return false;
                }

                var resource = new Resource
                {
                    Content = content,
                    SourceUrl = url,
                    FileName = fileName,
                    IsAttachment = isAttachment
                };
                // The resource is stored in the transaction under note.Uid, then its HTML is
                // appended to the caller's body builder, then it is added to the note's resource
                // list.
                facade.ResourceManager.CreateResource(tran, note.Uid, resource);
                builder.Append(resource.GetHtmlRepresentation());

                note.Resources.Add(resource);

                return true;
            }
            return false;
        }

        private static void FireNoteSizeExceedForFileDrop(Facade facade, bool isNewNote)
        {
            // Free users get a message that depends on whether a new note is being created, and OK
            // starts the account upgrade. Other users get only the generic size message, and their
            // answer changes nothing.
            var isFreeUser = facade.AccountDetailsManager.IsFreeUser;
            var messageBox = MessageBoxController.CreateNoteLimitMessageBox(NoteViewController.GetFocusedNoteController().GetParentWindow(), isFreeUser,
                isFreeUser ? (isNewNote ? Resources.NoteLimit_FreeUserCreateNoteFromAttachment : Resources.NoteLimit_FreeUserAddAttachemnt) : Resources.MessageBox_NoteSizeExceeded);
            if (messageBox.ShowDialog() == MessageBoxResult.OK && isFreeUser )
                AppCommands.Instance.UpgradeAccount();
        }

        /// <summary>
        /// (win) Paste Content with json data in HTML5 dataformat
        /// Sources - IE9, Firefox, Chrome(1scheme)
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="note"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        private static bool PrepareTextDataFormat2(IDataObject dataObject, Note note, Transaction tran)
        {
            // The transaction is stored on note.Tag before normalizing, as the other text
            // preparers also do.
            note.Tag = tran;

            string guid = null;
            // Reads 16 bytes from offset 8 of the data stream as a GUID. Errors while reading are
            // swallowed and leave guid null for the comparison below.
            using (var dataMemoryStream = (MemoryStream)dataObject.GetData(DataFormats.GetDataFormat(100).Name))
            {
                var lastDataBuffer = new byte[16];
                try
                {
                    dataMemoryStream.Position = 8;
                    dataMemoryStream.Read(lastDataBuffer, 0, 16);
                    guid = new Guid(lastDataBuffer).ToString();
                }
                catch { }
            }

            // Data is accepted only when its GUID equals AppCommands.Instance.DragObject.Guid. The
            // HTML then comes from that stored drag object, not from the stream.
            if (!Equals(AppCommands.Instance.DragObject.Guid, guid))
            {
                // invalid guid - must contain the same GUID
                return false;
            }

            var dragObject = AppCommands.Instance.DragObject;

            var pkg = dragObject.Data;

            var cp = ChromeController.ProcessEncryptedData(pkg, pkg.Html, note);
            // An empty result from ProcessEncryptedData means the stored package is used as it is,
            // and a non-empty source URL sets Source to web.clip. A non-empty result replaces the
            // HTML and is wrapped in an html element when it lacks one.
            if (string.IsNullOrEmpty(cp))
            {
                note.HtmlContent = NoteController.Instance.NormalizeHtml(note, pkg, ENConverter.ConvertHtml2EnmlMode.RawENMLPaste);

                if (string.IsNullOrEmpty(note.HtmlContent))
                    return false;

                #region Source URL
                if (!string.IsNullOrEmpty(note.SourceURL))
                {
                    note.Source = "web.clip";
                }
                #endregion
                return true;
            }

            if (cp.IndexOf("<html>", StringComparison.OrdinalIgnoreCase) == -1)
            {
                cp = "<html>" + cp + "</html>";
            }
            HtmlPackageData pkg2 = new HtmlPackageData(cp);
            note.HtmlContent = NoteController.Instance.NormalizeHtml(note, pkg2, false, null, ENConverter.ConvertHtml2EnmlMode.RawENMLpaste);

            return string.IsNullOrEmpty(note.HtmlContent) == false;
        }

        /// <summary>
        /// (win) Paste Outlook attachment
        /// </summary>
        /// <returns></returns>
        public static bool PrepareOLAttachmentsDataFormat(OLDataObject outlookDataObject, Note note, Transaction tran, out string htmlToInsert)
        {
            htmlToInsert = string.Empty;
            try
            {
                // Names and contents come from two separate formats and are paired by index.
                var names = (string[])outlookDataObject.GetData(OutlookAttachmentDataFormat);
                var contents = (MemoryStream[])outlookDataObject.GetData("FileContents");

                // Only a non-empty pair of arrays of equal length is processed. Otherwise nothing
                // is added and the method still returns true.
                if (names.Length > 0 && contents.Length > 0 && names.Length == contents.Length)
                {
                    // The check compares the sum of all stream lengths with CurrentMaxNoteSize.
                    // Two 6 MB attachments against a 10 MB limit total 12 MB, and the whole drop
                    // is refused.
                    var size = contents.Aggregate<MemoryStream, long>(0, (current, content) => current + content.Length);
                    if (size > tran.Facade.AccountDetailsManager.CurrentMaxNoteSize)
                    {
                        var messageBox = MessageBoxController.CreateMessageBoxSmall(GetMainWindow(),
                                                                                    Resources.
                                                                                        MessageBox_NoteSizeExceeded,
                                                                                    MessageBoxButton.OK);
                        messageBox.ShowDialog();
                        return false;
                    }
                    if (!tran.Facade.AccountDetailsManager.AllowStoreResources(names))
                    {
                        var ownerWindow = AppCommands.Instance.GetFocusedWindow();

                        var task = new NotifyWrongAttachmentsTask
                        {
                            IsAsync = true,
                            Owner = ownerWindow,
                            NoteId = Note.GetNoteUID(note)
                        };
                        TaskProcessorController.Instance.PushTask(task);

                        return false;
                    }

                    var sb = new StringBuilder();

                    for (var i = 0; i < names.Length; i++)
                    {
                        var name = names[i];
                        var content = contents[i];

                        var isAttachment = Resource.IsAttachmentByDefault(name);

                        // Empty streams are skipped, so fewer resources than names may be created.
                        if (content != null && content.Length > 0)
                        {
                            var resource = new Resource
                            {
                                FileName = name,
                                Content = content == null ? null : content.ToArray(),
                                IsAttachment = isAttachment
                            };
                            tran.Facade.ResourceManager.CreateResource(tran, note.Uid, resource);
                            note.Resources.Add(resource);
                            sb.Append(resource.GetHtmlRepresentation());
                        }
                    }
                    htmlToInsert = sb.ToString();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
            return true;
        }

        private static bool PrepareOLAttachmentsDataFormat(IDataObject dataObject, Note note, Transaction tran)
        {
            try
            {
                var outlookDataObject = new OLDataObject(dataObject);
                string htmlToInsert;
                // Only a successful inner call sets the note body and title; the body becomes the
                // inserted HTML wrapped in html and body elements.
                if (PrepareOLAttachmentsDataFormat(outlookDataObject, note, tran, out htmlToInsert))
                {
                    var sb = new StringBuilder("<html><body>");
                    sb.Append(htmlToInsert);
                    sb.Append("</body></html>");
                    note.HtmlContent = sb.ToString();
                    if(note.Resources.Count > 0)
                    {
                        var title = Path.GetFileName(note.Resources[0].FileName);
                        if(!string.IsNullOrEmpty(title))
                            note.Title = Path.GetFileName(title);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        /// <summary>
        /// PrepareText
        /// </summary>
        /// <returns></returns>
        private static bool PrepareTextDataFormat(IDataObject dataObject, Note note, Transaction tran)
        {
            note.Tag = tran;

            // The HtmlPackageData format is expected to hold an HtmlPackageData object. The result
            // of ProcessEncryptedData replaces the package HTML before normalizing.
            var pkg = (HtmlPackageData)dataObject.GetData(HtmlPackageData.CF_FORMAT);

            var cp = ChromeController.ProcessEncryptedData(pkg, pkg.Html, note);
            var pkg2 = new HtmlPackageData(cp);
            note.HtmlContent = NoteController.Instance.NormalizeHtml(note, pkg2, false, null, ENConverter.ConvertHtml2EnmlMode.RawENMLpaste);

            return string.IsNullOrEmpty(note.HtmlContent) == false;
        }

        /// <summary>
        /// Prepare note Text based on Html or Rtf data format.
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="note"></param>
        /// <param name="tran"></param>
        /// <param name="dataFormat"></param>
        /// <returns></returns>
        private static bool PrepareTextDataFormat(IDataObject dataObject, Note note, Transaction tran, string dataFormat)
        {
            var text = (string)dataObject.GetData(dataFormat);
            var isHtml = dataFormat == DataFormats.Html;
            // HTML that HtmlPackageData.IsMSHTML accepts is refused, so PrepareNoteFromDataObject
            // moves on to RTF or plain text.
            if(isHtml && HtmlPackageData.IsMSHTML(text))
                return false;

            note.Tag = tran;
            if (isHtml)
            {
                var pkg = new HtmlPackageData(text);
                note.HtmlContent = NoteController.Instance.NormalizeHtml(note, pkg);
                // When the HTML normalizes to nothing, every resource the note holds is deleted in
                // the transaction and the list is cleared, so the call returns false with no
                // resources left behind.
                if (string.IsNullOrEmpty(note.HtmlContent))
                {
                    if (note.Resources.Count > 0)
                    {
                        tran.Facade.ResourceManager.DeleteResources(tran,
                                                                    note.Resources.Select(r => r.Uid).ToArray());
                    }
                    note.Resources.Clear();
                }

                #region Source URL
                if (!string.IsNullOrEmpty(note.SourceURL))
                {
                    note.Source = "web.clip";
                }
                #endregion

            } else if(dataFormat == DataFormats.Rtf) {
                // RTF is first turned into an HtmlPackageData and then normalized the same way as
                // HTML.
                var pkg = HtmlPackageData.CreateFromRtf(text);
                var html = NoteController.Instance.NormalizeHtml(note, pkg);
                note.HtmlContent = html;
            }
            else
            {
                // Plain text goes through HtmlPackageData.NormalizeSimpleText and is wrapped in a
                // body before normalizing.
                note.HtmlContent = NoteController.Instance.NormalizeHtml(note,
                    "<html><body>" + HtmlPackageData.NormalizeSimpleText(text) + "</body></html>");
            }

            return string.IsNullOrEmpty(note.HtmlContent) == false;
        }

        /// <summary>
        /// Handle data dropped onto the note container.
        /// </summary>
        private void _containerController_ContainerDrop(DragEventArgs e)
        {
            var notebook = NotebookController.Instance.SelectedNotebook;
            // Unlike the panel drop, this passes the event args, so tag drops can hit-test the
            // list for a target note or group.
            DropNote(false, notebook, e.Data, e);
        }

        /// <summary>
        /// Move dragged notes to the target notebook
        /// </summary>
        private void _notebookList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                _targetDrop = null;
                if (_draggingTooltip != null)
                    _draggingTooltip.IsOpen = false;
                IsDragging = false;

                // A drop on a TextBox is left alone, matching the rename check in
                // _control_DragOver.
                if (e.OriginalSource is TextBox) return;

                Notebook notebook = VisualTreeUtils.GetItemDataContextAtLocation<Notebook>(
                    e.GetPosition(_notebookList), _notebookList);


                if (notebook == null) return;
                // A drop on a notebook is taken here; it does not go on to _panelNotes_Drop.
                e.Handled = true;
                // A notebook with Uid below 1 is replaced by the default notebook, as OnDragOver
                // also shows in the tooltip.
                if (notebook.Uid < 1) notebook = NotebookController.Instance.GetDefaultNotebook(); // for atlernative virtual notebooks (e.g. linked), going to All Notes

                // Any data that is not a note drag goes to DropNote with this notebook as the
                // target, so outside content dropped here becomes a new note in it.
                if (!e.Data.GetDataPresent(_noteType))
                {
                    DropNote(false, notebook, e.Data, e);
                    return;
                }

                // A note move is ignored when no notebook is selected and the trash is not shown,
                // or when the target is the notebook already selected.
                if (
                    (NotebookController.Instance.SelectedNotebook == null && _trash.Controller.TrashSelected == false) ||
                    ((NotebookController.Instance.SelectedNotebook != null) &&
                     (notebook.Uid == NotebookController.Instance.SelectedNotebook.Uid)))
                    return;

                var draggedNotes = (List<Note>)e.Data.GetData(_noteType);
                var needCheckBusyNotes = true;

                // Validation with ValidationAmountSyncNotes runs only when the target is a Normal
                // notebook and either nothing is selected or the flags of the target and the
                // selected notebook differ. For example, moving 40 notes between two Normal
                // notebooks skips it, while moving them into a Normal notebook from one with other
                // flags calls it with 40.
                if ((NotebookController.Instance.SelectedNotebook != null))
                    needCheckBusyNotes = !(notebook.NotebookFlags == NotebookController.Instance.SelectedNotebook.NotebookFlags);

                if (needCheckBusyNotes && notebook.NotebookFlags == NotebookFlags.Normal &&
                        !NoteController.Instance.ValidationAmountSyncNotes(draggedNotes.Count))
                    return;

                // Notes get the new NotebookID in memory and are saved by a queued UpdateNotesTask
                // rather than inline.
                foreach (var currentNote in draggedNotes)
                    currentNote.NotebookID = notebook.Uid;

                TaskProcessorController.Instance.PushTask(new UpdateNotesTask(draggedNotes, null, null));

                // When the trash view is shown with no notebook selected, the moved notes are also
                // restored from trash.
                if (_trash.Controller.TrashSelected && NotebookController.Instance.SelectedNotebook == null)
                {
                    //for alone notes
                    _containerController.RestoreTrashSelectedNotes();
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            finally
            {
                CloseDraggingTooltip();
            }
        
        }

        /// <summary>
        /// Update notes with dragged tag
        /// </summary>
        private void _tagList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                _targetDrop = null;
                if (_draggingTooltip != null)
                    _draggingTooltip.IsOpen = false;
                IsDragging = false;

                if (e.OriginalSource is TextBox) return;

                var destinationTag = VisualTreeUtils.GetItemDataContextAtLocation<Tag>(
                    e.GetPosition(_tagList), _tagList);

                var dataObject = (DataObject)e.Data;

                if (e.Data.GetDataPresent(_noteType))
                {
                    var draggedNotes = (IList<Note>)e.Data.GetData(_noteType);

                    // Notes dropped off any tag, or on a tag with Uid below 1, go to CreateNewTag
                    // with their distinct Uids. On a real tag, their Uids are appended to its
                    // Notes list without a duplicate check.
                    if (destinationTag == null || destinationTag.Uid < 1)
                    {
                        //create new tag
                        AppCommands.Instance.CreateNewTag(draggedNotes.Select(n => n.Uid).Distinct().ToList());
                    }
                    else
                    {
                        destinationTag.Notes.AddRange(draggedNotes.Select(n => n.Uid));
                    }
                }
                else
                {
                    if (e.Data.GetDataPresent(DataFormats.Text))
                    {
                        string guid = null;

                        var formats = e.Data.GetFormats();

                        // The GUID is read from the last offered format, at the same offset as in
                        // PrepareTextDataFormat2, and compared with the current drag object's
                        // GUID.
                        using (var dataMemoryStream = (MemoryStream)dataObject.GetData(formats[formats.Length - 1]))
                        {
                            var lastDataBuffer = new byte[16];
                            try
                            {
                                dataMemoryStream.Position = 8;
                                dataMemoryStream.Read(lastDataBuffer, 0, 16);
                                guid = new Guid(lastDataBuffer).ToString();
                            }
                            catch { }
                        }

                        if (!Equals(AppCommands.Instance.DragObject.Guid, guid)) return;
                    }
                }
            }
            catch (Exception error)
            {
                Logger.Instance.Error(error);
            }
            finally
            {
                CloseDraggingTooltip();
            }
        }

        private void CloseDraggingTooltip()
        {
            try {
                if (_draggingTooltip != null) {
                    // Clearing Tag as well means a pending timer_Tick finds nothing to keep open.
                    _draggingTooltip.Tag = false;
                    _draggingTooltip.IsOpen = false;
                }
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Start note drag-drop operation.
        /// </summary>
        private void lstNotes_ItemMouseMove(object sender, MouseEventArgs e)
        {
            try {
                var mouseMove = e.GetPosition(sender as IInputElement);
                // A drag starts on the first move after a recorded press that lands on another
                // point, with the button still down, no drag running and something selected. Any
                // other move resets IsDragging.
                if (mouseMove != _lButtonClickPosition
                    && _lButtonClickPosition != NullPoint
                    && IsDragging == false
                    && Mouse.LeftButton == MouseButtonState.Pressed
                    && CurrentContainer.SelectedItem != null) {
                    IsDragging = true;
                    var selectedItems = new List<Note>();
                    // DragNote is the note under the press. Without one, no drag starts and
                    // IsDragging is reset.
                    var reallyDragNote = CurrentContainer.DragNote;

                    if (reallyDragNote == null) {
                        IsDragging = false;
                        return;
                    }

                    var notes = CurrentContainer.GetSelectedNotes();
                    var note = notes.FirstOrDefault(_=>_.Uid == reallyDragNote.Uid);
                    // If the pressed note is in the selection, the whole selection is dragged in
                    // GetSelectedNotes order. Otherwise only the pressed note is dragged.
                    if (note != null) {
                        foreach (var note1 in notes) {
                            selectedItems.Add(note1);
                        }
                    } else {
                        // Add the drag object which might be outside the selection.
                        // Both SelectedGridItems and SelectedCollectionViewItems do not include it.
                        selectedItems.Add(reallyDragNote);
                    }
                    // DoDragDrop blocks until the drop or cancel, so the lines after it run only
                    // once the drag is over. IsDragging stays true until a release or a later move
                    // resets it.
                    if (CurrentContainer.DragSource != null)
                        // ReSharper disable once PossibleNullReferenceException
                        DragDrop.DoDragDrop(CurrentContainer.DragSource, selectedItems, DragDropEffects.Move); // here will be freeze thread
                    // Every drag ends with the pressed note forgotten, whether or not a drop took it.
                    CurrentContainer.DragNote = null;
                } else {
                    IsDragging = false;
                }
            } catch (Exception ex) {
                Logger.Instance.Error(ex);
            }
        }
        #endregion //Private
    }
}
