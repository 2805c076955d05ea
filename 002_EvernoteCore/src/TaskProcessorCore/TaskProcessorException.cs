using System;

namespace Evernote.Core.TaskProcessorCore
{
  /// <summary>
  /// Исключения менеджера задач
  /// </summary>
  public class TaskProcessorException : ApplicationException
  {
    /// <summary>
    /// Конструктор
    /// </summary>
    public TaskProcessorException()
    {
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="message">сообщение</param>
    public TaskProcessorException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="message">сообщение</param>
    /// <param name="innerException">исключение</param>
    public TaskProcessorException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
