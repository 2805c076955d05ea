/*
 * Property actions on an item, with None as zero and Refresh as four.
 */
namespace Evernote.UI.UIControllers
{
    public enum PropertyType
    {
        None,
        
        SetExpanded,
        
        SetSelect,
        
        SetFocus,

        Refresh
    }
}
