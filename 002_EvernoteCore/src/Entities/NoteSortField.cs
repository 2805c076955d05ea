/*
 * Fields a note list can be sorted on; the members after Default are aliases that share an earlier
 * member's value.
 */
namespace Evernote.Core.Entities
{
  public enum NoteSortField
  {
    /// <summary>
    /// Values after None are implicit (Uid 1, Title 2, up to SharedWith 29), so inserting a member
    /// renumbers every later member and its aliases.
    /// </summary>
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
    Type,
    HasAttachment,
    FullText,
    ReminderTime,
    ReminderTimeTask,
    ReminderOrder,
    ReminderDone,
    ReminderDoneTime,
    Rated,
    SharedWith,

    Default = DateCreated,
    // The names the UI uses for the same fields.
    NONE = None,
    /// <summary>
    /// Because aliases share values, ToString on such a value may return any of its names.
    /// </summary>
    NOTE_TITLE = Title,
    TITLE = Title,
    NOTE_AUTHOR = Author,
    NOTE_TAG = Tags,
    NOTE_CREATED = DateCreated,
    CREATED = DateCreated,
    Created = DateCreated,
    NOTE_UPDATED = DateUpdated,
    UPDATED = DateUpdated,
    Modified = DateUpdated,
    NOTE_SOURCE_URL = SourceURL,
    SOURCE_URL = SourceURL,
    /// <summary>
    /// Location has Latitude's value, 14.
    /// </summary>
    Location = Latitude,
    NOTE_CONTENT_LENGTH = Size,
    RELEVANCE = Size, // the sort header's size button
    NOTE_TYPE = Type,
    NOTE_ATTACH = HasAttachment,
    NOTE_FTX = FullText,
    NOTE_REMINDER_TIME = ReminderTime,
    NOTE_REMINDER_TIME_TASK = ReminderTimeTask,
    NOTE_REMINDER_ORDER = ReminderOrder,
    NOTE_REMINDER_DONE = ReminderDone,
    NOTE_REMINDER_DONE_TIME = ReminderDoneTime,
    NOTE_RATED = Rated
  }
}
