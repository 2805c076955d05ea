using System.Collections.Generic;

namespace Evernote.Core.Helpers
{
  /// <summary>
  /// Делегат события, сообщающего что перегруженные методы Add, Remove (simple version) сигнализируют пакетные изменения списка
  /// </summary>
  public delegate void ListItemsChangedEventHandler();

  /// <summary>
  /// Делегат события, сообщающего что перегруженные методы Add, Remove сигнализируют пакетные изменения списка
  /// </summary>
  public delegate void ListItemsChangingEventHandler<T>(ref bool cancel, IEnumerable<T> items);

  /// <summary>
  /// List with batch operations. The Base methods are the paths that bypass the overridden Add and
  /// Remove.
  /// </summary>
  public interface IListHelper<T> : IList<T>
  {
    /// <summary>
    /// Set while bulk-loading, so callers can tell loading from user edits.
    /// </summary>
    bool IsLoading
    {
      get;
      set;
    }

    void AddRange(IEnumerable<T> items);
    bool RemoveRange(IEnumerable<T> items);

    void BaseAdd(T item);
    void BaseAddRange(IEnumerable<T> items);
    bool BaseRemoveRange(IEnumerable<T> items);
    bool BaseRemove(T item);

    /// <summary>
    /// Replaces or merges the list contents with the given items in one batch.
    /// </summary>
    void Update(IEnumerable<T> items);
  }
}
