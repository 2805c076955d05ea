/*
 * Declares five values, DropIntoNote through FileRead, numbered zero to four.
 */
namespace Evernote.UI.Controllers
{
    public enum AttachType
    {
        DropIntoNote,
        DropIntoApp,
        PasteIntoNote,
        FileExport,
        FileRead
    }
}
