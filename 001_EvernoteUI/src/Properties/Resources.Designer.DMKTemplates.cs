/*
 * Exposes localized user-interface strings as static read-only properties, with keys grouped by
 * prefixes such as InsertTagDialog_, ListContainer_, LocationDialog_, MainMenu_, MessageBox_ and
 * MessageBoxController_. Each getter calls ResourceManager.GetString with a literal key identical
 * to its property name and with the culture held in _resourceCulture. The text is therefore
 * resolved at every read rather than stored in the class. No getter writes any state, so the
 * result depends only on the resource manager, the shared culture field and the entries compiled
 * into the resources.
 */
namespace Evernote.UI.Properties
{
    using System.Resources;

#pragma warning disable 1591

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources
    {
        /// <summary>
        /// The literal key must match the resource entry name exactly. ResourceManager compares
        /// names case-sensitively unless its IgnoreCase flag is set, so "InsertTagDialog_TagExists"
        /// and "inserttagdialog_tagexists" count as different entries. When no culture in the
        /// fallback chain has the key, GetString returns null instead of throwing, so code that
        /// concatenates or formats this text must be ready for null.
        /// </summary>
        public static string InsertTagDialog_TagExists
        {
            get
            {
                // GetString throws InvalidOperationException when the entry exists but holds a
                // non-string object. It throws MissingManifestResourceException when no resource
                // set can be located, even for the neutral culture. Neither exception is caught
                // here, so it reaches whoever read the property.
                return ResourceManager.GetString("InsertTagDialog_TagExists", _resourceCulture);
            }
        }

        /// <summary>
        /// Every read goes back to ResourceManager, so a change to _resourceCulture affects the
        /// very next read of this property. Text already copied into a label or menu item keeps the
        /// earlier language until the property is read again and the control is updated.
        /// </summary>
        public static string ListContainer_Created
        {
            get
            {
                // If _resourceCulture is null, GetString uses the calling thread's
                // CurrentUICulture. The same property can then return different languages on two
                // threads whose UI cultures differ.
                return ResourceManager.GetString("ListContainer_Created", _resourceCulture);
            }
        }

        /// <summary>
        /// Renaming this property with a refactoring tool leaves the quoted key unchanged, and the
        /// lookup still works. Renaming the entry in the resource file without updating the quoted
        /// key makes this getter return null.
        /// </summary>
        public static string ListContainer_DateCreated
        {
            get
            {
                // Fallback example: with _resourceCulture set to fr-CA and entries present only in
                // the fr and neutral sets, GetString checks fr-CA, then fr, then the neutral set,
                // and returns the fr text.
                return ResourceManager.GetString("ListContainer_DateCreated", _resourceCulture);
            }
        }

        /// <summary>
        /// This key and ListContainer_TagDateUpdated are looked up independently. Editing the text
        /// of one entry never changes what the other returns.
        /// </summary>
        public static string ListContainer_DateUpdated
        {
            get
            {
                return ResourceManager.GetString("ListContainer_DateUpdated", _resourceCulture);
            }
        }

        /// <summary>
        /// The getter returns the raw resource text without trimming, escaping or formatting. Any
        /// placeholders or accelerator markers stored in the entry reach the caller unchanged.
        /// </summary>
        public static string ListContainer_ReverseSort
        {
            get
            {
                // Reads are not cached in this class, but ResourceManager keeps the resource sets
                // it has loaded. Repeated reads of the same culture do not reload the satellite
                // assembly each time.
                return ResourceManager.GetString("ListContainer_ReverseSort", _resourceCulture);
            }
        }

        /// <summary>
        /// Boolean-looking names still return plain strings here. Any toggle state for the related
        /// option is held by the caller, not by this property.
        /// </summary>
        public static string ListContainer_ShowGroups
        {
            get
            {
                return ResourceManager.GetString("ListContainer_ShowGroups", _resourceCulture);
            }
        }

        /// <summary>
        /// ListContainer_Size and ListContainer_TagSize are separate entries with separate keys. A
        /// translation supplied for one does not fill in the other when it is missing.
        /// </summary>
        public static string ListContainer_Size
        {
            get
            {
                return ResourceManager.GetString("ListContainer_Size", _resourceCulture);
            }
        }

        /// <summary>
        /// Because the key is a compile-time literal, a typo here is not reported by the compiler.
        /// It shows up only at run time as a null return, and only for cultures whose resource sets
        /// lack the misspelled name.
        /// </summary>
        public static string ListContainer_SourceURL
        {
            get
            {
                return ResourceManager.GetString("ListContainer_SourceURL", _resourceCulture);
            }
        }

        /// <summary>
        /// The Tag-prefixed ListContainer keys follow the same lookup path as their plain
        /// counterparts. Only the entry name differs, so adding a culture means supplying both
        /// names if both texts are wanted.
        /// </summary>
        public static string ListContainer_TagDateCreated
        {
            get
            {
                return ResourceManager.GetString("ListContainer_TagDateCreated", _resourceCulture);
            }
        }

        public static string ListContainer_TagDateUpdated
        {
            get
            {
                return ResourceManager.GetString("ListContainer_TagDateUpdated", _resourceCulture);
            }
        }

        /// <summary>
        /// An empty string stored in the resource file is returned as is, and fallback does not
        /// skip it. An empty translated entry therefore hides a non-empty parent-culture entry.
        /// </summary>
        public static string ListContainer_Tagged
        {
            get
            {
                return ResourceManager.GetString("ListContainer_Tagged", _resourceCulture);
            }
        }

        public static string ListContainer_TagSize
        {
            get
            {
                // Like every getter here, this one passes _resourceCulture explicitly rather than
                // relying on the thread culture. A non-null field value decides the language
                // regardless of the current thread settings.
                return ResourceManager.GetString("ListContainer_TagSize", _resourceCulture);
            }
        }

        public static string ListContainer_TagSourceURL
        {
            get
            {
                return ResourceManager.GetString("ListContainer_TagSourceURL", _resourceCulture);
            }
        }

        public static string ListContainer_TagTitle
        {
            get
            {
                return ResourceManager.GetString("ListContainer_TagTitle", _resourceCulture);
            }
        }

        /// <summary>
        /// ListContainer_Title and ListContainer_TagTitle resolve through identical code with
        /// different keys. Their texts can diverge per culture without any change to this class.
        /// </summary>
        public static string ListContainer_Title
        {
            get
            {
                return ResourceManager.GetString("ListContainer_Title", _resourceCulture);
            }
        }

        public static string ListContainer_Updated
        {
            get
            {
                return ResourceManager.GetString("ListContainer_Updated", _resourceCulture);
            }
        }

        /// <summary>
        /// The three LocationDialog limit-message keys are independent lookups. A culture that
        /// translates only one of them gets the neutral text for the other two through fallback.
        /// </summary>
        public static string LocationDialog_AltitudeLimitMessage
        {
            get
            {
                // Whatever numeric limits the message text mentions live only in the resource
                // entry. This getter neither checks nor inserts any numbers.
                return ResourceManager.GetString("LocationDialog_AltitudeLimitMessage", _resourceCulture);
            }
        }

        /// <summary>
        /// The returned string can be shown directly or used as a format pattern, and the getter
        /// does nothing different in either case. Any substitution belongs to the caller.
        /// </summary>
        public static string LocationDialog_ClearAll
        {
            get
            {
                return ResourceManager.GetString("LocationDialog_ClearAll", _resourceCulture);
            }
        }

        public static string LocationDialog_CurrentLocation
        {
            get
            {
                return ResourceManager.GetString("LocationDialog_CurrentLocation", _resourceCulture);
            }
        }

        public static string LocationDialog_Details
        {
            get
            {
                return ResourceManager.GetString("LocationDialog_Details", _resourceCulture);
            }
        }

        public static string LocationDialog_LatitudeLimitMessage
        {
            get
            {
                return ResourceManager.GetString("LocationDialog_LatitudeLimitMessage", _resourceCulture);
            }
        }

        public static string LocationDialog_LongitudeLimitMessage
        {
            get
            {
                return ResourceManager.GetString("LocationDialog_LongitudeLimitMessage", _resourceCulture);
            }
        }

        /// <summary>
        /// Keys with the LocationDialog_ prefix share no code beyond the common GetString call.
        /// Their grouping exists only in the naming.
        /// </summary>
        public static string LocationDialog_Title
        {
            get
            {
                return ResourceManager.GetString("LocationDialog_Title", _resourceCulture);
            }
        }

        /// <summary>
        /// The MainMenu_ block resolves menu text one entry per property. Building a whole menu
        /// reads each property once, and each read is a separate dictionary lookup in the loaded
        /// resource set.
        /// </summary>
        public static string MainMenu_AddLink
        {
            get
            {
                return ResourceManager.GetString("MainMenu_AddLink", _resourceCulture);
            }
        }

        public static string MainMenu_Alignment
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Alignment", _resourceCulture);
            }
        }

        /// <summary>
        /// If a menu label is built from this property at startup and the culture changes later,
        /// the label stays in the first language. The property must be read again to pick up the
        /// new culture.
        /// </summary>
        public static string MainMenu_AttachFile
        {
            get
            {
                return ResourceManager.GetString("MainMenu_AttachFile", _resourceCulture);
            }
        }

        public static string MainMenu_AutoUpdateFolder
        {
            get
            {
                return ResourceManager.GetString("MainMenu_AutoUpdateFolder", _resourceCulture);
            }
        }

        /// <summary>
        /// Formatting command labels such as Bold, Italic, Underline and Strikethrough each use
        /// their own key. Any shortcut or accelerator text they display exists only inside the
        /// resource entries.
        /// </summary>
        public static string MainMenu_Bold
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Bold", _resourceCulture);
            }
        }

        public static string MainMenu_BulletedList
        {
            get
            {
                return ResourceManager.GetString("MainMenu_BulletedList", _resourceCulture);
            }
        }

        public static string MainMenu_Center
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Center", _resourceCulture);
            }
        }

        public static string MainMenu_ClippingPreferences
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ClippingPreferences", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_DecreaseIndent, MainMenu_IncreaseIndent and MainMenu_Indent are three distinct
        /// keys. Removing one entry from the resource file makes only the matching getter return
        /// null.
        /// </summary>
        public static string MainMenu_DecreaseIndent
        {
            get
            {
                return ResourceManager.GetString("MainMenu_DecreaseIndent", _resourceCulture);
            }
        }

        public static string MainMenu_Delete
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Delete", _resourceCulture);
            }
        }

        public static string MainMenu_Edit
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Edit", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_Edit_SelectAll and MainMenu_EditSelectAll are two different keys that differ
        /// only by an underscore. Each getter reads its own entry, so editing one text leaves the
        /// other unchanged.
        /// </summary>
        public static string MainMenu_Edit_SelectAll
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Edit_SelectAll", _resourceCulture);
            }
        }

        /// <summary>
        /// The Edit command keys, from EditCopy through EditUndo, all use the same lookup with
        /// different literals. Adding a new command key needs a new property and a matching
        /// resource entry.
        /// </summary>
        public static string MainMenu_EditCopy
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditCopy", _resourceCulture);
            }
        }

        public static string MainMenu_EditCut
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditCut", _resourceCulture);
            }
        }

        public static string MainMenu_EditPaste
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditPaste", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_EditPastePlain and MainMenu_EditPasteSpc resolve independently of
        /// MainMenu_EditPaste. A missing translation for one falls back on its own to the neutral
        /// text.
        /// </summary>
        public static string MainMenu_EditPastePlain
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditPastePlain", _resourceCulture);
            }
        }

        public static string MainMenu_EditPasteSpc
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditPasteSpc", _resourceCulture);
            }
        }

        public static string MainMenu_EditRedo
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditRedo", _resourceCulture);
            }
        }

        public static string MainMenu_EditSelectAll
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditSelectAll", _resourceCulture);
            }
        }

        public static string MainMenu_EditUndo
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EditUndo", _resourceCulture);
            }
        }

        /// <summary>
        /// The getter returns only the label text. It takes no part in any encryption behavior that
        /// the menu item may start.
        /// </summary>
        public static string MainMenu_EncryptSelectedText
        {
            get
            {
                return ResourceManager.GetString("MainMenu_EncryptSelectedText", _resourceCulture);
            }
        }

        /// <summary>
        /// Keys containing product or feature names, such as MainMenu_ENPortable and
        /// MainMenu_Evernote, are handled exactly like the others. Any branding text lives only in
        /// the resource entries.
        /// </summary>
        public static string MainMenu_ENPortable
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ENPortable", _resourceCulture);
            }
        }

        public static string MainMenu_Evernote
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Evernote", _resourceCulture);
            }
        }

        public static string MainMenu_Exit
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Exit", _resourceCulture);
            }
        }

        public static string MainMenu_File
        {
            get
            {
                return ResourceManager.GetString("MainMenu_File", _resourceCulture);
            }
        }

        /// <summary>
        /// The MainMenu_File keys cover new-item, import, print and search commands, each as a flat
        /// property. Nothing here encodes which item sits in which submenu.
        /// </summary>
        public static string MainMenu_FileEmail
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileEmail", _resourceCulture);
            }
        }

        public static string MainMenu_FileExport
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileExport", _resourceCulture);
            }
        }

        public static string MainMenu_FileImport
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileImport", _resourceCulture);
            }
        }

        /// <summary>
        /// The digits in MainMenu_FileImportEv2xDatabase are part of the key name itself. They must
        /// appear unchanged in the resource file for the lookup to succeed.
        /// </summary>
        public static string MainMenu_FileImportEv2xDatabase
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileImportEv2xDatabase", _resourceCulture);
            }
        }

        public static string MainMenu_FileImportEvExport
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileImportEvExport", _resourceCulture);
            }
        }

        public static string MainMenu_FileImportOneNote
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileImportOneNote", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_FileNew and the MainMenu_FileNew-prefixed keys are unrelated lookups despite
        /// the shared prefix. ResourceManager matches whole names, not prefixes.
        /// </summary>
        public static string MainMenu_FileNew
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNew", _resourceCulture);
            }
        }

        public static string MainMenu_FileNewInkNote
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNewInkNote", _resourceCulture);
            }
        }

        public static string MainMenu_FileNewNote
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNewNote", _resourceCulture);
            }
        }

        public static string MainMenu_FileNewNotebook
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNewNotebook", _resourceCulture);
            }
        }

        public static string MainMenu_FileNewSavedSearch
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNewSavedSearch", _resourceCulture);
            }
        }

        public static string MainMenu_FileNewTag
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNewTag", _resourceCulture);
            }
        }

        public static string MainMenu_FileNewWebCamNote
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileNewWebCamNote", _resourceCulture);
            }
        }

        public static string MainMenu_FilePageSetup
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FilePageSetup", _resourceCulture);
            }
        }

        public static string MainMenu_FilePrint
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FilePrint", _resourceCulture);
            }
        }

        public static string MainMenu_FilePrintPreview
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FilePrintPreview", _resourceCulture);
            }
        }

        public static string MainMenu_FileResetSavedSearch
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FileResetSavedSearch", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_Find, MainMenu_FindNext, MainMenu_FindNotes, MainMenu_FindPrev and
        /// MainMenu_FindWithin are five whole-name lookups. A request for one never returns
        /// another's text.
        /// </summary>
        public static string MainMenu_Find
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Find", _resourceCulture);
            }
        }

        public static string MainMenu_FindNext
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FindNext", _resourceCulture);
            }
        }

        public static string MainMenu_FindNotes
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FindNotes", _resourceCulture);
            }
        }

        public static string MainMenu_FindPrev
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FindPrev", _resourceCulture);
            }
        }

        public static string MainMenu_FindWithin
        {
            get
            {
                return ResourceManager.GetString("MainMenu_FindWithin", _resourceCulture);
            }
        }

        public static string MainMenu_Font
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Font", _resourceCulture);
            }
        }

        public static string MainMenu_Format
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Format", _resourceCulture);
            }
        }

        public static string MainMenu_GoToSelectedNote
        {
            get
            {
                return ResourceManager.GetString("MainMenu_GoToSelectedNote", _resourceCulture);
            }
        }

        /// <summary>
        /// The Help keys follow the same pattern as the others. Any link or address text shown to
        /// the user would come from the resource entry, not from this code.
        /// </summary>
        public static string MainMenu_Help
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Help", _resourceCulture);
            }
        }

        public static string MainMenu_HelpAbout
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HelpAbout", _resourceCulture);
            }
        }

        public static string MainMenu_HelpActivityLog
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HelpActivityLog", _resourceCulture);
            }
        }

        public static string MainMenu_HelpCheckForUpdates
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HelpCheckForUpdates", _resourceCulture);
            }
        }

        public static string MainMenu_HelpKeyboardShorts
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HelpKeyboardShorts", _resourceCulture);
            }
        }

        public static string MainMenu_HelpOnlineHelp
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HelpOnlineHelp", _resourceCulture);
            }
        }

        public static string MainMenu_HelpTechSupport
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HelpTechSupport", _resourceCulture);
            }
        }

        public static string MainMenu_HorizontalRule
        {
            get
            {
                return ResourceManager.GetString("MainMenu_HorizontalRule", _resourceCulture);
            }
        }

        public static string MainMenu_IncreaseIndent
        {
            get
            {
                return ResourceManager.GetString("MainMenu_IncreaseIndent", _resourceCulture);
            }
        }

        public static string MainMenu_Indent
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Indent", _resourceCulture);
            }
        }

        public static string MainMenu_InsertTable
        {
            get
            {
                return ResourceManager.GetString("MainMenu_InsertTable", _resourceCulture);
            }
        }

        public static string MainMenu_Italic
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Italic", _resourceCulture);
            }
        }

        public static string MainMenu_JumpToSelection
        {
            get
            {
                return ResourceManager.GetString("MainMenu_JumpToSelection", _resourceCulture);
            }
        }

        public static string MainMenu_Justify
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Justify", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_Larger and MainMenu_Smaller return labels only. No size value is computed or
        /// stored here.
        /// </summary>
        public static string MainMenu_Larger
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Larger", _resourceCulture);
            }
        }

        /// <summary>
        /// The alignment labels Left, Center, Right and Justify each map to their own key. A
        /// right-to-left culture can supply different wording for each without code changes.
        /// </summary>
        public static string MainMenu_Left
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Left", _resourceCulture);
            }
        }

        public static string MainMenu_Link
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Link", _resourceCulture);
            }
        }

        public static string MainMenu_Lists
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Lists", _resourceCulture);
            }
        }

        public static string MainMenu_MoveToTrash
        {
            get
            {
                return ResourceManager.GetString("MainMenu_MoveToTrash", _resourceCulture);
            }
        }

        public static string MainMenu_Note
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Note", _resourceCulture);
            }
        }

        public static string MainMenu_NoteAttributes
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteAttributes", _resourceCulture);
            }
        }

        public static string MainMenu_NoteDelete
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteDelete", _resourceCulture);
            }
        }

        public static string MainMenu_NoteMerge
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteMerge", _resourceCulture);
            }
        }

        public static string MainMenu_NoteReindex
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteReindex", _resourceCulture);
            }
        }

        public static string MainMenu_NoteSpellCheck
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteSpellCheck", _resourceCulture);
            }
        }

        public static string MainMenu_NoteTag
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteTag", _resourceCulture);
            }
        }

        public static string MainMenu_NoteUndelete
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteUndelete", _resourceCulture);
            }
        }

        /// <summary>
        /// The key names a third-party product, but the getter does nothing special for it. It
        /// returns whatever string the resource set holds.
        /// </summary>
        public static string MainMenu_NoteViewGoogleEarth
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NoteViewGoogleEarth", _resourceCulture);
            }
        }

        public static string MainMenu_NumberedList
        {
            get
            {
                return ResourceManager.GetString("MainMenu_NumberedList", _resourceCulture);
            }
        }

        public static string MainMenu_OpenTrunk
        {
            get
            {
                return ResourceManager.GetString("MainMenu_OpenTrunk", _resourceCulture);
            }
        }

        public static string MainMenu_ReleaseNotes
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ReleaseNotes", _resourceCulture);
            }
        }

        public static string MainMenu_RemoveLink
        {
            get
            {
                return ResourceManager.GetString("MainMenu_RemoveLink", _resourceCulture);
            }
        }

        public static string MainMenu_Right
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Right", _resourceCulture);
            }
        }

        public static string MainMenu_SaveAttachments
        {
            get
            {
                return ResourceManager.GetString("MainMenu_SaveAttachments", _resourceCulture);
            }
        }

        /// <summary>
        /// The MainMenu_Show keys return label text only. Which panels are visible is decided
        /// elsewhere and is not tracked by these properties.
        /// </summary>
        public static string MainMenu_ShowEditingToolbar
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ShowEditingToolbar", _resourceCulture);
            }
        }

        public static string MainMenu_ShowLeftPanel
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ShowLeftPanel", _resourceCulture);
            }
        }

        public static string MainMenu_ShowMiddlePanel
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ShowMiddlePanel", _resourceCulture);
            }
        }

        public static string MainMenu_ShowNoteInfo
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ShowNoteInfo", _resourceCulture);
            }
        }

        public static string MainMenu_ShowNotePanel
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ShowNotePanel", _resourceCulture);
            }
        }

        public static string MainMenu_ShowQueryDefinition
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ShowQueryDefinition", _resourceCulture);
            }
        }

        public static string MainMenu_SimplifyFormatting
        {
            get
            {
                return ResourceManager.GetString("MainMenu_SimplifyFormatting", _resourceCulture);
            }
        }

        public static string MainMenu_Smaller
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Smaller", _resourceCulture);
            }
        }

        public static string MainMenu_Strikethrough
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Strikethrough", _resourceCulture);
            }
        }

        public static string MainMenu_Style
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Style", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_ToDo and its MainMenu_ToDo_-prefixed keys use an underscore separator. That
        /// separator must be kept in the resource names for the lookups to match.
        /// </summary>
        public static string MainMenu_ToDo
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToDo", _resourceCulture);
            }
        }

        public static string MainMenu_ToDo_CheckAll
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToDo_CheckAll", _resourceCulture);
            }
        }

        public static string MainMenu_ToDo_InsertCheckBox
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToDo_InsertCheckBox", _resourceCulture);
            }
        }

        public static string MainMenu_ToDo_UncheckAll
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToDo_UncheckAll", _resourceCulture);
            }
        }

        public static string MainMenu_ToolAccInfo
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToolAccInfo", _resourceCulture);
            }
        }

        public static string MainMenu_ToolAccPage
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToolAccPage", _resourceCulture);
            }
        }

        public static string MainMenu_ToolOptions
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToolOptions", _resourceCulture);
            }
        }

        public static string MainMenu_Tools
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Tools", _resourceCulture);
            }
        }

        /// <summary>
        /// The sign-in and sign-out labels come from separate entries. A caller switching between
        /// them reads whichever property fits the current state.
        /// </summary>
        public static string MainMenu_ToolSignIn
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToolSignIn", _resourceCulture);
            }
        }

        public static string MainMenu_ToolSignOut
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToolSignOut", _resourceCulture);
            }
        }

        public static string MainMenu_ToolsSync
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ToolsSync", _resourceCulture);
            }
        }

        public static string MainMenu_Underline
        {
            get
            {
                return ResourceManager.GetString("MainMenu_Underline", _resourceCulture);
            }
        }

        public static string MainMenu_View
        {
            get
            {
                return ResourceManager.GetString("MainMenu_View", _resourceCulture);
            }
        }

        /// <summary>
        /// MainMenu_ViewCustomHeight and the three MainMenu_ViewNote keys each resolve on their
        /// own. Nothing ties their texts together.
        /// </summary>
        public static string MainMenu_ViewCustomHeight
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ViewCustomHeight", _resourceCulture);
            }
        }

        public static string MainMenu_ViewNoteList
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ViewNoteList", _resourceCulture);
            }
        }

        public static string MainMenu_ViewNoteMixed
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ViewNoteMixed", _resourceCulture);
            }
        }

        public static string MainMenu_ViewNoteThumbnail
        {
            get
            {
                return ResourceManager.GetString("MainMenu_ViewNoteThumbnail", _resourceCulture);
            }
        }

        /// <summary>
        /// Unlike most keys here, this one has no underscore prefix. It is looked up the same way,
        /// by its exact name.
        /// </summary>
        public static string MergeNotesHeader
        {
            get
            {
                return ResourceManager.GetString("MergeNotesHeader", _resourceCulture);
            }
        }

        public static string Message_NoPrinterInstalled
        {
            get
            {
                return ResourceManager.GetString("Message_NoPrinterInstalled", _resourceCulture);
            }
        }

        /// <summary>
        /// Keys containing 31DB keep that character sequence as part of the literal. The resource
        /// entry names must match these four keys exactly.
        /// </summary>
        public static string MessageBox_CreateConfirm31DBCopy_BtnCancel
        {
            get
            {
                return ResourceManager.GetString("MessageBox_CreateConfirm31DBCopy_BtnCancel", _resourceCulture);
            }
        }

        public static string MessageBox_CreateConfirm31DBCopy_BtnOk
        {
            get
            {
                return ResourceManager.GetString("MessageBox_CreateConfirm31DBCopy_BtnOk", _resourceCulture);
            }
        }

        public static string MessageBox_CreateConfirm31DBCopy_Info
        {
            get
            {
                return ResourceManager.GetString("MessageBox_CreateConfirm31DBCopy_Info", _resourceCulture);
            }
        }

        /// <summary>
        /// Paired Info and InfoBold keys are read separately. A message box that shows both texts
        /// makes two lookups, and either can fall back to a different culture than the other.
        /// </summary>
        public static string MessageBox_CreateConfirm31DBCopy_InfoBold
        {
            get
            {
                return ResourceManager.GetString("MessageBox_CreateConfirm31DBCopy_InfoBold", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNote_Info
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNote_Info", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNote_InfoBold
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNote_InfoBold", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNotebook_BtnCancel
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNotebook_BtnCancel", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNotebook_BtnOk
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNotebook_BtnOk", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNotebook_Info
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNotebook_Info", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNotebook_InfoBold
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNotebook_InfoBold", _resourceCulture);
            }
        }

        /// <summary>
        /// The DeleteNoteFromTrash and DeleteNoteToTrash keys differ only in the middle word.
        /// Swapping the literals would silently exchange the two texts without any compile error.
        /// </summary>
        public static string MessageBox_DeleteNoteFromTrash_Info
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNoteFromTrash_Info", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNoteFromTrash_InfoBold
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNoteFromTrash_InfoBold", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNoteToTrash_Info
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNoteToTrash_Info", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteNoteToTrash_InfoBold
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteNoteToTrash_InfoBold", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteTableColumn
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteTableColumn", _resourceCulture);
            }
        }

        public static string MessageBox_DeleteTableRow
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteTableRow", _resourceCulture);
            }
        }

        /// <summary>
        /// This key exists only in its InfoBold form. There is no matching
        /// MessageBox_DeleteTags_Info property, so a caller wanting both parts must supply the
        /// other text itself.
        /// </summary>
        public static string MessageBox_DeleteTags_InfoBold
        {
            get
            {
                return ResourceManager.GetString("MessageBox_DeleteTags_InfoBold", _resourceCulture);
            }
        }

        /// <summary>
        /// The caption string is returned as stored. Using it as a window title adds no formatting
        /// in this class.
        /// </summary>
        public static string MessageBox_ErrorCaption
        {
            get
            {
                return ResourceManager.GetString("MessageBox_ErrorCaption", _resourceCulture);
            }
        }

        public static string MessageBox_ErrorResourceAlreadyOpened
        {
            get
            {
                return ResourceManager.GetString("MessageBox_ErrorResourceAlreadyOpened", _resourceCulture);
            }
        }

        public static string MessageBox_InkNotesCantBeMerged
        {
            get
            {
                return ResourceManager.GetString("MessageBox_InkNotesCantBeMerged", _resourceCulture);
            }
        }

        /// <summary>
        /// Any size limit quoted in these size-exceeded messages is part of the resource text. This
        /// getter neither measures nor compares sizes.
        /// </summary>
        public static string MessageBox_NoteContentSizeExceeded
        {
            get
            {
                return ResourceManager.GetString("MessageBox_NoteContentSizeExceeded", _resourceCulture);
            }
        }

        public static string MessageBox_NoteSizeExceeded
        {
            get
            {
                return ResourceManager.GetString("MessageBox_NoteSizeExceeded", _resourceCulture);
            }
        }

        /// <summary>
        /// The MessageBoxController_Btn keys supply button captions one by one. A dialog needing
        /// Yes, No and Cancel reads three properties, each resolved through the same culture
        /// fallback.
        /// </summary>
        public static string MessageBoxController_BtnAbandonChanges
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_BtnAbandonChanges", _resourceCulture);
            }
        }

        public static string MessageBoxController_BtnCancel
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_BtnCancel", _resourceCulture);
            }
        }

        public static string MessageBoxController_BtnGoPremium
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_BtnGoPremium", _resourceCulture);
            }
        }

        public static string MessageBoxController_BtnNo
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_BtnNo", _resourceCulture);
            }
        }

        public static string MessageBoxController_BtnSaveAttachments
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_BtnSaveAttachments", _resourceCulture);
            }
        }

        public static string MessageBoxController_BtnYes
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_BtnYes", _resourceCulture);
            }
        }

        public static string MessageBoxController_ChangeDBFolder
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ChangeDBFolder", _resourceCulture);
            }
        }

        public static string MessageBoxController_CheckSpellingCompleted
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_CheckSpellingCompleted", _resourceCulture);
            }
        }

        /// <summary>
        /// The ConfirmFileReplacement keys share a prefix but no code. Each of the six is a
        /// separate entry, and a missing translation for any one falls back on its own.
        /// </summary>
        public static string MessageBoxController_ConfirmFileReplacement_Big
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ConfirmFileReplacement_Big", _resourceCulture);
            }
        }

        public static string MessageBoxController_ConfirmFileReplacement_Cancel
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ConfirmFileReplacement_Cancel", _resourceCulture);
            }
        }

        public static string MessageBoxController_ConfirmFileReplacement_No
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ConfirmFileReplacement_No", _resourceCulture);
            }
        }

        public static string MessageBoxController_ConfirmFileReplacement_Small
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ConfirmFileReplacement_Small", _resourceCulture);
            }
        }

        public static string MessageBoxController_ConfirmFileReplacement_Yes
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ConfirmFileReplacement_Yes", _resourceCulture);
            }
        }

        public static string MessageBoxController_ConfirmFileReplacement_YesToAll
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_ConfirmFileReplacement_YesToAll", _resourceCulture);
            }
        }

        /// <summary>
        /// These four CreateDeleteSavedSearchMessageBox keys are long but are matched exactly like
        /// short ones. Shortening one without changing the resource name makes the getter return
        /// null.
        /// </summary>
        public static string MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnRun
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnRun", _resourceCulture);
            }
        }

        public static string MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnSave
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnSave", _resourceCulture);
            }
        }

        public static string MessageBoxController_CreateDeleteSavedSearchMessageBox_Text
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_CreateDeleteSavedSearchMessageBox_Text", _resourceCulture);
            }
        }

        public static string MessageBoxController_CreateDeleteSavedSearchMessageBox_Title
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_CreateDeleteSavedSearchMessageBox_Title", _resourceCulture);
            }
        }

        public static string MessageBoxController_DontHaveAccess
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_DontHaveAccess", _resourceCulture);
            }
        }

        public static string MessageBoxController_GetRealPlayerButton
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_GetRealPlayerButton", _resourceCulture);
            }
        }

        public static string MessageBoxController_GetRealPlayerInfo
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_GetRealPlayerInfo", _resourceCulture);
            }
        }

        public static string MessageBoxController_HotKeyExists
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_HotKeyExists", _resourceCulture);
            }
        }

        public static string MessageBoxController_LoginBeforeClipping
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_LoginBeforeClipping", _resourceCulture);
            }
        }

        /// <summary>
        /// The NoConnectionMessageBox keys split text and title into two entries. A culture can
        /// translate the title while leaving the text to fall back, or the other way around.
        /// </summary>
        public static string MessageBoxController_NoConnectionMessageBox_Text
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_NoConnectionMessageBox_Text", _resourceCulture);
            }
        }

        public static string MessageBoxController_NoConnectionMessageBox_Title
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_NoConnectionMessageBox_Title", _resourceCulture);
            }
        }

        public static string MessageBoxController_OkButton
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_OkButton", _resourceCulture);
            }
        }

        /// <summary>
        /// If a warning entry contains composite-format placeholders such as {0}, the caller must
        /// fill them with String.Format. Passing the raw string to the user shows the braces
        /// literally.
        /// </summary>
        public static string MessageBoxController_OpenedNotesCountWarning
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_OpenedNotesCountWarning", _resourceCulture);
            }
        }

        public static string MessageBoxController_OpenNotesWarning
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_OpenNotesWarning", _resourceCulture);
            }
        }

        public static string MessageBoxController_Retry
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_Retry", _resourceCulture);
            }
        }

        /// <summary>
        /// The four SyncInProgress keys separate the title, content and two action captions.
        /// Reordering the buttons in a dialog needs no change here, since each caption is fetched
        /// by name.
        /// </summary>
        public static string MessageBoxController_SyncInProgress_CancelAndSignOut
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_SyncInProgress_CancelAndSignOut", _resourceCulture);
            }
        }

        public static string MessageBoxController_SyncInProgress_Content
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_SyncInProgress_Content", _resourceCulture);
            }
        }

        public static string MessageBoxController_SyncInProgress_Title
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_SyncInProgress_Title", _resourceCulture);
            }
        }

        public static string MessageBoxController_SyncInProgress_WaitAndSignOut
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_SyncInProgress_WaitAndSignOut", _resourceCulture);
            }
        }

        public static string MessageBoxController_UpgradeToEvernotePremiumBtn
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_UpgradeToEvernotePremiumBtn", _resourceCulture);
            }
        }

        /// <summary>
        /// Like every other property in this class, this getter does a fresh GetString call with
        /// its literal key and _resourceCulture. It returns the matched string, or null when the
        /// key is absent from every culture in the fallback chain.
        /// </summary>
        public static string MessageBoxController_WrongFileType_Big
        {
            get
            {
                return ResourceManager.GetString("MessageBoxController_WrongFileType_Big", _resourceCulture);
            }
        }
    }

#pragma warning restore 1591
}
