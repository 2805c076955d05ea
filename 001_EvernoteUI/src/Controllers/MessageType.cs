/*
 * Declares three values, None, Free and Premium, numbered zero to two.
 */
namespace Evernote.UI.Controllers
{
    public enum MessageType
    {
        None,
        Free,
        Premium
    }
}
