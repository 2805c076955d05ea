/*
 * Scrollbar visibility modes; ScrollbarAuto is zero and therefore the default.
 */
namespace Evernote.UI.UIControllers
{
    public enum ScrollbarMode
    {
        ScrollbarAuto,
        ScrollbarAlwaysOff,
        ScrollbarAlwaysOn
    }
}
