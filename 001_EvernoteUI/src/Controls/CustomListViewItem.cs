/*
 * Item container that forwards drag enter and leave to the nearest CustomListView ancestor and
 * replaces part of the default left-click selection. A plain click on a note that is already one
 * of several selected notes leaves the selection untouched on mouse down and narrows it to that
 * note on mouse up. A Shift-click selects the range between a remembered anchor position and the
 * clicked position, both taken from the parent CustomWrapPanel's item matrix. The anchor is set by
 * non-Shift clicks and when the selected item's container loads. The anchor and the deferred note
 * are static, so all items of all lists share them.
 */
using System.Windows.Controls;
using System.Windows;
using Evernote.Core.Entities;
using System.Windows.Media;
using Evernote.UI.Utils;
using System.Collections.Generic;
using System;
using System.Linq;
using Evernote.Common.Logging;
using System.Windows.Input;

namespace Evernote.UI.Controls
{
    class CustomListViewItem : ListViewItem
    {
        /// <summary>
        /// Reset on every mouse down and set only for a plain click on a member of a
        /// multi-selection; a later mouse up on any item narrows the selection to it.
        /// </summary>
        private static object _theOnlyNoteToKeepOnMouseUp;
        /// <summary>
        /// Position of the range anchor in the wrap panel matrix, or -1 when none has been
        /// recorded. Shift-clicks read it without changing it, so repeated Shift-clicks all extend
        /// from the same anchor.
        /// </summary>
        private static int selectedIndex = -1;

        public static readonly DependencyProperty NotBaseTextForegroundProperty = DependencyProperty.Register("NotBaseTextForeground", typeof(SolidColorBrush), typeof(CustomListViewItem));
        public SolidColorBrush NotBaseTextForeground
        {
            get { return (SolidColorBrush)GetValue(NotBaseTextForegroundProperty); }
            set { SetValue(NotBaseTextForegroundProperty, value); }
        }

        public static readonly DependencyProperty HeaderTextForegroundProperty = DependencyProperty.Register("HeaderTextForeground", typeof(SolidColorBrush), typeof(CustomListViewItem));
        public SolidColorBrush HeaderTextForeground
        {
            get { return (SolidColorBrush)GetValue(HeaderTextForegroundProperty); }
            set { SetValue(HeaderTextForegroundProperty, value); }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            CustomListView lv = VisualTreeUtils.GetParent<CustomListView>(this);
            if (lv != null)
            {
                lv.OnDragEnterItem(this, e);
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            CustomListView lv = VisualTreeUtils.GetParent<CustomListView>(this);
            if (lv != null)
            {
                lv.OnDragLeaveItem(this, e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Built at most once per click by EnsureMatrix and disposed in the finally block.
            CustomWrapPanel.WrapItemsMatrix matrix = null;
            try
            {
                _theOnlyNoteToKeepOnMouseUp = null;
                CustomWrapPanel parentPanel = VisualTreeUtils.GetParent<CustomWrapPanel>(this);
                // Inside a CustomWrapPanel the owning list comes from the panel's ListView
                // property; otherwise it is the nearest ListView ancestor.
                ListView parent = parentPanel != null ? parentPanel.ListView : VisualTreeUtils.GetParent<ListView>(this);
                CustomListView customListView = parent as CustomListView;
                if (parent != null)
                {
                    // Snapshot of the selection, taken before the base handler can change it.
                    NoteSource selectedNotesUids = new NoteSource(parent.SelectedItems.OfType<Note>().ToList());
                    List<int> oldSelectedIndexes = new List<int>();
                    // True only when more than one note is selected and this item's note is among
                    // them, matched by Uid; a single selected note gives false.
                    bool oldSelectionContainsMe = selectedNotesUids.Count > 1 && DataContext is Note && selectedNotesUids.Contains(((Note)DataContext).Uid);
                    // True only when neither Ctrl nor Shift is held.
                    bool controlIsNotDown = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift;
                    // Plain click inside a multi-selection: the base handler is skipped so the
                    // existing selection survives mouse down, and OnMouseLeftButtonUp then reduces
                    // it to this note.
                    if (oldSelectionContainsMe && controlIsNotDown)
                    {
                        _theOnlyNoteToKeepOnMouseUp = DataContext;
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                    {
                        if (parentPanel != null)
                        {
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
                            {
                                EnsureMatrix(parentPanel, ref matrix);
                                selectedIndex = GetNoteMatrixIndex(matrix);
                            }
                            if (oldSelectionContainsMe)
                            {
                                if (controlIsNotDown)
                                {
                                    EnsureMatrix(parentPanel, ref matrix);
                                    oldSelectedIndexes.AddRange(selectedNotesUids.NoteListReadOnly.Select((item) => GetNoteMatrixIndex(matrix, item)));
                                }
                            }
                        }
                        FireMouseLeftButtonDown(e);
                    }
                    else
                    {
                        if (parentPanel != null)
                        {
                            // With no anchor (-1), a Shift-click changes nothing, because the base
                            // handler is not called on this path.
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && selectedIndex != -1)
                            {
                                EnsureMatrix(parentPanel, ref matrix);
                                int itemIndex = GetNoteMatrixIndex(matrix);
                                int min = Math.Min(selectedIndex, itemIndex);
                                int max = Math.Max(selectedIndex, itemIndex);
                                // Example: anchor 3 and a click at 7 give 3 to 7; with anchor 9 in
                                // a list now holding 6 items, max is clamped to 5. Matrix
                                // positions are used directly as positions in parent.Items.
                                max = Math.Min(max, parent.Items.Count - 1);

                                if (customListView == null)
                                {
                                    parent.SelectedItems.Clear();
                                    for (int i = min; i <= max; i++)
                                    {
                                        object o = parent.Items.GetItemAt(i);
                                        if (o is Note)
                                        {
                                            parent.SelectedItems.Add(o);
                                        }
                                    }
                                }
                                else
                                {
                                    // A CustomListView applies the range in one batch through
                                    // SelectOnlySpecificNotes; other lists get a plain
                                    // clear-and-add.
                                    customListView.SelectOnlySpecificNotes(min, max);
                                }
                            }
                        }
                        else
                        {
                            // Without a wrap panel the base handler runs, and the previously
                            // selected notes are added back afterwards by their Items positions.
                            // The earlier selection is kept alongside whatever the base handler
                            // selected.
                            oldSelectedIndexes.AddRange(selectedNotesUids.NoteListReadOnly.Select((item) => parent.Items.IndexOf(item)));
                            FireMouseLeftButtonDown(e);

                            foreach (int index in oldSelectedIndexes)
                            {
                                parent.SelectedItems.Add(parent.Items[index]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // Disposal has its own try, so a failure there is logged instead of escaping the
                // handler.
                try
                {
                    if (matrix != null)
                    {
                        matrix.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Completes the deferred plain click: if mouse down stored a note, the selection becomes
        /// exactly that note before the base handler runs.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                ListView listView = VisualTreeUtils.GetParent<ListView>(this);
                CustomListView customListView = listView as CustomListView;
                if (listView != null && _theOnlyNoteToKeepOnMouseUp != null)
                {
                    if (customListView != null)
                    {
                        customListView.SelectOnlySpecificNote(_theOnlyNoteToKeepOnMouseUp as Note);
                    }
                    else
                    {
                        listView.SelectedItems.Clear();
                        listView.SelectedItems.Add(_theOnlyNoteToKeepOnMouseUp);
                    }
                }
                base.OnMouseLeftButtonUp(e);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Runs the base ListViewItem click handling. InvalidOperationException is swallowed; other
        /// exceptions reach the caller's catch and are logged.
        /// </summary>
        private void FireMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Creates the matrix only while the ref is still null, so one instance serves a whole
        /// handler; the caller disposes it.
        /// </summary>
        private void EnsureMatrix(CustomWrapPanel panel, ref CustomWrapPanel.WrapItemsMatrix matrix)
        {
            if (matrix == null)
            {
                matrix = panel.GetMatrix(-1);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {

            base.OnInitialized(e);
            // Subscribed here and removed by the handler on its first run, so each container
            // records the anchor at most once.
            this.Loaded += new RoutedEventHandler(CustomListViewItem_Loaded);
        }

        void CustomListViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Loaded -= new RoutedEventHandler(CustomListViewItem_Loaded);
                ListView parent = VisualTreeUtils.GetParent<ListView>(this);
                // Only the container showing the list's SelectedItem records its matrix position
                // as the anchor, so a Shift-click works before any click has set one.
                if (parent != null && DataContext == parent.SelectedItem)
                {
                    CustomWrapPanel parentPanel = VisualTreeUtils.GetParent<CustomWrapPanel>(this);
                    if (parentPanel != null)
                    {
                        CustomWrapPanel.WrapItemsMatrix matrix = null;
                        EnsureMatrix(parentPanel, ref matrix);
                        if (matrix != null)
                        {
                            selectedIndex = GetNoteMatrixIndex(matrix);
                            matrix.Dispose();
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
        /// Matrix position of this item's note, or -1 when DataContext is not a Note or the matrix
        /// has no entry for it.
        /// </summary>
        private int GetNoteMatrixIndex(CustomWrapPanel.WrapItemsMatrix matrix)
        {
            var wrapItem = matrix.FindItem(DataContext as Note);
            if (wrapItem != null)
            {
                return wrapItem.Index;
            }
            return -1;
        }

        /// <summary>
        /// Same lookup for any object; used to map the earlier selection to matrix positions.
        /// </summary>
        private int GetNoteMatrixIndex(CustomWrapPanel.WrapItemsMatrix matrix, object dataContext)
        {
            var wrapItem = matrix.FindItem(dataContext as Note);
            if (wrapItem != null)
            {
                return wrapItem.Index;
            }
            return -1;
        }
    }
}
