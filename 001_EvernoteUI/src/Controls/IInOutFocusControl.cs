/*
 * Contract with a settable IsActive flag and a read-only control type.
 */
namespace Evernote.UI.Controls
{
    public interface IInOutFocusControl
    {
        bool IsActive { get; set; }

        InOutFocusControlType ControlType { get; }
    }
}
