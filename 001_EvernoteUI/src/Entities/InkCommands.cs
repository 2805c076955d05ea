/*
 * Declares twenty values numbered 0 through 19 in order, with PenWidth1 to PenWidth6 taking values
 * 8 through 13.
 */
namespace Evernote.UI.Entities
{
    public enum InkCommands
    {
        Undo,
        Redo,
        RecoShape,
        UsePen,
        UseBrush,
        UseWhiter,
        UseCutter,
        UseSelector,
        PenWidth1,
        PenWidth2,
        PenWidth3,
        PenWidth4,
        PenWidth5,
        PenWidth6,
        PenColor,
        SelectAll,
        Copy,
        Cut,
        Paste,
        Delete
    }
}
