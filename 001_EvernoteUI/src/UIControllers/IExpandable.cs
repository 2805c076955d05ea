/*
 * Contract for controls with a settable expanded state and a read-only ExpandableControlType.
 */
namespace Evernote.UI.UIControllers
{
    public interface IExpandable
    {
        bool IsExpanded
        {
            get;
            set;
        }

        ExpandableControlType ExpandableType
        {
            get;
        }
    }
}
