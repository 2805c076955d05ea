/*
 * Recognition status flags, where the low bits give the document type and the bits from 0x100 up
 * give the object type.
 */
using System;

namespace Evernote.Core.Entities
{
  /// <seealso cref="Note.RecoStatus">Note.RecoStatus</seealso>
  [Flags]
  public enum RecoStatus : int
  {
    None              = 0x00000000,

    DocTypeUnknown    = 0x00000001,
    DocTypePrinted    = 0x00000002,
    DocTypeSpeech     = 0x00000004,
    DocTypeHandwritten= 0x00000008,
    DocTypePicture    = 0x00000010,

    ObjTypeImage      = 0x00000100,
    ObjTypeInk        = 0x00000200,
    ObjTypeAudio      = 0x00000400,
    ObjTypeVideo      = 0x00000800,
    ObjTypeDocument   = 0x00001000,

    /// <summary>
    /// Combined values 0x101 and 0x110; HasFlag on either requires both of its bits.
    /// </summary>
    ObjTypeDisallowRecData = ObjTypeImage | DocTypeUnknown,
    ObjTypeAllowRecData = ObjTypeImage | DocTypePicture,

  }
}
