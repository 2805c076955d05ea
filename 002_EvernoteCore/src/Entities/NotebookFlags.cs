/*
 * Packs a notebook's default marker, type, sort settings and state bits into one int.
 */
using System;

namespace Evernote.Core.Entities
{
  /// <seealso cref="RootNotebook">Notebook</seealso>
  [Flags]
  public enum NotebookFlags : int
  {
    DefaultNotebook = 0x00000001,
    /// <summary>
    /// The type is two bits, read as flags &amp; NotebookTypeMask and compared to 0, 2 or 4;
    /// Synchronized is 0, so HasFlag(Synchronized) is true for any value.
    /// </summary>
    NotebookTypeMask = 0x00000006,
    SynchronizedNotebook = 0x00000000,
    LocalNotebook = 0x00000002,
    PublishedNotebook = 0x00000004,

    SortByUpdated = 0x00000010,
    SortAscending = 0x00000020,
    SortFlagsMask = 0x00000030,

    AllNotebooks = 0x00001000,
    ErrorValue = 0x10000000,
    IsEnabled = 0x00000100,
    IsExtendedShared = 0x00000200,
    Starred = 0x00000400,
    REMOTE = 0x00000800,
    IMPORTING = 0x00002000,
    Missing = 0x00004000,

    // The names the UI uses for the same flags.
    None = 0,
    Synchronized = SynchronizedNotebook,
    Normal = SynchronizedNotebook,
    IsLocal = LocalNotebook,
    local = LocalNotebook,
    Published = PublishedNotebook,
    published = PublishedNotebook,
    all = AllNotebooks
  }
}
