/*
 * A combo box whose command value is always its selected value as text, or null when nothing is
 * selected; assigning the value is ignored.
 */
namespace Evernote.UI.Controls
{
    public class ChromeCommandCombo : CustomComboBox, IChromeCommandElement
    {
        public string ChromeCoreCommand { get; set; }

        public string ChromeCoreValue
        {
            get { return SelectedValue == null ? null : SelectedValue.ToString(); }
            set { }
        }
    }
}
