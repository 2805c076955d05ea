/*
 * Contract exposing a single settable boolean HasFocus property.
 */
namespace Evernote.UI.Controls
{
    public interface IFocusablePane
    {
        bool HasFocus { get; set; }
    }
}
