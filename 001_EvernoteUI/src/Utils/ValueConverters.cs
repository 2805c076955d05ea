/*
 * WPF value converters and UI helpers for item lists and tag trees. The converters turn text into
 * doubles, dirty flags into a sync mark, notebook ids, flags and default state into names and
 * images, byte counts into size labels, and tag lists into comma-separated names or a visibility.
 * ItemListUtils is a lazily created single instance that switches inline-edit TextBoxes on and
 * off, finds TreeView containers by Uid and resolves the item under the mouse. MouseClickHelper
 * turns preview press and release events on one element into Click and DoubleClick events,
 * unhooking on Unloaded and hooking again on Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using Evernote.UI.Controllers;
using Evernote.UI.Helper;
using Evernote.Core.Entities;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using Evernote.UI;
using Evernote.UI.Dialogs;
using System.Windows.Input;
using Evernote.Common.Logging;

namespace Evernote.UI.Utils
{
    public class StringToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            double intValue = 0;
            if (
                value != DependencyProperty.UnsetValue
                && value != null
                && Double.TryParse(value.ToString(), out intValue)
            )
            {
                intValue = System.Convert.ToDouble(value);
            }
            return intValue;
        }

        /// <summary>
        /// Parses with the binding's culture and NumberStyles.Any; when parsing fails the result is
        /// 0, because TryParse sets the out value to 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            double intValue;
            Double.TryParse(value.ToString(), NumberStyles.Any, culture, out intValue);
            return intValue;
        }
    }

    public class SyncStatusConverter : IValueConverter
    {
        /// <summary>
        /// true shows a bullet mark and false an empty string; any non-bool value passes through
        /// unchanged, as it does in ConvertBack.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool isDirty = (bool)value;
                return isDirty ? "•" : "";
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }



    public class ItemListUtils
    {
        private static ItemListUtils _instance;
        /// <summary>
        /// Created on first access; the private constructor leaves Instance as the only way to get
        /// one.
        /// </summary>
        public static ItemListUtils Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ItemListUtils();
                }
                return _instance;
            }
        }

        private ItemListUtils()
        {
        }

        /// <summary>
        /// SelectTextBox and DeselectTextBox work as a pair: the first gives the box a border, a
        /// white background and a text cursor, makes it editable, selects all text and focuses it;
        /// the second removes these and makes it read-only again.
        /// </summary>
        public void SelectTextBox(TextBox textBox)
        {
            if (textBox == null)
            {
                return;
            }

            textBox.BorderThickness = new Thickness(1.0);
            textBox.Background = Brushes.White;
            textBox.Cursor = Cursors.IBeam;
            textBox.IsReadOnly = false;
            textBox.SelectAll();
            textBox.Focus();
        }

        public void DeselectTextBox(TextBox textBox)
        {
            if (textBox == null)
            {
                return;
            }

            textBox.BorderThickness = new Thickness(0);
            textBox.Background = Brushes.Transparent;
            textBox.Cursor = Cursors.Arrow;
            textBox.IsReadOnly = true;
        }

        /// <summary>
        /// Tries each top-level item in turn and returns the first container, searched depth-first,
        /// whose item has the same Uid as tag; null when nothing matches.
        /// </summary>
        public TreeViewItem FindContainer<T>(T tag, TreeView treeview) where T : IUidProvider
        {
            TreeViewItem foundedTag = null;
            foreach (T tagItem in treeview.Items)
            {
                foundedTag = GetTagListItem<T>(treeview.ItemContainerGenerator, tagItem, tag);
                if (foundedTag != null)
                {
                    break;
                }
            }

            return foundedTag;
        }

        /// <summary>
        /// Climbs ParentTag links to the root tag, so the result is the top-level container holding
        /// tag's branch, not tag's own container.
        /// </summary>
        public TreeViewItem FindUpperRootTag(Tag tag, TreeView treeView)
        {
            while (tag.ParentTag != null)
            {
                tag = tag.ParentTag;
            }

            return FindContainer<Tag>(tag, treeView); ;
        }

        /// <summary>
        /// ContainerFromItem gives null for items whose container has not been generated, such as
        /// children of a collapsed node, so those branches are not searched. Each level uses its
        /// own item's generator, because nested TreeViewItems generate their own children. Errors
        /// are logged and treated as not found.
        /// </summary>
        private static TreeViewItem GetTagListItem<T>(ItemContainerGenerator generator, T currentTag, T searchedTag) where T : IUidProvider
        {
            try
            {
                if (generator == null || currentTag == null || searchedTag == null)
                {
                    return null;
                }

                TreeViewItem item = (TreeViewItem)generator.ContainerFromItem(currentTag);
                if (item != null)
                {
                    if (currentTag.Uid == searchedTag.Uid)
                    {
                        return item;
                    }

                    foreach (T currentTagItem in item.Items)
                    {
                        TreeViewItem resultItem = GetTagListItem<T>(item.ItemContainerGenerator, currentTagItem, searchedTag);
                        if (resultItem != null)
                        {
                            return resultItem;
                        }
                    }
                }

                //not found
                return null;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Leaves inline edit mode using the first TextBox and TextBlock found under parent: if the
        /// TextBox is editable, its text is reset from the TextBlock, discarding the edit, and the
        /// TextBlock is shown in its place.
        /// </summary>
        public void SetViewItemReadonly(FrameworkElement parent)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }
                TextBox _editText = VisualTreeUtils.FindVisualChild<TextBox>(parent);
                TextBlock _viewText = VisualTreeUtils.FindVisualChild<TextBlock>(parent);

                if (!_editText.IsReadOnly)
                {
                    Instance.DeselectTextBox(_editText);
                    _editText.Text = _viewText.Text;
                    _editText.Visibility = Visibility.Collapsed;
                    _viewText.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


        /// <summary>
        /// Hit-tests at the mouse position and climbs the visual tree toward control.
        /// ItemFromContainer gives UnsetValue for elements that are not control's own containers,
        /// and a nested TreeViewItem then supplies its Header instead. The first match is cast to
        /// T; if the walk reaches control, default(T) is returned.
        /// </summary>
        public T GetElementFromPoint<T>(ItemsControl control)
        {
            IInputElement inputControl = control.InputHitTest(Mouse.GetPosition(control));

            UIElement sender = inputControl as UIElement;

            if (sender != null)
            {
                while (sender != control)
                {
                    object dataContext = control.ItemContainerGenerator.ItemFromContainer(sender);
                    var ds = !dataContext.Equals(DependencyProperty.UnsetValue);
                    if (ds || sender is TreeViewItem)
                    {
                        if (!ds)
                        {
                            dataContext = ((TreeViewItem)sender).Header;
                        }

                        return (T)dataContext;
                    }

                    sender = VisualTreeHelper.GetParent(sender) as UIElement;
                }
            }

            return default(T);
        }

    }

    public class MouseClickHelper
    {
        /// <summary>
        /// Per-instance keys under which the Click and DoubleClick handlers are stored in _events.
        /// </summary>
        private readonly object ClickKey = new object();
        private readonly object DoubleClickKey = new object();

        /// <summary>
        /// _wasMouseDown marks a press seen on this element, and _wasDoubleMouseDown marks the
        /// second press of a double click. Both are cleared on MouseLeave, so a release after
        /// leaving raises nothing.
        /// </summary>
        private bool _wasMouseDown;
        private bool _wasDoubleMouseDown;

        /// <summary>
        /// When false, a ClickCount of 2 counts as a plain press, so each release raises Click.
        /// </summary>
        public bool HandleDoubleClick { get; set; }

        public event MouseButtonEventHandler Click
        {
            add
            {
                _events.AddHandler(ClickKey, value);
            }
            remove
            {
                _events.RemoveHandler(ClickKey, value);
            }
        }

        public event MouseButtonEventHandler DoubleClick
        {
            add
            {
                _events.AddHandler(DoubleClickKey, value);
            }
            remove
            {
                _events.RemoveHandler(DoubleClickKey, value);
            }
        }

        private readonly UIControllers.BaseEventHandlerList _events = new UIControllers.BaseEventHandlerList();

        /// <summary>
        /// Preview events are used so that presses and releases are seen even when a child element
        /// handles them. Only a FrameworkElement gets the unload and reload handling; any other
        /// element stays hooked.
        /// </summary>
        public MouseClickHelper(UIElement control)
        {
            control.MouseLeave += control_MouseLeave;
            control.PreviewMouseDown += control_MouseDown;
            control.PreviewMouseUp += control_MouseUp;

            if (control is FrameworkElement)
            {
                ((FrameworkElement)control).Unloaded += MouseClickHelper_Unloaded;
            }
        }

        /// <summary>
        /// Unhooks everything on unload so the helper does not keep handlers alive, and hooks it
        /// again when the control is loaded again.
        /// </summary>
        void MouseClickHelper_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement control = (FrameworkElement)sender;
                control.Unloaded -= MouseClickHelper_Unloaded;
                control.MouseLeave -= control_MouseLeave;
                control.PreviewMouseDown -= control_MouseDown;
                control.PreviewMouseUp -= control_MouseUp;
                control.Loaded += MouseClickHelper_Loaded;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Reverses the unhooking done on Unloaded and removes itself, so the next unload can
        /// register it again without duplicates.
        /// </summary>
        void MouseClickHelper_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement control = (FrameworkElement)sender;
            control.Loaded -= MouseClickHelper_Loaded;
            control.Unloaded += MouseClickHelper_Unloaded;
            control.MouseLeave += control_MouseLeave;
            control.PreviewMouseDown += control_MouseDown;
            control.PreviewMouseUp += control_MouseUp;
        }

        void control_MouseLeave(object sender, MouseEventArgs e)
        {
            _wasMouseDown = false;
            _wasDoubleMouseDown = false;
        }

        /// <summary>
        /// Example with HandleDoubleClick set: the first press and release raise Click; the second
        /// press has ClickCount 2, so its release raises DoubleClick and returns before the Click
        /// check, giving no second Click.
        /// </summary>
        void control_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_wasDoubleMouseDown && HandleDoubleClick)
            {
                MouseButtonEventHandler handler = (MouseButtonEventHandler)(_events[DoubleClickKey]);
                if (handler != null)
                {
                    handler(sender, e);
                }
                _wasDoubleMouseDown = false;
                return;
            }

            MouseButtonEventHandler clickhandler = (MouseButtonEventHandler)(_events[ClickKey]);
            if (clickhandler != null && _wasMouseDown)
            {
                clickhandler(sender, e);
            }
            _wasMouseDown = false;
        }

        void control_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _wasMouseDown = true;
            if (HandleDoubleClick && e.ClickCount == 2)
            {
                _wasDoubleMouseDown = true;
            }
        }

    }

    public class NGCNotebookConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value must be a StoryObject<int>; its conversion to int gives the id whose
            // notebook name is returned, and any other type makes the cast throw.
            return NotebookController.Instance.GetNotebookName((int)(StoryObject<int>)value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }


    [ValueConversion(typeof(NotebookFlags), typeof(ImageSource))]
    public class NotebookTypeImageConverter : IValueConverter
    {
        /// <summary>
        /// Checks the flags in a fixed order, all, then local, then published, each test needing
        /// every bit of that flag; the first hit wins and anything else gets the synchronized
        /// image. A lookup error is logged and falls back to the all-notebooks image, and null
        /// gives no image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            NotebookFlags nflags = (NotebookFlags)value;

            try
            {
                if ((nflags & NotebookFlags.all) == NotebookFlags.all)
                    return Application.Current.Resources["allNotebooks"];
                else if ((nflags & NotebookFlags.local) == NotebookFlags.local)
                    return Application.Current.Resources["localNotebook"];
                else if ((nflags & NotebookFlags.published) == NotebookFlags.published)
                    return Application.Current.Resources["publishedNotebook"];
                else if (true)
                    return Application.Current.Resources["synchronizedNotebook"];
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return Application.Current.Resources["allNotebooks"];

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(bool?), typeof(ImageSource))]
    public class IsDefaultNotebookImageConverter : IValueConverter
    {
        /// <summary>
        /// Works on the value's text, so true or the string "True" shows the default image; false,
        /// unparsable text, or null, whose ToString throws and is logged, gives no image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                bool isDefault;
                if (bool.TryParse(value.ToString(), out isDefault))
                {
                    if (isDefault)
                        return Application.Current.Resources["defaultNotebook"];
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(uint), typeof(string))]
    public class SizeConvertor : IValueConverter
    {
        /// <summary>
        /// Returned for null and for any value that is neither uint nor int.
        /// </summary>
        private readonly String EmptySize = String.Format(ResultFormat, 0, "b");
        private const String ResultFormat = "{0:.##} {1}";

        /// <summary>
        /// B and KB hold the upper thresholds, 1024 and 1048576, below which a size is shown in
        /// bytes and in kilobytes respectively.
        /// </summary>
        public const int B = 1 << 10;
        public const int KB = 1 << 20;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is uint || value is int)
                {
                    uint byteSize = 0;
                    if (value is uint)
                    {
                        byteSize = (uint)value;
                    }
                    else
                    {
                        int intValue = (int)value; byteSize = (uint)intValue;
                    }

                    String format;
                    double doubleValue = byteSize;

                    // Example: 1536 is at least B but below KB, so it becomes 1536 / 1024 = 1.5
                    // and shows as "1.5 KB"; 3145728 reaches KB and shows as "3 MB".
                    if (byteSize < B) { format = "B"; }
                    else if (byteSize < KB) { doubleValue = ((double)byteSize / B); format = "KB"; }
                    else { doubleValue = (byteSize / (double)(1 << 20)); format = "MB"; }

                    return String.Format(ResultFormat, doubleValue, format);
                }
            }
            return this.EmptySize;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw (new NotImplementedException("")); }
    }

    [ValueConversion(typeof(List<Tag>), typeof(String))]
    public class TagConvertor : IValueConverter
    {
        /// <summary>
        /// Copies the tags before sorting, so the bound collection keeps its order. The result
        /// starts with a space and joins the non-empty names with ", ", then cuts the last two
        /// characters: tags A and B give " A, B".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String _TagNames = String.Empty;
            if (value != null)
            {
                List<Tag> tags = new List<Tag>((IEnumerable<Tag>)value);
              
                tags.Sort(new TagComparer() { NotIncludeUid = true });
                
                if (tags.Count > 0)
                {
                    _TagNames = " ";
                    StringBuilder sb = new StringBuilder();
                    sb.Append(_TagNames);
                    foreach (Tag t in tags)
                    {
                        if (!String.IsNullOrEmpty(t.Name))
                        {
                            sb.Append(t.Name + ", ");

                        }
                    }
                    // When every name is empty the builder holds only the space, length 1, so the
                    // cut length is clamped to 0 and the result is an empty string.
                    return sb.ToString(0, sb.Length - 2 > -1 ? sb.Length - 2 : 0);
                   
                   

                }

            }
            
            return _TagNames;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int megaByte = (int)value;
            return (megaByte << 20);
        }
    }


    [ValueConversion(typeof(List<Tag>), typeof(String))]
    public class TagsConvertor : IMultiValueConverter 
    {
        /// <summary>
        /// values[0] is an edit-mode flag and values[1] the tags; names appear only when the flag
        /// parses as false, otherwise the text is empty. The joining works as in TagConvertor.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isEditMode;
            String _TagNames = String.Empty;

            if (values[0] != null && bool.TryParse(values[0].ToString(), out isEditMode) && !isEditMode && values[1] != null)
            {
                List<Tag> tags = new List<Tag>((IEnumerable<Tag>)values[1]);

                tags.Sort(new TagComparer() { NotIncludeUid = true });

                if (tags.Count > 0)
                {
                    _TagNames = " ";
                    StringBuilder sb = new StringBuilder();
                    sb.Append(_TagNames);
                    foreach (Tag t in tags)
                    {
                        if (!String.IsNullOrEmpty(t.Name))
                        {
                            sb.Append(t.Name + ", ");

                        }
                    }                    
                    return sb.ToString(0, sb.Length - 2 > -1 ? sb.Length - 2 : 0);
                }                
            }
            return _TagNames;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }

    [ValueConversion(typeof(List<Tag>), typeof(String))]
    public class TagVisibleConvertor : IMultiValueConverter
    {
        /// <summary>
        /// Visible only when not editing and the tag list has items; Hidden, unlike Collapsed,
        /// keeps the element's layout space. values[1] must be an ObservableListSource&lt;Tag&gt;,
        /// otherwise the cast throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool isEditMode;
            if (values[0] != null && bool.TryParse(values[0].ToString(), out isEditMode) && !isEditMode
                && values[1] != null && ((ObservableListSource<Tag>)values[1]).Count > 0)
            {
                return Visibility.Visible;
            }
            
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
