namespace Evernote.Core.Entities
{
  /// <summary>
  /// Интерфейс для объектов, имеющих ID в БД
  /// </summary>
  public interface IUidProvider
  {
    /// <summary>
    /// The database id of the object.
    /// </summary>
    int Uid { get; }
  }
}
