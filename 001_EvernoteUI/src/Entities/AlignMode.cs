/*
 * Declares four values, Left, Center, Right and Justify, numbered zero to three.
 */
namespace Evernote.UI.Entities
{
    public enum AlignMode
    {
        Left,

        Center,

        Right,

        Justify
    }
}
