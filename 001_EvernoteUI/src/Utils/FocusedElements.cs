/*
 * Six focusable areas of the UI, from Tape to DrawingMode.
 */
namespace Evernote.UI.Utils
{
    public enum FocusedElements
    {
        Tape,

        SidePanel,

        NoteEditor,

        ScreenCapture,

        SelectionMode,

        DrawingMode
    }
}
