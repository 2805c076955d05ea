/*
 * Declares option enums for a COM interop surface: the style of a new page, how much page
 * information to fetch, the publish format and special folder locations. Each has a fixed Guid as
 * its COM type identity, and unassigned members count up from zero.
 */
namespace Evernote.Core.ImportExport.OneNoteSupport
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("47656582-CDF9-4933-86A5-4D192D6AC8CC")]
    public enum NewPageStyle
    {
        npsDefault,
        npsBlankPageWithTitle,
        npsBlankPageNoTitle
    }

    [Guid("8E4BA554-9AC4-4E7B-B6E6-39705192F8D1")]
    public enum PageInfo
    {
        piBasic,
        piBinaryData,
        piSelection,
        piAll,
        /// <summary>
        /// piAll is already 3, so this is the same value as piAll, and code that receives 3 cannot
        /// tell the two apart.
        /// </summary>
        piBinaryDataSelection = 3
    }

    [Guid("B6876F11-4F18-4913-BF40-7698D08C791D")]
    public enum PublishFormat
    {
        pfOneNote,
        pfOneNotePackage,
        pfMHTML,
        pfPDF,
        pfXPS,
        pfWord,
        pfEMF
    }

    [Guid("2A0B42F4-2F24-4392-A800-F0A979424A57")]
    public enum SpecialLocation
    {
        slBackUpFolder,
        slUnfiledNotesSection,
        slDefaultNotebookFolder
    }
}
