using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Evernote.Core.Helpers
{
  /// <summary>
  /// Интерфейс коллекции
  /// </summary>
  public interface ICustomCollection : ICollection
  {
    /// <summary>
    /// Событие сигнализирующее об изменении структуры коллекции
    /// </summary>
    event Action<IEnumerable, NotifyCollectionChangedAction> ItemCollectionChanged;

    /// <summary>
    /// Вставляет элемент в заданный индекс коллекции
    /// </summary>
    /// <param name="index">индекс</param>
    /// <param name="item">элемент</param>
    void InsertItem(int index, object item);
    /// <summary>
    /// Удаляет элемент из коллекции
    /// </summary>
    /// <param name="item">элемент</param>
    /// <returns>Истина если элемент был успешно удалён</returns>
    bool RemoveItem(object item);
    /// <summary>
    /// Перемещает элемент коллекции на новую позицию
    /// </summary>
    /// <param name="oldIndex">текущая позиция</param>
    /// <param name="newIndex">новая позиция</param>
    void MoveItem(int oldIndex, int newIndex);
    /// <summary>
    /// Сортирует коллекцию с помощью стандартного компаратора
    /// </summary>
    void Sort();
    /// <summary>
    /// Сортирует коллекцию с помощью заданного компаратора
    /// </summary>
    /// <param name="comparer">компаратор</param>
    void Sort(IComparer<object> comparer);
    /// <summary>
    /// Возвращает истину если в коллекции есть указанный элемент
    /// </summary>
    /// <param name="item">указанный элемент</param>
    /// <returns>Истина если в коллекции есть указанный элемент</returns>
    bool ContainsItem(object item);
    /// <summary>
    /// Возвращает указанный элемент коллекции
    /// </summary>
    /// <param name="index">индекс</param>
    /// <returns>Указанный элемент коллекции</returns>
    object GetItem(int index);
    /// <summary>
    /// Возвращает индекс указанного элемента
    /// </summary>
    /// <param name="item">указанный элемент</param>
    /// <returns>Индекс указанного элемента</returns>
    int IndexOfItem(object item);
  }
}
