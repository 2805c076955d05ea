/*
 * Callback for a failed resource update; it takes the arguments of
 * ExtEditorResourceUpdateFailedEventHandler without its control pointer.
 */
namespace Evernote.Core.Managers
{
    public delegate void UpdateResourceFailedEventHandler(int uid, int index, string pszFilaName, int cbFileSize);
}
