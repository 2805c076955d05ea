/*
 * Window for assigning tags, plus two binding converters. IsListConverter maps a View value to
 * true or false by comparing it with the View named in the parameter, and maps back.
 * IntToBoolConverter is true unless the value is an int no greater than MinValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evernote.UI.Controls;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for AssignTagsDialog.xaml
    /// </summary>
    public partial class AssignTagsDialog
    {
        public AssignTagsDialogController Controller { get; private set; }        

        public AssignTagsDialog()
        {
            InitializeComponent();
            new BaseWindowDecorator(this).DecoreateWindow();
            ResizeMode = ResizeMode.CanResizeWithGrip;
            Title = Properties.Resources.AssignTagsDialog_Title;
            Controller = new AssignTagsDialogController( this );
        }       
    }

    public class IsListConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both value and parameter are parsed by name with Enum.Parse, so a parameter that
            // names no View member throws. An unset value, a null value, a non-View value or a
            // null parameter gives true.
            if (value != DependencyProperty.UnsetValue && value != null && value is View && parameter != null)
            {
                View p = (View )System.Enum.Parse(typeof(View), parameter.ToString());
                View v = (View)System.Enum.Parse(typeof(View), value.ToString());
                return v == p;
            }
            return true;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            View p = View.List;
            if (parameter != null)
            {
                p = (View)System.Enum.Parse(typeof(View), parameter.ToString()); 
            }
            // True returns the parameter's View. False returns the View with underlying value 0
            // when the parameter is List, otherwise 1. Example: parameter "List" with false gives
            // (View)0.
            return (View )((bool)value ? (int)p : p == View.List ? 0 : 1);
        }
        #endregion
    }

    public class IntToBoolConverter : IValueConverter
    {
        public int MinValue { get; set; }
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With MinValue 0: 0 gives false, 1 gives true, and null, an unset value or a non-int
            // gives true.
            return value == DependencyProperty.UnsetValue || value == null || !(value is int) || (int)value > MinValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only.
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
