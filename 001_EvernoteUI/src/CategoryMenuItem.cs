/*
 * Declares nine values, Create through Hide, numbered zero to eight.
 */
namespace Evernote.UI
{
    public enum CategoryMenuItem
    {
        Create,
        Rename,
        Delete,
        Properties,
        Export,
        Publishing,
        Clear,
        Restore,
        Hide
    }
}
