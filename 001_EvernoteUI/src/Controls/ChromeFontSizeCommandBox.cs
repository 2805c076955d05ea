/*
 * A font-size combo box that raises FontSizeChanged when its text settles on a new non-empty
 * value. The check runs on Enter, on losing focus, and on selection changes that leave an item
 * selected. The last reported text is remembered so the same size is not reported twice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evernote.UI.Controls
{
    public class ChromeFontSizeCommandBox : CustomComboBox, IChromeCommandElement
    {
        public string ChromeCoreCommand { get; set; }
        public string ChromeCoreValue
        {
            get { return SelectedItem == null ? null : SelectedItem.ToString(); }
            set { }
        }
        /// <summary>
        /// Set true when Enter commits a value and reset to false whenever the box regains focus.
        /// </summary>
        public bool MayMoveFocus { get; set; }

        private string _oldValue = null;
        public event RoutedEventHandler FontSizeChanged;
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Return)
            {
                MayMoveFocus = true;
                HandleFontSizeChanged();
            }
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            MayMoveFocus = false;
        }
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            HandleFontSizeChanged();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem == null)
            {
                return;
            }
            HandleFontSizeChanged();
        }

        private void HandleFontSizeChanged()
        {
            // E.g. typing 12 and pressing Enter fires once; the following focus loss sees 12 again
            // and stays silent.
            if (!string.IsNullOrEmpty(this.Text) && _oldValue != Text)
            {
                _oldValue = Text;
                if (FontSizeChanged != null)
                {
                    FontSizeChanged(this, null);
                }
            }
        }
    }
}
