/*
 * Cache categories; the only one, spell-check suggestions, has value 0.
 */
namespace Evernote.Core.Entities
{
  public enum CacheCategory
  {
    SpellCheckSuggestions = 0,
  }
}
