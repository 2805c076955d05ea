/*
 * Two message box kinds, with General as zero and so the default.
 */
namespace Evernote.UI.Tasks.UI
{
    public enum MessageBoxType
    {
        General,

        QuotaExceeded
    }
}
