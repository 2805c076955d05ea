/*
 * Extends the WPF ListView so its containers are CustomListViewItem instances, which report drag
 * enter and leave back through this list's DragEnterItem and DragLeaveItem events. Selection can
 * be replaced with an exact set of notes, through the Selector's non-public selection changer
 * reached by reflection when it is available, otherwise by editing SelectedItems directly. Setting
 * IsActive to true queues keyboard focus onto the selected item's container at idle priority. If
 * that container does not exist yet, focusing waits for the container generator to finish, and
 * setting IsActive to false suppresses a queued attempt.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using Evernote.Core.Entities;
using System.Windows;
using System.Windows.Threading;
using Evernote.UI.Utils;
using Evernote.Core.Helpers;
using Evernote.Common.Logging;
using System.Reflection;

namespace Evernote.UI.Controls
{
    public class CustomListView : ListView, IInOutFocusControl
    {
        public static readonly DependencyProperty AllowDropItemProperty = DependencyProperty.Register("AllowDropItem", typeof(bool), typeof(CustomListView), new PropertyMetadata(true));

        /// <summary>
        /// Set by assigning IsActive; true makes the next SetFocus skip focusing. It is cleared
        /// when the list gets focus and at the end of every SetFocus run, so it suppresses at most
        /// one attempt.
        /// </summary>
        private bool _disableFocusing;
        public event DragEventHandler DragEnterItem;
        public event DragEventHandler DragLeaveItem;
        private SelectionChangerWrapper _selectionChangerWrapper;
        /// <summary>
        /// Resolved lazily by reading the non-public SelectionChange property through reflection,
        /// then cached; if the property is not found, null is returned and the lookup is repeated
        /// on the next read.
        /// </summary>
        public SelectionChangerWrapper SelectionChanger
        {
            get
            {
                if (_selectionChangerWrapper == null)
                {
                    PropertyInfo info = GetType().GetProperty("SelectionChange", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (info != null)
                    {
                        object instance = info.GetValue(this, null);
                        _selectionChangerWrapper = new SelectionChangerWrapper(instance);
                    }
                }
                return _selectionChangerWrapper;
            }
        }

        public void SelectOnlySpecificNote(Note note)
        {
            SelectOnlySpecificNotes(new List<Note>() {note});
        }

        public void SelectOnlySpecificNotes(List<Note> notes)
        {
            // All unselects and selects go between one Begin and End on the changer so they are
            // applied together; End sits in finally so the changer is not left open if a call
            // throws.
            if (SelectionChanger != null)
            {
                try
                {
                    _selectionChangerWrapper.Begin();
                    _selectionChangerWrapper.CleanupDeferSelection();
                    foreach (object o in SelectedItems)
                    {
                        _selectionChangerWrapper.Unselect(o);
                    }
                    // A null list leaves the selection empty.
                    if (notes != null)
                    {
                        foreach (Note n in notes)
                        {
                            _selectionChangerWrapper.Select(n, true);
                        }
                    }
                }
                finally
                {
                    _selectionChangerWrapper.End();
                }
            }
            else
            {
                SelectedItems.Clear();
                if (notes != null)
                {
                    foreach (Note n in notes)
                    {
                        SelectedItems.Add(n);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the notes in an inclusive range of Items positions, skipping non-Note items; for
        /// 2 and 4 it takes items 2, 3 and 4. Both bounds must be valid positions in Items, which
        /// is why CustomListViewItem clamps the upper bound before calling this.
        /// </summary>
        public void SelectOnlySpecificNotes(int startIndex, int endIndex)
        {
            List<Note> notes = new List<Note>();
            for (int i = startIndex; i <= endIndex; i++)
            {
                object o = Items.GetItemAt(i);
                if (o is Note)
                {
                    notes.Add((Note)o);
                }
            }
            SelectOnlySpecificNotes(notes);
        }

        public bool AllowDropItem
        {
            get { return (bool)GetValue(AllowDropItemProperty); }
            set { SetValue(AllowDropItemProperty, value); }
        }

        public bool IsActive
        {
            // Active while keyboard focus is inside the list or the Selector reports its selection
            // as active.
            get { return IsKeyboardFocusWithin || (bool)GetValue(Selector.IsSelectionActiveProperty); }
            set
            {
                _disableFocusing = !value;
                if (value)
                {
                    // ApplicationIdle priority runs SetFocus only after higher-priority dispatcher
                    // work, such as pending layout and input, has been processed.
                    SafelyInvoker.BeginInvoke(Dispatcher, new Action(SetFocus), DispatcherPriority.ApplicationIdle);
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            try
            {
                base.OnGotFocus(e);
                _disableFocusing = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Focuses the selected item's container only when there is a selection, focusing is not
        /// disabled and the main window is active. The cast relies on GetContainerForItemOverride
        /// producing CustomListViewItem containers.
        /// </summary>
        private void SetFocus()
        {
            try
            {
                if (SelectedItem != null && !_disableFocusing && Application.Current.MainWindow.IsActive)
                {
                    CustomListViewItem item = (CustomListViewItem)ItemContainerGenerator.ContainerFromItem(SelectedItem);
                    if (item != null)
                    {
                        item.Focus();
                    }
                    else
                    {
                        // Removing before adding keeps a single subscription when SetFocus runs
                        // repeatedly before the containers are generated.
                        ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                        ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                _disableFocusing = false;
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                // Other generator states are ignored. The handler unsubscribes on the first
                // ContainersGenerated, so if the selected item still has no container, focusing is
                // given up.
                if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                    if (SelectedItem != null)
                    {
                        CustomListViewItem item = (CustomListViewItem)ItemContainerGenerator.ContainerFromItem(SelectedItem);
                        if (item != null)
                        {
                            SafelyInvoker.BeginInvoke(Dispatcher, new Action<CustomListViewItem>(FocusItem), item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void FocusItem(CustomListViewItem item)
        {
            try
            {
                if (item != null)
                {
                    item.Focus();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomListViewItem();
        }

        /// <summary>
        /// Called by a CustomListViewItem from its OnDragEnter, with the item as sender.
        /// </summary>
        internal void OnDragEnterItem(object sender, DragEventArgs e)
        {
            if (DragEnterItem != null)
            {
                DragEnterItem(sender, e);
            }
        }

        internal void OnDragLeaveItem(object sender, DragEventArgs e)
        {
            if (DragLeaveItem != null)
            {
                DragLeaveItem(sender, e);
            }
        }

        public InOutFocusControlType ControlType
        {
            get { return InOutFocusControlType.CustomListView; }
        }
    }
}
