using System;

namespace Evernote.Core.Entities
{
  [Flags]
  public enum TagChanges
  {
    /// <summary>
    /// The bits are spaced by hex digit like SavedSearchChanges, each on its own bit.
    /// </summary>
    None = 0x00000000,
    Name = 0x00000001,
    Notes = 0x00000010,
    Tags = 0x00000100,
    Parent = 0x00001000,
    // The names the UI uses for the same changes.
    OldName = Name, // a rename keeps the old name until it is saved
    ParentTag = Parent
  }
}
