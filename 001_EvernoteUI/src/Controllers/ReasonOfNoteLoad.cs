/*
 * Declares two values: Regular, the default zero, and Sync, one.
 */
namespace Evernote.UI.Controllers
{
    public enum ReasonOfNoteLoad
    {
        Regular,
        Sync
    }
}
