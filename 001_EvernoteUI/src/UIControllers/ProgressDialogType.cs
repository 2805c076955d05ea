/*
 * Progress dialog kinds: export, sending email, or common.
 */
namespace Evernote.UI.UIControllers
{
    public enum ProgressDialogType
    {
        Export,

        SendEmail,

        Common,
    }
}
