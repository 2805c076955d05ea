/*
 * Declares four values, None, Activate, Running and Failed, numbered zero to three.
 */
namespace Evernote.UI.Controls
{
    public enum SyncingStatus
    {
        None,
        Activate,
        Running,
        Failed
    }
}
