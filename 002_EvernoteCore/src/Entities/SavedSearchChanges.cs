/*
 * Flags naming changed saved-search fields, one per hex digit position.
 */
using System;

namespace Evernote.Core.Entities
{
  [Flags]
  public enum SavedSearchChanges
  {
    None         = 0x00000000,
    Notebook     = 0x00000001,
    Description  = 0x00000010,
    Query        = 0x00000100,
    Parent       = 0x00001000
  }
}
