using System;

namespace Evernote.Core.Entities
{
  /// <summary>
  /// Интерфейс для копирования объекта
  /// </summary>
  public interface IClonable
  {
    /// <summary>
    /// Копирует значения из текущего объекта в <paramref name="destination">объект назначения</paramref> 
    /// </summary>
    /// <param name="destination">объект назначения</param>
    void Copy(Object destination);
    /// <summary>
    /// Копирует значение из <paramref name="source">объекта источника</paramref> в <paramref name="destination">объект назначения</paramref> 
    /// </summary>
    /// <param name="source">объект источник</param>
    /// <param name="destination">объект назначения</param>
    void Copy(Object source, Object destination);
  }
}
