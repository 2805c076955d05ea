/*
 * Declares four values, None, Running, Failed and Activate, numbered zero to three.
 */
namespace Evernote.UI.Controls
{
    public enum ProcessStatus
    {
        None,
        Running,
        Failed,
        Activate
    }
}
