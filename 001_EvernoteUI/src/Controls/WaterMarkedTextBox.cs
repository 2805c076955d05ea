namespace Evernote.UI.Controls
{
    /// <summary>
    /// The editable folder path in the auto-import folder list. As a CustomTextBox it reports
    /// HasText and puts back its earlier text on Escape, which is why the dialog's controller
    /// leaves Escape and Return to it while it has focus.
    /// </summary>
    public class WaterMarkedTextBox : CustomTextBox
    {
    }
}
