/*
 * Menu item identities from Option to About, numbered zero to seven in declaration order.
 */
namespace Evernote.UI.UIControllers
{
    public enum MenuItemSort
    {
        Option,

        Exit,

        OnlineHelp,

        CheckForUpdates,

        ReleaseNotes,

        ActivityLog,

        TechSupport,

        About
    }
}
