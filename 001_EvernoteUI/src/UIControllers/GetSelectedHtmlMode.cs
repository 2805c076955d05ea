/*
 * Two modes for getting selected HTML, with Default as zero.
 */
namespace Evernote.UI.UIControllers
{
    public enum GetSelectedHtmlMode
    {
        Default,
        Full,
    }
}
