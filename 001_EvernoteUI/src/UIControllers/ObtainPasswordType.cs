/*
 * Three cases that call for a password: sync, email and note history.
 */
namespace Evernote.UI.UIControllers
{
    public enum ObtainPasswordType
    {
        Sync,

        Email,

        NoteHistory
    }
}
