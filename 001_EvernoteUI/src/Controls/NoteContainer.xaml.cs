/*
 * Hosts a list of notes that can be shown as a grid with sortable, hideable columns or as
 * thumbnail and list panels, and routes user actions to a NoteContainerController. Sort field,
 * sort order and the grouping flag are static members of NoteContainerController, so header
 * clicks, the sort header control and the group converter all read and write the same shared
 * state. Sorting itself is requested through the ShouldSortNotes event. Grouping is rebuilt from
 * scratch on each change by clearing the view's group descriptions and adding one keyed on the
 * note property named by the sort field. Scrolling to a note whose item container does not exist
 * yet is retried once the item generator reports its containers are ready, while the zoom slider,
 * smart zoom checkbox and panel resizes share ZoomProps and a debounce timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;
using Evernote.Core.Entities;
using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Timers;
using Evernote.UI.Properties;

namespace Evernote.UI.Controls
{
    public partial class NoteContainer : System.Windows.Controls.UserControl, IFocusablePane, IInOutFocusControl
    {
        /// <summary>
        /// Lower bound in device-independent units for any grid column width, enforced when a
        /// header resizes and when a hidden column is shown again.
        /// </summary>
        public const double MinColumnWidth = 40.00;
        /// <summary>
        /// Debounce delay in milliseconds between the last zoom slider change and the thumbnail
        /// adjustment run by _zoomTimer.
        /// </summary>
        private const int ZoomChangedInterval = 500;
        public NoteContainerController Controller { get; private set; }
        /// <summary>
        /// Header and adorner currently showing the sort arrow in grid view; SetSortIndicator
        /// replaces them and ClearViewSpecificData clears both together.
        /// </summary>
        private GridViewColumnHeader _curSortCol;
        private SortAdorner _curAdorner;
        /// <summary>
        /// Position recorded on left button down; compared with the button-up position to tell a
        /// click from a drag, then reset to NullPoint.
        /// </summary>
        private Point _lButtonClickPosition;
        /// <summary>
        /// Sentinel stored after every button up, so an up event without a fresh down does not
        /// match a real click position.
        /// </summary>
        private static readonly Point NullPoint = new Point(-32000, -32000);
        /// <summary>
        /// Cache for the Panel property; set to null whenever the hosting panel unloads, so the
        /// next access searches the visual tree again.
        /// </summary>
        private CustomWrapPanel _panel;
        /// <summary>
        /// AutoZoomEnabled mirrors the smart zoom checkbox, and CustomZoomSet is set by any slider
        /// change and cleared when smart zoom is checked. Panel resizes trigger smart zoom only
        /// while the first is true and the second false.
        /// </summary>
        public struct ZoomProperties
        {
            public bool AutoZoomEnabled;
            public bool CustomZoomSet;
            public bool ChangedBySmartZoom;
        }

        /// <summary>
        /// A public field rather than a property, so statements such as ZoomProps.CustomZoomSet =
        /// true change this control's own struct in place.
        /// </summary>
        public ZoomProperties ZoomProps;
        /// <summary>
        /// Restarted on each slider change and disabled in its own Elapsed handler, so it fires
        /// once per pause.
        /// </summary>
        private readonly System.Timers.Timer _zoomTimer;

        #region Overriden properties

        public NoteContainer()
        {
            // Must run first because the handlers below attach to ListView, slZoom and SortHeader,
            // which it creates.
            InitializeComponent();

            ListView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            ListView.PreviewMouseLeftButtonUp += ListView_PreviewMouseLeftButtonUp;
            SizeChanged += NoteContainer_SizeChanged;
            // Bound to both KeyDown and PreviewKeyDown; the handler acts only on the preview pass,
            // which keeps Delete from being handled twice.
            KeyDown += LstNotesPreviewKeyDown;
            PreviewKeyDown += LstNotesPreviewKeyDown;

            ListView.PreviewDrop += lstNotes_PreviewDrop;
            ListView.MouseEnter += CustomView_MouseEnter;
            ListView.MouseLeave += CustomView_MouseLeave;
            // Not started here; slZoom_ValueChanged enables it.
            _zoomTimer = new System.Timers.Timer(ZoomChangedInterval);
            _zoomTimer.Elapsed += _zoomTimer_Elapsed;
            slZoom.ValueChanged += slZoom_ValueChanged;
            SortHeader.SortingCriterionChanged += OnSortingCriteriaChanged;
            SortHeader.SortOrderChanged += OnSortOrderChanged;
            SortHeader.ShowInTheGroupsChanged += sortHeader_ShowInTheGroupsChanged;
            Controller = new NoteContainerController(this);
            // Second PreviewKeyDown handler: every key is also handed to the thumbnail panel's own
            // key handling.
            this.PreviewKeyDown += NoteContainer_PreviewKeyDown;
            // Sorts the column chooser menu by each item's Header text, ascending, so the column
            // names read alphabetically.
            System.Windows.Controls.ContextMenu header = this.FindResource("headerContextMenu") as System.Windows.Controls.ContextMenu;
            if (header != null)
            {
                header.Items.SortDescriptions.Clear();
                header.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        private void LstNotesPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // e.Handled takes the controller's result, so when SafeDeleteSelectedNotes returns
                // false the key keeps routing to other handlers.
                if (e.Key == Key.Delete && e.RoutedEvent == PreviewKeyDownEvent)
                {
                    e.Handled = Controller.SafeDeleteSelectedNotes();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #region DependencyProperties

        /// <summary>
        /// Font size the container applies to itself. A change remeasures and rearranges the
        /// control, and the callback copies its Pt value into FontSize, which descendants inherit.
        /// </summary>
        public static readonly DependencyProperty OverrideFontSizeProperty =
            DependencyProperty.Register(
            "OverrideFontSize",
            typeof(FontSize),
            typeof(NoteContainer),
            new FrameworkPropertyMetadata(
                new FontSize(12, 12),
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsArrange,
                new PropertyChangedCallback(OnOverrideFontSizeChanged)));

        /// <summary>
        /// A null new value leaves FontSize unchanged; any error is logged rather than thrown out
        /// of the property system.
        /// </summary>
        private static void OnOverrideFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                NoteContainer noteContainer = (NoteContainer)d;

                if (noteContainer.OverrideFontSize != null)
                {
                    noteContainer.FontSize = noteContainer.OverrideFontSize.Pt;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            
        }

        public FontSize OverrideFontSize
        {
            get { return (FontSize)GetValue(OverrideFontSizeProperty); }
            set { SetValue(OverrideFontSizeProperty, value); }
        }
        #endregion

        #endregion

        #region IFocusablePane implementation
        /// <summary>
        /// Returns the default collection view of ItemsSource only when it is a
        /// FlatGroupListCollectionView. Any other view type, a missing ListView or a null
        /// ItemsSource gives null.
        /// </summary>
        public BaseNoteCollectionView View
        {
            get
            {
                if (ListView == null)
                {
                    return null;
                }
                if (ListView.ItemsSource == null)
                {
                    return null;
                }
                return System.Windows.Data.CollectionViewSource.GetDefaultView(ListView.ItemsSource) as FlatGroupListCollectionView;
            }
        }

        public VirtualizingStackPanel ItemsPanel
        {
            get
            {
                return Panel;
            }
        }

        /// <summary>
        /// The getter reads notes through View, which comes from ItemsSource, while the setter
        /// wraps the list in a new FlatGroupListCollectionView on ListView.DataContext, or clears
        /// it for null. The getter therefore sees a new list only once ItemsSource follows the
        /// DataContext.
        /// </summary>
        public IList<Note> DataSource
        {
            get
            {
                if (View != null)
                {
                    return View.Notes;
                }
                return null;
            }
            set
            {
                ListView.DataContext = value == null ? null : new FlatGroupListCollectionView(value);
            }
        }

        public bool HasFocus
        {
            get { return IsFocused; }
            // Only true acts; assigning false leaves focus where it is.
            set
            {
                if (value)
                {
                    Focus();
                }
            }
        }

        public int SelectedIndex
        {
            get { return ListView.SelectedIndex; }
            set { ListView.SelectedIndex = value; }
        }

        public object SelectedValue
        {
            get { return ListView.SelectedValue; }
            set { ListView.SelectedValue = value; }
        }

        /// <summary>
        /// Anything selected that is not a Note reads as null. The setter moves focus to the item
        /// only when the integrated controller is in use.
        /// </summary>
        public Note SelectedItem
        {
            get
            {
                var val = ListView.SelectedItem;
                return val is Note ? ((Note)val) : null;
            }
            set
            {
                SetSelectedItem(value, AppCommands.Instance.IntegratedControllerInUse());
            }
        }

        /// <summary>
        /// Selects the note, then, if asked, focuses its ListViewItem. When the note has no
        /// generated container, for example because it is scrolled out of a virtualized list, the
        /// selection still changes but focus does not move.
        /// </summary>
        public void SetSelectedItem(Note note, bool focus)
        {
            ListView.SelectedItem = note;
            if (ListView.ItemContainerGenerator != null)
            {
                if (focus)
                {
                    var item = ListView.ItemContainerGenerator.ContainerFromItem(note) as ListViewItem;
                    if (item != null && item.Focusable)
                    {
                        item.Focus();
                    }
                }
            }
        }

        public IList SelectedItems
        {
            get { return ListView.SelectedItems; ; }
        }

        public Control DragSource
        {
            get { return ListView; }
        }
        #endregion

        /// <summary>
        /// Finds the first CustomWrapPanel in the ListView's visual tree on demand and caches it;
        /// while none exists it returns null and searches again on the next access.
        /// </summary>
        protected CustomWrapPanel Panel
        {
            get
            {
                if (_panel == null)
                {
                    _panel = VisualTreeUtils.FindVisualChild<CustomWrapPanel>(ListView);
                }
                return _panel;
            }
        }

        /// <summary>
        /// Forwards each preview key press on the container to the thumbnail panel, so its keyboard
        /// navigation works wherever focus sits inside this control.
        /// </summary>
        private void NoteContainer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Panel != null)
                {
                    Panel.CustomWrapPanel_PreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #region EVENTHANDLERS
        #region note processing
        /// <summary>
        /// In grid view, a button up at exactly the down position counts as a click, and a click on
        /// a column header sorts by that column. Any other click, or a drag, is ignored here.
        /// </summary>
        void ListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var currentClickPosition = e.GetPosition(ListView);

                if (Controller.SelectedViewType == NotesViewType.Grid && _lButtonClickPosition == currentClickPosition)
                {
                    if (!(e.OriginalSource is GridViewColumnHeader))
                    {
                        return;
                    }
                    var column = e.OriginalSource as GridViewColumnHeader;
                    if (column == null || column.Column == null)
                    {
                        return;
                    }
                    // The header's Tag names the sort field; a header whose Tag is not a
                    // NoteSortField sorts by creation date.
                    var sortField = ((GridViewColumnHeader)column.Column.Header).Tag is NoteSortField
                                        ? (NoteSortField)((GridViewColumnHeader)column.Column.Header).Tag
                                        : NoteSortField.NOTE_CREATED;

                    // Clicking the current sort column flips LastSortOrder, and clicking another
                    // column sets it to true, which SetSortIndicator draws as descending. For
                    // example, two clicks on one new header give true, then false.
                    NoteContainerController.LastSortOrder = NoteContainerController.LastSortField == sortField ? !NoteContainerController.LastSortOrder : true;
                    // Stored after the comparison above, because the toggle needs the previous
                    // field.
                    NoteContainerController.LastSortField = sortField;

                    // The re-sort is requested first; the arrow is then placed from the updated
                    // static sort state.
                    if (ShouldSortNotes != null)
                    {
                        ShouldSortNotes();
                    }
                    SetSortIndicator(column);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // Runs even on early return or error, so a stale down position cannot pair with a
                // later button up.
                _lButtonClickPosition = NullPoint;
            }
        }

        void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _lButtonClickPosition = e.GetPosition(ListView);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// On a real size change it resizes the list first. In grid view it then places the sort
        /// arrow if none is shown yet. Outside grid view it applies grouping when grouping is on
        /// but the view has none, for example after a new data source created a fresh view.
        /// </summary>
        void NoteContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize != e.PreviousSize)
                {
                    ChangeSize(e.NewSize.Height, e.NewSize.Width);
                    if (Controller.SelectedViewType == NotesViewType.Grid && _curAdorner == null)
                    {
                        AutoSetSortIndicator();
                    }
                    if (Controller.SelectedViewType != NotesViewType.Grid && NoteContainerController.ShowInGroups && (View != null && View.GroupDescriptions.Count == 0))
                    {
                        SetGrouping();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Regroups by the stored sort field and scrolls back to the selected note only when
        /// grouping was switched on or off.
        /// </summary>
        public void SetGrouping()
        {
            if (SetGrouping(NoteContainerController.LastSortField, NoteContainerController.ShowInGroups) == true)
            {
                ScrollToNote(SelectedItem);
            }
        }

        /// <summary>
        /// Drops all grouping from the current view. The static ShowInGroups flag is left as is, so
        /// the next size change outside grid view can regroup.
        /// </summary>
        public void ResetGroups()
        {
            var view = View;
            if (view == null)
            {
                return;
            }
            view.GroupDescriptions.Clear();
        }
        #endregion

        /// <summary>
        /// A ListViewItem takes focus itself; any other element passes focus to its templated
        /// parent, and an element with no such parent is left alone.
        /// </summary>
        private static void FocusElement(FrameworkElement element)
        {
            if (element is ListViewItem)
            {
                element.Focus();
                return;
            }
            var templateParent = element.TemplatedParent as FrameworkElement;
            if (templateParent != null)
            {
                templateParent.Focus();
            }
        }

        /// <summary>
        /// When something is dropped onto a note's element, that note's item receives focus; the
        /// drop event is not marked handled.
        /// </summary>
        static void lstNotes_PreviewDrop(object sender, DragEventArgs e)
        {
            var original = e.OriginalSource as FrameworkElement;
            if (original != null) if (original.DataContext is Note) FocusElement(original);
        }

        void CustomView_MouseEnter(object sender, MouseEventArgs e)
        {
            if (ItemMouseEnter != null)
                FireItemMouseEvent(e, ItemMouseEnter);
        }
        void CustomView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ItemMouseLeave != null)
                FireItemMouseEvent(e, ItemMouseLeave);
        }
        #endregion

        #region overrides
        /// <summary>
        /// Sizes the list to what is left of the control: outside grid view the sort header's
        /// height is subtracted, in thumbnail view the zoom slider's as well, and the result is
        /// clamped at 0. For example, a height of 500 with a 30 header and a 20 slider gives 450 in
        /// thumbnail view, 470 in other non-grid views and 500 in grid view.
        /// </summary>
        public void ChangeSize(double newHeight, double newWidth)
        {
            try
            {
                var beginningHeight = ListView.ActualHeight;
                var heightWithoutHeader = newHeight - (Controller.SelectedViewType != NotesViewType.Grid ? SortHeader.ActualHeight : 0);
                var listHeight = heightWithoutHeader - (Controller.SelectedViewType == NotesViewType.Thumbnail ? slZoom.ActualHeight : 0);
                ListView.Height = listHeight < 0 ? 0 : listHeight;
                // The thumbnail panel recomputes its horizontal scroll whenever the new width
                // differs from the list's current width.
                if (Controller.SelectedViewType == NotesViewType.Thumbnail && ListView.ActualWidth != newWidth && Panel != null)
                {
                    Panel.SetHorizontalScroll();
                }
                if (Controller.SelectedViewType == NotesViewType.Grid && beginningHeight != newHeight)
                {
                    ScrollToNote(SelectedItem);
                }
                // A list that had no height before and now has width is being shown for the first
                // time, so layout is forced to build containers before scrolling to the selection.
                if (beginningHeight == 0 && newWidth != 0)
                {
                    UpdateLayout();
                    ScrollToSelectedNote();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion

        #region grid and thumbnail

        /// <summary>
        /// Releases view-specific state: it empties the panel's realized items by passing an empty
        /// visible set, drops the cached panel and removes the sort arrow from the header it was
        /// drawn on.
        /// </summary>
        public void ClearViewSpecificData()
        {
            if (_panel != null)
            {
                _panel.CleanUpItems(new CustomWrapPanel.VisibleItems());
                _panel = null;
            }

            if (_curSortCol != null && _curAdorner != null && AdornerLayer.GetAdornerLayer(_curSortCol) != null)
            {
                AdornerLayer.GetAdornerLayer(_curSortCol).Remove(_curAdorner);
            }
            _curSortCol = null;
            _curAdorner = null;
        }

        public void ScrollToSelectedNote()
        {
            ScrollToNote(ListView.SelectedItem as Note);
        }

        /// <summary>
        /// The static flag must be set before SetGrouping, which reads it; the saved setting is
        /// written last.
        /// </summary>
        private void sortHeader_ShowInTheGroupsChanged(bool obj)
        {
            try
            {
                NoteContainerController.ShowInGroups = obj;
                SetGrouping();
                ApplicationContext.ViewShowInGroups = NoteContainerController.ShowInGroups;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns -1 when the note is not among the list's items.
        /// </summary>
        public int IndexOf(Note note)
        {
            return ListView.Items.IndexOf(note);
        }

        /// <summary>
        /// Note waiting for its item container; ItemContainerGenerator_StatusChanged consumes it
        /// and sets it back to null.
        /// </summary>
        private Note _noteToHighlight;
        /// <summary>
        /// With a thumbnail panel, the panel scrolls itself, and when the note has no container yet
        /// a generator status handler is attached so the scroll is repeated once containers exist.
        /// Without a panel, the ListView scrolls, and the retry is armed only when not even the
        /// first container exists. Null notes are ignored.
        /// </summary>
        public void ScrollToNote(Note note)
        {
            if (note != null)
            {
                if (Panel != null)
                {
                    if (Panel.ItemsControl.ItemContainerGenerator.ContainerFromItem(note) == null)
                    {
                        _noteToHighlight = note;
                        // Removing before adding keeps at most one subscription from this control,
                        // even when ScrollToNote is called repeatedly.
                        Panel.ItemsControl.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                        Panel.ItemsControl.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                        Panel.ScrollToNote(note);
                    }
                    else
                    {
                        Panel.ScrollToNote(note);
                    }
                    return;
                }
                ListView.ScrollIntoView(note);
                if (ListView.ItemContainerGenerator.ContainerFromIndex(0) == null)
                {
                    _noteToHighlight = note;
                    ListView.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    ListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                }
            }
        }

        /// <summary>
        /// Waits for ContainersGenerated and detaches itself, so it runs once per arming. The
        /// scroll is queued on the dispatcher, so it runs after the current generation step rather
        /// than inside it.
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                var sendingGenerator = (ItemContainerGenerator)sender;
                if (sendingGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    sendingGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    if (_noteToHighlight != null)
                    {
                        if (Panel != null)
                        {
                            Action<Note> a = Panel.ScrollToNote;
                            this.Dispatcher.BeginInvoke(a, _noteToHighlight);
                        }
                        else
                        {
                            Action<object> a = ListView.ScrollIntoView;
                            this.Dispatcher.BeginInvoke(a, _noteToHighlight);
                        }
                        _noteToHighlight = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Refresh makes the view apply its sorting and grouping again to the current notes.
        /// </summary>
        public void RefreshView()
        {
            if (View != null)
            {
                Logger.Instance.Info("NoteContainer -refreshing the view");
                View.Refresh();
            }
        }

        /// <summary>
        /// Non-Note selections are skipped; on any error the error is logged and null is returned
        /// instead of a list.
        /// </summary>
        public List<Note> GetSelectedNotes()
        {
            try
            {
                return ListView.SelectedItems.OfType<Note>().ToList();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Forwards mouse moves to ItemMouseMove only while DragNote is set, that is, between
        /// pressing the left button over a note and releasing it.
        /// </summary>
        private void Item_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ItemMouseMove != null && DragNote != null)
            {
                ItemMouseMove(sender, e);
            }
        }

        /// <summary>
        /// The note pressed on with the left button, or null; List_OnPreviewMouseLeftButtonDown
        /// sets it and List_OnPreviewMouseLeftButtonUp clears it.
        /// </summary>
        public Note DragNote { get; internal set; }

        /// <summary>
        /// Records the note under the pointer at button down, using the DataContext of the element
        /// hit; pressing anywhere else leaves DragNote null.
        /// </summary>
        private void List_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragNote = null;
                if (e.OriginalSource is FrameworkElement)
                {
                    var fe = (FrameworkElement)e.OriginalSource;
                    if (fe.DataContext is Note)
                    {
                        DragNote = (Note)fe.DataContext;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void List_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DragNote = null;
        }

        #endregion

        #region grid

        public event MouseEventHandler ItemMouseMove;
        public event MouseEventHandler ItemMouseEnter;
        public event MouseEventHandler ItemMouseLeave;
        /// <summary>
        /// Raised after the static sort field or order in NoteContainerController changes, so a
        /// handler can re-sort from that state.
        /// </summary>
        public event Action ShouldSortNotes;

        /// <summary>
        /// Opens the grid's column header context menu whenever one is set, wherever the header was
        /// clicked.
        /// </summary>
        private void OpenContextMenuOfGridHeader(object sender, MouseButtonEventArgs e)
        {
            if (Grid != null && Grid.ColumnHeaderContextMenu != null)
            {
                Grid.ColumnHeaderContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Null whenever ListView.View is not a GridView.
        /// </summary>
        public System.Windows.Controls.GridView Grid
        {
            get { return ListView.View as System.Windows.Controls.GridView; }
        }

        /// <summary>
        /// Puts the sort arrow on the column whose header Tag text equals the stored sort field's
        /// name. Nothing happens outside grid view, or when no visible column matches, for example
        /// because that column is hidden.
        /// </summary>
        private void AutoSetSortIndicator()
        {
            try
            {
                if (Grid != null)
                {
                    var sortCol = Grid.Columns.FirstOrDefault(c => ((GridViewColumnHeader)c.Header).Tag.ToString() == NoteContainerController.LastSortField.ToString());
                    if (sortCol != null)
                    {
                        SetSortIndicator((GridViewColumnHeader)sortCol.Header);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Removes the old arrow only while its column is still in the grid and has an adorner
        /// layer, then records the new header. A new arrow is drawn only under the same conditions,
        /// with LastSortOrder true drawn as descending and false as ascending.
        /// </summary>
        private void SetSortIndicator(GridViewColumnHeader source)
        {
            try
            {
                if (_curSortCol?.Column != null && Grid.Columns.Contains(_curSortCol.Column) && _curAdorner != null && AdornerLayer.GetAdornerLayer(_curSortCol) != null)
                {
                    AdornerLayer.GetAdornerLayer(_curSortCol).Remove(_curAdorner);
                }
                _curSortCol = source;
                var sortDirection = NoteContainerController.LastSortOrder ? ListSortDirection.Descending : ListSortDirection.Ascending;
                if (_curSortCol.Column != null && Grid.Columns.Contains(_curSortCol.Column) && AdornerLayer.GetAdornerLayer(_curSortCol) != null)
                {
                    _curAdorner = new SortAdorner(_curSortCol, sortDirection);
                    if (_curAdorner != null)
                    {
                        AdornerLayer.GetAdornerLayer(_curSortCol).Add(_curAdorner);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        #endregion
        #region variables

        #region header context menu
        /// <summary>
        /// Column chooser handler. A checked item looks its column up in Controller.Columns,
        /// because a hidden column is not in the grid; an unchecked item looks it up among the
        /// grid's visible columns.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (MenuItem)e.OriginalSource;
                var col = item.IsChecked ? Controller.Columns.FirstOrDefault(c => ((GridViewColumnHeader)c.Header).Tag.ToString() == item.Tag.ToString())
                                         : Grid.Columns.FirstOrDefault(c => ((GridViewColumnHeader)c.Header).Tag.ToString() == item.Tag.ToString());
                if (col == null)
                {
                    return;
                }
                if (item.IsChecked)
                {
                    if (!Grid.Columns.Contains(col))
                    {
                        // A re-shown column keeps its last width but is widened to fit its header:
                        // text width plus 50, and at least MinColumnWidth. For example, a title 30
                        // wide gives 80, so a column 60 wide is set to 80.
                        col.Width = col.ActualWidth;
                        var colheader = ((GridViewColumnHeader)col.Header);
                        var tb = new TextBlock();
                        tb.Text = colheader.Content.ToString();
                        var dW = Math.Max(AppCommands.Instance.GetTextWidth(tb.Text, tb) + 50, MinColumnWidth);
                        if (col.ActualWidth < dW)
                        {
                            col.Width = dW;
                        }
                        Grid.Columns.Add(col);
                        // If the re-added column is the sort column, the sort arrow is drawn on it
                        // again.
                        if (_curSortCol.Column != null && _curSortCol.Column == col)
                        {
                            SetSortIndicator(_curSortCol);
                        }
                    }
                }
                else
                {
                    // The last visible column cannot be hidden; its menu item is checked again
                    // instead.
                    if (Grid.Columns.Count > 1)
                    {
                        Grid.Columns.Remove(col);
                    }
                    else
                    {
                        item.IsChecked = true;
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
        /// Any header narrower than MinColumnWidth is widened back to it before the controller's
        /// UnloadColumnWidth runs.
        /// </summary>
        private void ColumnHeader_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var col = ((GridViewColumnHeader)sender).Column;
                if (col.Width < MinColumnWidth)
                {
                    col.Width = MinColumnWidth;
                }
                Controller.UnloadColumnWidth();
            }
            catch (System.Exception ex)
            {
                Evernote.Common.Logging.Logger.Instance.Error(ex);
            }
        }
        #endregion
        #region thumbnail

        /// <summary>
        /// Disables itself first, so each pause in slider changes leads to one AdjustThumbnails
        /// call.
        /// </summary>
        private void _zoomTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _zoomTimer.Enabled = false;
                Controller.AdjustThumbnails();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Any slider change, by the user or by code, switches smart zoom off without saving that
        /// choice and resizes thumbnails at once. It then restarts the debounce, marks the zoom as
        /// custom and saves the value as the zoom factor.
        /// </summary>
        private void slZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                UseSmartZoom(false, false);

                if (Controller != null)
                {
                    Controller.ZoomThumbnails((int)slZoom.Value);
                }

                // Disabling and then enabling restarts the countdown, so changes less than 500 ms
                // apart yield a single AdjustThumbnails call.
                _zoomTimer.Enabled = false;
                _zoomTimer.Enabled = true;

                ZoomProps.CustomZoomSet = true;
                ApplicationContext.ZoomFactor = (int)slZoom.Value;
                ZoomProps.ChangedBySmartZoom = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Clearing CustomZoomSet lets later panel resizes drive smart zoom again; the state is
        /// saved and thumbnails are adjusted at once.
        /// </summary>
        private void cbSmartZoom_Checked(object sender, RoutedEventArgs e)
        {
            ZoomProps.CustomZoomSet = false;
            ZoomProps.AutoZoomEnabled = true;
            UseSmartZoom(true, true);
        }

        /// <summary>
        /// Turns smart zoom off and saves that; no thumbnail adjustment runs here.
        /// </summary>
        private void cbSmartZoom_Unchecked(object sender, RoutedEventArgs e)
        {
            ZoomProps.AutoZoomEnabled = false;
            UseSmartZoom(false, true);
        }

        /// <summary>
        /// saveState is passed straight to the controller; turning smart zoom on also runs
        /// AdjustThumbnails immediately.
        /// </summary>
        public void UseSmartZoom(bool state, bool saveState)
        {
            try
            {
                if (Controller != null)
                {
                    Controller.UseSmartZoom(state, saveState);
                    if (state)
                    {
                        Controller.AdjustThumbnails();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Every resize of the thumbnail panel is marked as a smart zoom change. The first sizing,
        /// where the previous height is 0, and widths not above the slider's minimum are skipped.
        /// Otherwise the slider maximum follows the width, and smart zoom runs only while auto zoom
        /// is on and no custom zoom was chosen.
        /// </summary>
        private void CustomWrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {

                ZoomProps.ChangedBySmartZoom = true;                

                if (e.NewSize.Width > slZoom.Minimum)
                {
                    if (e.PreviousSize.Height != 0) //not initial         
                    {
                        SetZoomSliderMaximum(e.NewSize.Width);

                        if (ZoomProps.AutoZoomEnabled && !ZoomProps.CustomZoomSet)
                        {
                            Controller.AdjustSmartZoom();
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
        /// Caps the slider so the largest thumbnail plus its horizontal margins fits in the panel
        /// width.
        /// </summary>
        public void SetZoomSliderMaximum(double newWidth)
        {
            try
            {
                slZoom.Maximum = newWidth - CustomWrapPanel.HorizontalThumbnailMargins;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private bool _firstLoad = true;

        /// <summary>
        /// When a list-style panel loads, its thumbnails are refreshed and the selected note is
        /// scrolled into view.
        /// </summary>
        private void CustomListPanel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var panel = sender as CustomListPanel;
                if (panel != null)
                {
                    panel.RefreshThumbnails(0, true);
                    OnItemsPanelLoaded();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Drops the cached panel, so Panel searches the visual tree again.
        /// </summary>
        private void CustomListPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _panel = null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Sets up a newly loaded thumbnail panel. It refreshes the panel, attaches the resize and
        /// zoom-request handlers that CustomWrapPanel_Unloaded detaches, and restores the saved
        /// zoom or derives one from the panel. It then adjusts thumbnails, scrolls to the selection
        /// and caps the slider.
        /// </summary>
        private void CustomWrapPanel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CustomWrapPanel panel = (CustomWrapPanel)sender;
                // Read before the slider is set below, because setting it can run
                // slZoom_ValueChanged, which stores a zoom factor.
                bool isFactorStored = ApplicationContext.ZoomFactor != -1;

                if (panel != null)
                {
                    Logger.Instance.Debug(string.Format("CustomWrapPanel Loaded. Once Loaded {0}. Items {1}", panel.OnceLoaded, panel.ItemsControl.Items.Count));
                    panel.OnceLoaded = true;
                    panel.RefreshThumbnails(0, true);
                }

                // _panel is used directly in the else branch below, relying on this Panel access
                // to have filled the cache.
                Panel.SizeChanged += CustomWrapPanel_SizeChanged;
                Panel.ShouldChangeThumbnailsZoom += Panel_ShouldChangeThumbnailsZoom;
                Panel.SmartZoomEnabled = ApplicationContext.UseSmartZoom;

                // With a stored factor, the slider takes it and counts as a custom zoom. Otherwise
                // it starts from the width the panel computes for its thumbnails, recomputed after
                // measuring against this control's size when that width comes out as 50.
                if (isFactorStored)
                {
                    slZoom.Value = ApplicationContext.ZoomFactor;
                    ZoomProps.CustomZoomSet = true;
                }
                else
                {
                    int dWidth = (int)Math.Round(_panel.CalculateThumbnailWidth());
                    if (dWidth == 50)
                    {
                        _panel.Measure(new Size(this.ActualWidth, this.ActualHeight));
                        dWidth = (int)Math.Round(_panel.CalculateThumbnailWidth());
                    }
                    slZoom.Value = dWidth;
                }

                AdjustThumbnailsOnLoad(isFactorStored);

                // Cleared before the scroll, so any later panel load is not treated as the first
                // by AdjustThumbnailsOnLoad.
                _firstLoad = false;
                OnItemsPanelLoaded();

                // A panel with no width yet keeps the current slider maximum;
                // CustomWrapPanel_SizeChanged sets it once the panel is sized.
                if (Panel.ActualWidth != 0)
                {
                    SetZoomSliderMaximum(Panel.ActualWidth);
                }               
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Each unit the panel requests moves the slider by 10 in the opposite direction: 1 lowers
        /// the value by 10, and -2 raises it by 20. The change then goes through
        /// slZoom_ValueChanged like a user move.
        /// </summary>
        private void Panel_ShouldChangeThumbnailsZoom(int obj)
        {
            try
            {
                slZoom.Value -= obj *10;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Detaches what CustomWrapPanel_Loaded attached, so an unloaded panel no longer drives
        /// zoom, and drops the cached panel.
        /// </summary>
        private void CustomWrapPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CustomWrapPanel panel = sender as CustomWrapPanel;
                if (panel != null)
                {
                    Logger.Instance.Debug("CustomWrapPanel Unloaded");
                    panel.SizeChanged -= CustomWrapPanel_SizeChanged;
                    panel.ShouldChangeThumbnailsZoom -= Panel_ShouldChangeThumbnailsZoom;
                    _panel = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Setting the slider during load may already have switched smart zoom off. So when the
        /// saved setting is on, smart zoom is turned back on without saving, except on the first
        /// load with a stored factor. That case, and smart zoom off, go to AdjustThumbnail(0)
        /// instead.
        /// </summary>
        private void AdjustThumbnailsOnLoad(bool zoomStored)
        {
            if (ApplicationContext.UseSmartZoom)
            {
                if (!_firstLoad || !zoomStored)
                {
                    Controller.UseSmartZoom(true, false);
                    return;
                }
            }
            Controller.AdjustThumbnail(0);
        }

        private void OnItemsPanelLoaded()
        {
            ScrollToSelectedNote();
        }
        #endregion
        #region GRID AND THUMBNAIL VIEW
        /// <summary>
        /// Hit-tests the ListView at the pointer, so the handler gets the element under the mouse
        /// rather than the ListView. It fires only when that element's DataContext is a Note, so
        /// entering or leaving over empty space raises nothing.
        /// </summary>
        private void FireItemMouseEvent(MouseEventArgs e, MouseEventHandler handler)
        {
            try
            {
                if (ListView == null)
                {
                    return;
                }
                var hitResult = VisualTreeHelper.HitTest(ListView, e.GetPosition(ListView));
                if (hitResult.VisualHit is FrameworkElement)
                {
                    var originalSource = (FrameworkElement)hitResult.VisualHit;
                    if (originalSource != null
                        && originalSource.DataContext != null
                        && originalSource.DataContext is Note
                        && handler != null)
                    {
                        handler(originalSource, e);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The static sort field is set before sorting and regrouping, because both read it,
        /// GroupConverter included; the saved setting is written last as the enum's integer value.
        /// </summary>
        private void OnSortingCriteriaChanged(NoteSortField changes)
        {
            try
            {
                NoteContainerController.LastSortField = changes;
                if (ShouldSortNotes != null)
                {
                    ShouldSortNotes();
                }
                if (NoteContainerController.ShowInGroups)
                {
                    SetGrouping();
                }
                ApplicationContext.ViewLastSortField = (int)NoteContainerController.LastSortField;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// LastSortOrder takes the flag as given, and SetSortIndicator draws true as descending.
        /// The rest follows the same sort, regroup and save sequence as a field change.
        /// </summary>
        private void OnSortOrderChanged(bool ascending)
        {
            try
            {
                NoteContainerController.LastSortOrder = ascending;
                if (ShouldSortNotes != null)
                {
                    ShouldSortNotes();
                }
                if (NoteContainerController.ShowInGroups)
                {
                    SetGrouping();
                }
                ApplicationContext.ViewSortOrder = NoteContainerController.LastSortOrder;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns true only when grouping is switched on or off, so the caller scrolls to the
        /// selection; for example, turning grouping on while no descriptions exist gives true, but
        /// regrouping by another field gives false. The view's group descriptions are always
        /// cleared and, when grouping is on outside grid view, rebuilt with one description keyed
        /// on the field's note property. Grid view is never grouped.
        /// </summary>
        bool SetGrouping(NoteSortField groupField, bool showInGroups)
        {
            var view = View;
            var needScroll = false;
            if (view == null)
            {
                return needScroll;
            }
            if ((view.GroupDescriptions.Count == 0 && showInGroups) || (view.GroupDescriptions.Count > 0 && showInGroups == false))
            {
                needScroll = true;
            }
            view.GroupDescriptions.Clear();
            if (showInGroups)
            {

                GroupProperties groupProps;

                if (Controller.SelectedViewType != NotesViewType.Grid || !Controller.SelectedViewType.HasValue)
                {
                    // The note's property of the field is the field's first name: the later names
                    // (NOTE_TITLE, ...) are aliases, and ToString may give any of them.
                    string groupProperty = typeof(NoteSortField).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => groupField.Equals(f.GetValue(null))).Name;
                    // Grouping by update time also names DateCreated as a fallback, which
                    // CustomGroupDescription reads for notes whose grouped value is
                    // DateTime.MinValue.
                    if (groupField == NoteSortField.NOTE_UPDATED)
                    {
                        groupProps = new GroupProperties(groupProperty, "DateCreated", new GroupConverter());
                    }
                    else
                    {
                        groupProps = new GroupProperties(groupProperty, null, new GroupConverter());
                        
                    }                    

                    if (groupProps.GroupBy != null)
                    {
                        if (groupProps.Converter != null)
                        {
                            // Group names that differ only in letter case fall into one group.
                            view.GroupDescriptions.Add(new CustomGroupDescription(groupProps.GroupBy, groupProps.GroupByAdditional, groupProps.Converter, StringComparison.OrdinalIgnoreCase));
                        }
                        else
                        {
                            view.GroupDescriptions.Add(new CustomGroupDescription(groupProps.GroupBy));
                        }
                    }
                }
            }
            return needScroll;
        }

        /// <summary>
        /// Detaches this control's MouseMove and Unloaded handlers from an item element when it
        /// unloads, so that element no longer calls into this control.
        /// </summary>
        private void DockPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var panel = (FrameworkElement)sender;
                if (panel != null)
                {
                    panel.MouseMove -= Item_OnMouseMove;
                    panel.Unloaded -= DockPanel_Unloaded;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Holds the property to group by, an optional fallback property and the converter that
        /// turns a value into a group name.
        /// </summary>
        private class GroupProperties
        {
            public string GroupBy { get; private set; }
            public string GroupByAdditional { get; private set; }
            public IValueConverter Converter { get; private set; }

            public GroupProperties(string groupBy, string groupAdditional, IValueConverter converter)
            {
                GroupBy = groupBy;
                Converter = converter;
                GroupByAdditional = groupAdditional;
            }
        }

        /// <summary>
        /// Turns a note property value into a group name according to the stored sort field, not
        /// the property being grouped. Values it has no rule for are returned unchanged and group
        /// by their own value.
        /// </summary>
        private class GroupConverter : IValueConverter
        {
            /// <summary>
            /// Matches one non-word character; word characters include the underscore, which is why
            /// underscores are removed separately.
            /// </summary>
            static readonly Regex regex = new Regex(@"(\W)");

            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                switch (NoteContainerController.LastSortField)
                {
                    case NoteSortField.NOTE_CREATED:				// newest at top, group by creation
                        {
                            return value is DateTime ? GetDateStringRepresentation((DateTime)value) : value;
                        }
                    case NoteSortField.NOTE_UPDATED:				// newest created first, group by updated
                        {
                            // DateTime.MinValue passes through unchanged, so
                            // CustomGroupDescription can detect it and fall back to the creation
                            // date.
                            return value is DateTime && (DateTime)value != DateTime.MinValue ? GetDateStringRepresentation((DateTime)value) : value;
                        }
                    case NoteSortField.NOTE_TITLE:				// title, // group by title first letter A-Z, digits
                        {

                            // The group is the title's first letter in upper case, or one shared
                            // group for digits. Underscores go first, then all non-word characters
                            // unless that would leave nothing. For example, "#42 notes" becomes
                            // "42notes" and lands in the digit group, "!!!" keeps its text and
                            // groups under "!", and "___" becomes empty and groups under its
                            // original value.
                            if (value is string)
                            {
                                string title = ((string)value).Replace("_", string.Empty);
                                if (regex.IsMatch(title))
                                {
                                    string replacedTitle = regex.Replace(title, string.Empty);
                                    if (replacedTitle.Length > 0)
                                        title = replacedTitle;
                                }

                                if (title.Length == 0)
                                {
                                    break;
                                }

                                char firstChar = title[0];
                                if (!char.IsNumber(firstChar))
                                {
                                    return char.ToUpper(firstChar);
                                }

                                return Properties.Resources.Group_DigitTitleValue;
                            }
                            break;
                        }
                    case NoteSortField.NOTE_SOURCE_URL:			// url (note source URL)
                        {
                            // An absolute URL groups by its host name alone, so notes from one
                            // site share a group; empty, relative or unparsable values group by
                            // the raw string.
                            if (value is string)
                            {
                                string url = (string)value;
                                if (!string.IsNullOrEmpty(url))
                                {
                                    Uri uri;
                                    if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                                    {
                                        var grv = uri.GetComponents(UriComponents.Host, UriFormat.Unescaped);
                                        return grv; //group by host name
                                    }
                                }
                            }
                            break;
                        }

                    case NoteSortField.NOTE_CONTENT_LENGTH:		// size
                        {
                            // Groups by whole megabytes, rounded down: 3,500,000 bytes gives 3,
                            // and anything under 1,048,576 gives 0.
                            if (value is uint)
                            {
                                var size = (uint)value; //grouping with 1MB precision
                                return (int)size / 1024 / 1024;
                            }
                            break;
                        }
                    case NoteSortField.NOTE_TYPE:					// type
                        {
                            break;
                        }


                    case NoteSortField.NOTE_ATTACH:    // has attachments
                    case NoteSortField.NOTE_TAG:			// tag(s)
                    case NoteSortField.NOTE_FTX:				// contains full text
                    case NoteSortField.NOTE_REMINDER_TIME:// reminder remind time
                    case NoteSortField.NOTE_REMINDER_TIME_TASK:
                    case NoteSortField.NOTE_REMINDER_ORDER:// reminder order
                    case NoteSortField.NOTE_REMINDER_DONE:
                    case NoteSortField.NOTE_REMINDER_DONE_TIME:
                    case NoteSortField.NOTE_AUTHOR:
                    case NoteSortField.NOTE_RATED:
                    case NoteSortField.NONE:
                    default:
                        break;
                }
                return value;
            }

            /// <summary>
            /// Grouping only converts one way; values are passed back unchanged.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return value;
            }

            /// <summary>
            /// Month name and four-digit year in the application's UI culture, so all notes from
            /// one calendar month share a group.
            /// </summary>
            private static string GetDateStringRepresentation(DateTime time)
            {
                return time.ToString("MMMM yyyy", ApplicationController.Instance.Facade.UiCulture);
            }

            #endregion
        }

        /// <summary>
        /// When the grouped value is DateTime.MinValue and a second property is named, the item is
        /// grouped by that second property instead, run through the same converter.
        /// </summary>
        private class CustomGroupDescription : PropertyGroupDescription
        {
            private readonly string _secondProperty;
            /// <summary>
            /// Looked up from the first item's type and reused for every later item.
            /// </summary>
            private PropertyInfo _propertyInfo;

            public CustomGroupDescription(string propertyName, string secondProperty, IValueConverter converter, StringComparison stringComparison)
                : base(propertyName, converter, stringComparison)
            {
                _secondProperty = secondProperty;
            }
            public CustomGroupDescription(string propertyName)
                : base(propertyName)
            {
            }

            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                object obj = base.GroupNameFromItem(item, level, culture);
                if (obj is DateTime && !string.IsNullOrEmpty(_secondProperty))
                {
                    var dateTime = (DateTime)obj;
                    // Only MinValue triggers the fallback; any other date keeps the name the
                    // converter produced.
                    if (dateTime == DateTime.MinValue)
                    {
                        obj = CustomGroupNameFromItem(item, level, culture);
                    }
                }
                return obj;
            }

            /// <summary>
            /// Reads the second property from the item and converts it, passing the item's type as
            /// target type and the level as parameter; a null item is returned as null.
            /// </summary>
            public object CustomGroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                if (item != null)
                {
                    var currentType = item.GetType();
                    if (_propertyInfo == null)
                    {
                        _propertyInfo = currentType.GetProperty(_secondProperty);
                    }
                    var value = _propertyInfo.GetValue(item, null);
                    if (Converter != null)
                    {
                        return Converter.Convert(value, currentType, level, culture);
                    }
                    return value;
                }
                else
                    return item;
            }
        }

        #endregion
        #region IInOutFocusControl Members

        /// <summary>
        /// Reads as active when the list is active or keyboard focus is in the sort header or in
        /// stack; setting it affects only the list.
        /// </summary>
        public bool IsActive
        {
            get { return ListView.IsActive || SortHeader.IsKeyboardFocusWithin || stack.IsKeyboardFocusWithin; }
            set { ListView.IsActive = value; }
        }

        public InOutFocusControlType ControlType
        {
            get { return InOutFocusControlType.NoteContainer; }
        }

        #endregion
    }
}
