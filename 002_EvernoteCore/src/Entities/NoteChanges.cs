using System;

namespace Evernote.Core.Entities
{
  /// <summary>
  /// Elements of the Note which can be changed and which can be loaded from db separately.
  /// </summary>
  [Flags]
  public enum NoteChanges
  {
    /// <summary>
    /// Flags combine, so each member must keep a distinct single bit. None (0) means nothing
    /// changed.
    /// </summary>
    None             = 0,
    Notebook         = 0x00000001,
    Author           = 0x00000002,
    Source           = 0x00000004,
    SourceApp        = 0x00000008,
    SourceURL        = 0x00000010,
    Title            = 0x00000020,
    Content          = 0x00000040,
    Resources        = 0x00000080,
    Tags             = 0x00000100,
    DateCreated      = 0x00000200,
    DueDate          = 0x00000400,
    DateUpdated      = 0x00000800,

    /// <summary>
    /// The position values share one bit range with no gaps between them.
    /// </summary>
    Longitude        = 0x00001000,
    Latitude         = 0x00002000,
    Altitude         = 0x00004000,

    ConvertEnml   = 0x00008000,

    CryptedContents  = 0x00010000,

    /// <summary>
    /// Geo bits start at 0x00100000, so 0x00020000 to 0x00080000 stay free here.
    /// </summary>
    GeoCountry       = 0x00100000,
    GeoAdminLevel1   = 0x00200000,
    GeoAdminLevel2   = 0x00400000,
    GeoAdminLevel3   = 0x00800000,
    CryptedContentsRemove = 0x00020000,
    ReminderOrder    = 0x00040000,

    // The names the UI uses for the same changes.
    Notebook_Changed       = Notebook,
    Author_Changed         = Author,
    SourceUrl_Changed      = SourceURL,
    Title_Changed          = Title,
    Name                   = Title,
    Content_Changed        = Content,
    ContentChange          = Content,
    Tags_Changed           = Tags,
    AD_Flags               = Tags, // set when a tag is added to or deleted from the note
    DateCreated_Changed    = DateCreated,
    DateUpdated_Changed    = DateUpdated,
    DateChanged            = DateUpdated,
    Longitude_Changed      = Longitude,
    Latitude_Changed       = Latitude,
    Altitude_Changed       = Altitude,
    CryptedContent_Changed = CryptedContents,
    CryptedContentsChange  = CryptedContents,
    GeoCountry_Changed     = GeoCountry,
    GeoAdminLevel1_Changed = GeoAdminLevel1,
    GeoAdminLevel2_Changed = GeoAdminLevel2,
    GeoAdminLevel3_Changed = GeoAdminLevel3
  }
}
