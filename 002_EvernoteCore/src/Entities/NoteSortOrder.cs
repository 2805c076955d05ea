/*
 * Two note sort orders, by created or updated date, each with an alias.
 */
namespace Evernote.Core.Entities
{
  /// <summary>
  /// Сортировка заметок
  /// </summary>
  public enum NoteSortOrder
  {
    SortByCreated = 0,
    SortByUpdated = 1,

    SortDefault = SortByCreated,
    UpdatedDate = SortByUpdated
  }
}
