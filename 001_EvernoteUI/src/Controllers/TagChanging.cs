/*
 * Declares three values, Add, AddRemove and Remove, numbered zero to two.
 */
namespace Evernote.UI.Controllers
{
    public enum TagChanging
    {
        Add,
        AddRemove,
        Remove
    }
}
