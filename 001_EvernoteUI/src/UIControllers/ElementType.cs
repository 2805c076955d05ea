/*
 * Internal element kinds: tag, saved search and note, valued zero to two.
 */
namespace Evernote.UI.UIControllers
{
    enum ElementType
    {
        Tag,

        SavedSearch,

        Note
    }
}
