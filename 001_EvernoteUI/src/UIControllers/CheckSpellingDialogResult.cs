/*
 * Three outcomes of a spelling-check dialog: replace, ignore or cancel.
 */
namespace Evernote.UI.UIControllers
{
    public enum CheckSpellingDialogResult
    {
        Replace,
        Ignore,
        Cancel
    }
}
