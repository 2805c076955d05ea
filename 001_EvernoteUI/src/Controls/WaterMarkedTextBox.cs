namespace Evernote.UI.Controls
{
    /// <summary>
    /// The editable folder path in the auto-import folder list. As a CustomTextBox it reports
    /// HasText and puts back its earlier text on Escape; the dialog's controller tells it from the
    /// other controls by its type.
    /// </summary>
    public class WaterMarkedTextBox : CustomTextBox
    {
    }
}
