using System;

namespace Evernote.Core.Entities
{
  /// <summary>
  /// Info summarizing the contents of a note's XHTML data (content and resources).
  /// </summary>
  [Flags]
  public enum NoteSummaryFlags
  {
    /// <summary>text content found</summary>
    HasTextContent          = 0x0001,

    /// <summary>non-recognizable graphical content found</summary>
    HasGraphicsContent      = 0x0002,

    /// <summary>audio content found</summary>
    HasAudioContent         = 0x0004,

    /// <summary>
    /// Ink, encryption and to-do bits sit in the low byte covered by ContentTypeMask.
    /// </summary>
    HasInkContent           = 0x0008,

    HasEncryption           = 0x0010,
    HasToDo                 = 0x0020,

    //attachment types
    HasAttachment           = 0x0040,
    /// <summary>
    /// Attachment bits 0x0040 and 0x0080 lie inside ContentTypeMask, not AttachmentTypeMask.
    /// </summary>
    HasMultipleAttachments  = 0x0080,
    HasTextAttachment       = 0x0100,
    HasPDFAttachment        = 0x0200,
    /// <summary>
    /// Bits 0x0400 and 0x0800 are unused, and the type bits jump to 0x1000.
    /// </summary>
    HasWordAttachment       = 0x1000,
    HasExcelAttachment      = 0x2000,
    HasPowerPointAttachment = 0x4000,
    HasUnknownAttachment    = 0x8000,

    /// <summary>
    /// ContentTypeMask is 0xFF, the low byte covering 0x0001 to 0x0080. AttachmentTypeMask is
    /// 0xFF00, covering 0x0100 to 0x8000.
    /// </summary>
    ContentTypeMask     = 0xFF,
    AttachmentTypeMask  = 0xFF00,
    HasAudioTag             = 0x00010000,
    HasCalendarTag          = 0x00020000,
    TaskTag                 = 0x00040000,

    // The names the UI uses for the same flags.
    None                    = 0,
    HasImage                = HasGraphicsContent,
    HasAudio                = HasAudioContent,
    HasPdf                  = HasPDFAttachment,
    HasWord                 = HasWordAttachment,
    HasExcel                = HasExcelAttachment,
    HasPowerPoint           = HasPowerPointAttachment
  }

  public static class NoteSummaryFlagsExtensions
  {
    /// <summary>
    /// True when text is the only content or attachment kind the note summary reports.
    /// </summary>
    public static bool HasOnlyTextContent(this NoteSummaryFlags flags)
    {
      return (flags & (NoteSummaryFlags.ContentTypeMask | NoteSummaryFlags.AttachmentTypeMask)) == NoteSummaryFlags.HasTextContent;
    }
  }
}
