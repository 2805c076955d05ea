/*
 * Contract for adding plain or tokenised text and choosing any-or-all matching.
 */
namespace Evernote.UI.Entities
{
    public interface IQueryDefinitionBuilder
    {
        void AddText(string text);
        void AddToken(string text, QueryToken token);
        void SetAnyOrAll(bool any);
    }
}
