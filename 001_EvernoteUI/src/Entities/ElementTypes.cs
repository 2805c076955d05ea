/*
 * Declares a single value, Image, which is zero and the default.
 */
namespace Evernote.UI.Entities
{
    public enum ElementTypes
    {
        Image
    }
}
