/*
 * Flags marking which notebook properties changed; IsDefaultNotebook is an alias of IsDefault, so
 * both test the same bit.
 */
using System;

namespace Evernote.Core.Entities
{
  [Flags]
  public enum NotebookChanges
  {
    None         = 0x00000000,
    Name         = 0x00000001,
    Notes        = 0x00000002,
    Sorting      = 0x00000004,
    IsDefault    = 0x00000008,
    Description  = 0x00000010,
    Type         = 0x00000020,
    Url          = 0x00000040,
    IsDefaultNotebook = IsDefault
  }
}
