namespace Evernote.Core.Entities
{
  /// <summary>
  /// None is 0, and the rest number on implicitly, so inserting a member shifts every later value.
  /// </summary>
  public enum NoteSortField
  {
    None = 0,
    Uid,
    Title,
    Author,
    Notebook,
    NotebookUid,
    Tags,
    DateCreated,
    DateUpdated,
    DateDeleted,
    DueDate,
    Source,
    SourceURL,
    SourceApp,
    Latitude,
    Longitude,
    Altitude,
    IsDeleted,
    Sync,
    Size,

    /// <summary>
    /// Default is an alias, so it compares equal to DateCreated.
    /// </summary>
    Default = DateCreated,

  }
}
