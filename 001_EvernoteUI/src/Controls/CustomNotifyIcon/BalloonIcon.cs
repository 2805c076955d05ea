/*
 * Four explicitly numbered values, from None at 0 through Error at 3.
 */
namespace Evernote.UI.Controls.CustomNotifyIcon
{
    public enum BalloonIcon
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
