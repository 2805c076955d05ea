/*
 * Selects a note text box: title, author or source URL.
 */
namespace Evernote.UI.UIControllers
{
    public enum TypeTextBox
    {
        Title,

        Author,

        SourceURL
    }
}
