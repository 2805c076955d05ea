/*
 * Flags choosing which resource fields a database load fills.
 */
using System;

namespace Evernote.Core.Entities
{
  [Flags]
  public enum ResourceLoad
  {
    None = 0,
    Hash = 1,
    Mime = 2,
    Width = 4,
    Height = 8,
    Duration = 16,
    Recognition = 32,
    SourceUrl = 64,
    CameraMake = 128,
    CameraModel = 256,

    FileName = 512,
    RecoType = 1024,
    Timestamp = 2048,

    Content = 4096,

    DisplayName = 8192,
    IsAttachment = 16384,

    DataSize = 32768,

    AltContent = 65536,

    /// <summary>
    /// 65535 is bits 0 to 15, Hash through DataSize, and leaves out AltContent and Loaded.
    /// </summary>
    Full = 65535,

    /// <summary>
    /// Sums to 57922 and leaves out Content.
    /// </summary>
    DefaultFields = Mime
      | SourceUrl
      | FileName
      | DisplayName
      | IsAttachment
      | DataSize,
      Loaded = 131072,

      // The names the UI uses for the same fields.
      MimeData = Mime,
      RLContent = Content,
      RLFileInfo = FileName,
      RLWithAlternativeData = AltContent,
      /// <summary>
      /// 65535 minus Content's 4096 gives 61439.
      /// </summary>
      AllNoData = Full & ~Content
  }
}
