/*
 * Declares three values; TextAndIcon is an alias equal to IconAndText, zero.
 */
namespace Evernote.UI.Controls
{
    public enum ButtonsTypeEnum
    {
        IconAndText,
        IconOnly,
        TextOnly,
        TextAndIcon = IconAndText
    }
}
