namespace Evernote.UI.Controllers
{
    /// <summary>
    /// The native control behind a note editor: ChromeWrapper for text notes, InkWrapper for ink
    /// notes. INoteContentEditor.Tag returns it, and a note update carries the wrapper it came
    /// from, so a view can tell its own edits from changes made elsewhere.
    /// </summary>
    public interface IBrowserWrapper
    {
    }
}
