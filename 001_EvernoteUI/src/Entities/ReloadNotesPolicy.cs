/*
 * Two reload choices; ReloadNotes is an alias equal to Reload, which is zero.
 */
namespace Evernote.UI.Entities
{
    public enum ReloadNotesPolicy
    {
        Reload,

        NotReload,
        ReloadNotes = Reload
    }
}
