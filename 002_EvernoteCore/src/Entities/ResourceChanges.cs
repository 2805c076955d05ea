/*
 * Flags naming changed resource fields; they match ResourceLoad bits up to Timestamp, but
 * DisplayName and IsAttachment sit one bit lower here, so the two types are not interchangeable.
 */
using System;

namespace Evernote.Core.Entities
{
  [Flags]
  public enum ResourceChanges
  {
    None        = 0x00000000,
    Hash        = 0x00000001,
    Mime        = 0x00000002,
    Width       = 0x00000004,
    Height      = 0x00000008,
    Duration    = 0x00000010,
    Recognition = 0x00000020,
    SourceUrl   = 0x00000040,
    CameraMake  = 0x00000080,
    CameraModel = 0x00000100,

    FileName    = 0x00000200,
    RecoType    = 0x00000400,
    Timestamp   = 0x00000800,
    DisplayName = 0x00001000,
    IsAttachment= 0x00002000
  }
}
