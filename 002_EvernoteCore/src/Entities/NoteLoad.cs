/*
 * Flag set naming which note fields a database load should fill, where callers OR members together
 * and the composite members at the end give ready-made sets. Its bit values match NoteChanges only
 * up to DateUpdated, so the two types cannot be cast into each other.
 */
using System;

namespace Evernote.Core.Entities
{
  /// <summary>
  /// Elements of the Note which can be loaded from db separately.
  /// </summary>
  [Flags]
  public enum NoteLoad
  {
    None            = 0x00000000,
    Notebook        = 0x00000001,
    Author          = 0x00000002,
    Source          = 0x00000004,
    SourceApp       = 0x00000008,
    SourceURL       = 0x00000010,
    Title           = 0x00000020,
    Content         = 0x00000040,
    Resources       = 0x00000080,
    Tags            = 0x00000100,
    DateCreated     = 0x00000200,
    DueDate         = 0x00000400,
    DateUpdated     = 0x00000800,
    FullResources   = 0x00001000,

    Longitude       = 0x00002000,
    Latitude        = 0x00004000,
    Altitude        = 0x00008000,

    Size            = 0x00010000,
    Sync            = 0x00020000,
    RecoStatus     = 0x00040000,

    TagsInfo        = 0x00080000,
    ContentType     = 0x00100000,

    /// <summary>
    /// GeoCountry is 0x01000000, above ContentType, while the three admin levels fill 0x00200000 to
    /// 0x00800000.
    /// </summary>
    GeoCountry       = 0x01000000,
    GeoAdminLevel1   = 0x00200000,
    GeoAdminLevel2   = 0x00400000,
    GeoAdminLevel3   = 0x00800000,

    /// <summary>
    /// Full leaves out TagsInfo, so a load that needs tag info must OR it in.
    /// </summary>
    Full       = Notebook |
                 Author |
                 Source |
                 SourceApp |
                 SourceURL |
                 Title |
                 Content |
                 Resources |
                 Tags |
                 DateCreated |
                 DueDate |
                 DateUpdated |
                 FullResources |
                 Longitude |
                 Latitude |
                 Altitude |
                 Size |
                 Sync |
                 RecoStatus |
                 ContentType |
                 GeoCountry |
                 GeoAdminLevel1 |
                 GeoAdminLevel2 |
                 GeoAdminLevel3,
                 // The field sets the UI asks for.
                 Basic = Notebook | Title | DateCreated | DateUpdated | Size | Sync,
                 More = Author | Source | SourceApp | SourceURL | Tags | DueDate | Longitude | Latitude | Altitude,
                 Preview = Content | ContentType,
                 /// <summary>
                 /// Savable is Basic and More plus Content and Resources, without FullResources,
                 /// RecoStatus, ContentType or the geo fields.
                 /// </summary>
                 Savable = Basic | More | Content | Resources,
                 AllWithHtmlContent = Full
  }
}
