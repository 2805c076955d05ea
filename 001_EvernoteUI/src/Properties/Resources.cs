/*
 * Exposes localized UI text as static read-only string properties, one per resource entry. Each
 * getter passes a fixed key string to ResourceManager.GetString together with _resourceCulture and
 * returns the result unchanged, so no call order has to be kept. Nothing is cached in the getters:
 * every read does a fresh lookup, so the culture held in _resourceCulture when the property is
 * read decides which text comes back. Entries are listed in case-insensitive key order and grouped
 * by a shared prefix before the first underscore.
 */
namespace Evernote.UI.Properties {
    public partial class Resources {
        
        /// <summary>
        /// The key literal in each getter repeats the property name character for character, for
        /// example "DueDateDialog_NextMonth" here. Renaming a property without changing its
        /// literal, or changing the literal alone, makes the property read a different entry than
        /// its name suggests.
        /// </summary>
        public static string DueDateDialog_NextMonth {
            // Only a getter is declared, so these properties are read-only: their text can change
            // only through the entries the lookup reads, never by assignment.
            get {
                // GetString receives the key and _resourceCulture on every call, and no field
                // keeps the result. If _resourceCulture changes between two reads of this
                // property, the second read returns the text for the new culture.
                return ResourceManager.GetString("DueDateDialog_NextMonth", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_NextWeek {
            get {
                return ResourceManager.GetString("DueDateDialog_NextWeek", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_NoDueDate {
            get {
                return ResourceManager.GetString("DueDateDialog_NoDueDate", _resourceCulture);
            }
        }
        
        /// <summary>
        /// DueDateDialog_NoDueDate above and DueDateDialog_None here are distinct keys. Each maps
        /// to its own entry, so their text can differ even though the names are close.
        /// </summary>
        public static string DueDateDialog_None {
            get {
                return ResourceManager.GetString("DueDateDialog_None", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_SpecifyNoteDueDate {
            get {
                return ResourceManager.GetString("DueDateDialog_SpecifyNoteDueDate", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_Time {
            get {
                return ResourceManager.GetString("DueDateDialog_Time", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_Title {
            get {
                return ResourceManager.GetString("DueDateDialog_Title", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_Today {
            get {
                return ResourceManager.GetString("DueDateDialog_Today", _resourceCulture);
            }
        }
        
        public static string DueDateDialog_Tomorrow {
            get {
                return ResourceManager.GetString("DueDateDialog_Tomorrow", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The EmailNoteDialog_ group starts here. Its keys are in alphabetical order, not in any
        /// order of use, so a new key belongs at its sorted position. Placement has no effect on
        /// behaviour, because each property is looked up only by its own literal.
        /// </summary>
        public static string EmailNoteDialog_Authenticating {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Authenticating", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Cancelled {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Cancelled", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Cc {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Cc", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Completed {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Completed", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Connecting {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Connecting", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_ConnectionToServerLost {
            get {
                return ResourceManager.GetString("EmailNoteDialog_ConnectionToServerLost", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_CouldnotConnectToServer {
            get {
                return ResourceManager.GetString("EmailNoteDialog_CouldnotConnectToServer", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_DefaultSubject {
            get {
                return ResourceManager.GetString("EmailNoteDialog_DefaultSubject", _resourceCulture);
            }
        }
        
        /// <summary>
        /// DefaultSubject and DefaultSubjectMulti are separate entries, and nothing in this class
        /// picks one based on the other.
        /// </summary>
        public static string EmailNoteDialog_DefaultSubjectMulti {
            get {
                return ResourceManager.GetString("EmailNoteDialog_DefaultSubjectMulti", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_DontSetPassword {
            get {
                return ResourceManager.GetString("EmailNoteDialog_DontSetPassword", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_ExceedsMaximumSize {
            get {
                return ResourceManager.GetString("EmailNoteDialog_ExceedsMaximumSize", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Failed {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Failed", _resourceCulture);
            }
        }
        
        /// <summary>
        /// Each FailedDueTo... key names its own entry. This class holds no mapping from a kind of
        /// failure to a key; it only returns the text for whichever property is read.
        /// </summary>
        public static string EmailNoteDialog_FailedDueToClientBehavior {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedDueToClientBehavior", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedDueToClientPermissions {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedDueToClientPermissions", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedDueToInvalidAuth {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedDueToInvalidAuth", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedDueToQuotaReached {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedDueToQuotaReached", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedDueToServerProblem {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedDueToServerProblem", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedDueToServiceDown {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedDueToServiceDown", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedForUnknownReason {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedForUnknownReason", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_FailedText {
            get {
                return ResourceManager.GetString("EmailNoteDialog_FailedText", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_InvalidProtocolVersion {
            get {
                return ResourceManager.GetString("EmailNoteDialog_InvalidProtocolVersion", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_MailingNotes {
            get {
                return ResourceManager.GetString("EmailNoteDialog_MailingNotes", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Notes {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Notes", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Preparingtosend {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Preparingtosend", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Send {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Send", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_SendLater {
            get {
                return ResourceManager.GetString("EmailNoteDialog_SendLater", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Subject {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Subject", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Success {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Success", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_Title {
            get {
                return ResourceManager.GetString("EmailNoteDialog_Title", _resourceCulture);
            }
        }
        
        public static string EmailNoteDialog_To {
            get {
                return ResourceManager.GetString("EmailNoteDialog_To", _resourceCulture);
            }
        }
        
        /// <summary>
        /// EmailProvidePassword_Text has no EmailNoteDialog_ prefix. In case-insensitive order it
        /// sorts after every EmailNoteDialog_ key, because at the sixth character 'N' comes before
        /// 'P'.
        /// </summary>
        public static string EmailProvidePassword_Text {
            get {
                return ResourceManager.GetString("EmailProvidePassword_Text", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The EncryptionDialog_ keys start here. EncryptionDialog_PassMismatch and
        /// EncryptionDialog_ReenterPwdMismatch are two separate entries, so changing the text of
        /// one does not change the other.
        /// </summary>
        public static string EncryptionDialog_Cancel {
            get {
                return ResourceManager.GetString("EncryptionDialog_Cancel", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_EmptyPass {
            get {
                return ResourceManager.GetString("EncryptionDialog_EmptyPass", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_Header {
            get {
                return ResourceManager.GetString("EncryptionDialog_Header", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_Hint {
            get {
                return ResourceManager.GetString("EncryptionDialog_Hint", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_HintContent {
            get {
                return ResourceManager.GetString("EncryptionDialog_HintContent", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_MinPassLen {
            get {
                return ResourceManager.GetString("EncryptionDialog_MinPassLen", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_OK {
            get {
                return ResourceManager.GetString("EncryptionDialog_OK", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_Pass {
            get {
                return ResourceManager.GetString("EncryptionDialog_Pass", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_PassMismatch {
            get {
                return ResourceManager.GetString("EncryptionDialog_PassMismatch", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_ProvideNewPass {
            get {
                return ResourceManager.GetString("EncryptionDialog_ProvideNewPass", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_Reenter {
            get {
                return ResourceManager.GetString("EncryptionDialog_Reenter", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_ReenterPwdMismatch {
            get {
                return ResourceManager.GetString("EncryptionDialog_ReenterPwdMismatch", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_UseOldPass {
            get {
                return ResourceManager.GetString("EncryptionDialog_UseOldPass", _resourceCulture);
            }
        }
        
        public static string EncryptionDialog_UseSamePass {
            get {
                return ResourceManager.GetString("EncryptionDialog_UseSamePass", _resourceCulture);
            }
        }
        
        /// <summary>
        /// ENScript_ sorts after EncryptionDialog_ only when case is ignored, because "enc"
        /// precedes "ens". An ordinal comparison would put uppercase "EN" ahead of "En", since 'N'
        /// is below 'n'.
        /// </summary>
        public static string ENScript_Error_NotSignedIn {
            get {
                return ResourceManager.GetString("ENScript_Error_NotSignedIn", _resourceCulture);
            }
        }
        
        public static string ENScript_Error_WrongUser {
            get {
                return ResourceManager.GetString("ENScript_Error_WrongUser", _resourceCulture);
            }
        }
        
        public static string EvernoteInformationSyncFinishedText {
            get {
                return ResourceManager.GetString("EvernoteInformationSyncFinishedText", _resourceCulture);
            }
        }

        /// <summary>
        /// Export_NotEnoughSpaceOnDisk comes before the ExportController_ keys because, with case
        /// ignored, the underscore sorts before the letter 'c'.
        /// </summary>
        public static string Export_NotEnoughSpaceOnDisk {
            get {
                return ResourceManager.GetString("Export_NotEnoughSpaceOnDisk", _resourceCulture);
            }
        }
        
        public static string ExportController_DataExportSuccessful {
            get {
                return ResourceManager.GetString("ExportController_DataExportSuccessful", _resourceCulture);
            }
        }
        
        public static string ExportController_ExportInformation {
            get {
                return ResourceManager.GetString("ExportController_ExportInformation", _resourceCulture);
            }
        }
        
        public static string ExportController_ExportNoteTags {
            get {
                return ResourceManager.GetString("ExportController_ExportNoteTags", _resourceCulture);
            }
        }
        
        public static string ExportController_Filter {
            get {
                return ResourceManager.GetString("ExportController_Filter", _resourceCulture);
            }
        }
        
        public static string FileImportTab_AddBtn_Label {
            get {
                return ResourceManager.GetString("FileImportTab_AddBtn_Label", _resourceCulture);
            }
        }
        
        /// <summary>
        /// Each of the four Column...Header keys is its own entry. Adding another column label
        /// needs both a new entry and a property whose literal matches it exactly.
        /// </summary>
        public static string FileImportTab_ColumnFolderHeader {
            get {
                return ResourceManager.GetString("FileImportTab_ColumnFolderHeader", _resourceCulture);
            }
        }
        
        public static string FileImportTab_ColumnSourceHeader {
            get {
                return ResourceManager.GetString("FileImportTab_ColumnSourceHeader", _resourceCulture);
            }
        }
        
        public static string FileImportTab_ColumnSubfolderHeader {
            get {
                return ResourceManager.GetString("FileImportTab_ColumnSubfolderHeader", _resourceCulture);
            }
        }
        
        public static string FileImportTab_ColumnTargetNotebookHeader {
            get {
                return ResourceManager.GetString("FileImportTab_ColumnTargetNotebookHeader", _resourceCulture);
            }
        }
        
        public static string FileImportTab_DeleteItem {
            get {
                return ResourceManager.GetString("FileImportTab_DeleteItem", _resourceCulture);
            }
        }
        
        public static string FileImportTab_FolderAlreadyExist {
            get {
                return ResourceManager.GetString("FileImportTab_FolderAlreadyExist", _resourceCulture);
            }
        }
        
        public static string FileImportTab_Information_Label {
            get {
                return ResourceManager.GetString("FileImportTab_Information_Label", _resourceCulture);
            }
        }
        
        public static string FileImportTab_KeepItem {
            get {
                return ResourceManager.GetString("FileImportTab_KeepItem", _resourceCulture);
            }
        }
        
        public static string FileImportTab_RemoveBtn_Label {
            get {
                return ResourceManager.GetString("FileImportTab_RemoveBtn_Label", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The FirstNoteHint_ keys carry a paragraph number from 1 to 9, and "Bold" is appended
        /// after numbers 1, 3, 5 and 7. The suffix is part of the key, so dropping it from a
        /// literal would no longer match the entry this property reads.
        /// </summary>
        public static string FirstNoteHint_FlowDocumentParagraph1Bold {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph1Bold", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph2 {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph2", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph3Bold {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph3Bold", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph4 {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph4", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph5Bold {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph5Bold", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph6 {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph6", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph7Bold {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph7Bold", _resourceCulture);
            }
        }
        
        public static string FirstNoteHint_FlowDocumentParagraph8 {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph8", _resourceCulture);
            }
        }
        
        /// <summary>
        /// Paragraph9 has no "Bold" suffix, unlike the odd numbers before it. Its literal must stay
        /// exactly as written for this property to keep reading the same entry.
        /// </summary>
        public static string FirstNoteHint_FlowDocumentParagraph9 {
            get {
                return ResourceManager.GetString("FirstNoteHint_FlowDocumentParagraph9", _resourceCulture);
            }
        }
        
        public static string FontChooser_FontFamily {
            get {
                return ResourceManager.GetString("FontChooser_FontFamily", _resourceCulture);
            }
        }
        
        public static string FontChooser_Size {
            get {
                return ResourceManager.GetString("FontChooser_Size", _resourceCulture);
            }
        }
        
        public static string FontChooser_Strikethrough {
            get {
                return ResourceManager.GetString("FontChooser_Strikethrough", _resourceCulture);
            }
        }
        
        public static string FontChooser_Title {
            get {
                return ResourceManager.GetString("FontChooser_Title", _resourceCulture);
            }
        }
        
        public static string FontChooser_Typeface {
            get {
                return ResourceManager.GetString("FontChooser_Typeface", _resourceCulture);
            }
        }
        
        public static string FontChooser_Underline {
            get {
                return ResourceManager.GetString("FontChooser_Underline", _resourceCulture);
            }
        }
        
        public static string GeneralTab_ChangeButton {
            get {
                return ResourceManager.GetString("GeneralTab_ChangeButton", _resourceCulture);
            }
        }
        
        public static string GeneralTab_CheckForUpdates {
            get {
                return ResourceManager.GetString("GeneralTab_CheckForUpdates", _resourceCulture);
            }
        }
        
        public static string GeneralTab_Clipping {
            get {
                return ResourceManager.GetString("GeneralTab_Clipping", _resourceCulture);
            }
        }
        
        public static string GeneralTab_CommentAboutAds {
            get {
                return ResourceManager.GetString("GeneralTab_CommentAboutAds", _resourceCulture);
            }
        }
        
        public static string GeneralTab_Header {
            get {
                return ResourceManager.GetString("GeneralTab_Header", _resourceCulture);
            }
        }
        
        public static string GeneralTab_LaunchAtStart {
            get {
                return ResourceManager.GetString("GeneralTab_LaunchAtStart", _resourceCulture);
            }
        }
        
        public static string GeneralTab_LocalFiles {
            get {
                return ResourceManager.GetString("GeneralTab_LocalFiles", _resourceCulture);
            }
        }
        
        public static string GeneralTab_MyDefaultNotebook {
            get {
                return ResourceManager.GetString("GeneralTab_MyDefaultNotebook", _resourceCulture);
            }
        }
        
        public static string GeneralTab_OpenDBButton {
            get {
                return ResourceManager.GetString("GeneralTab_OpenDBButton", _resourceCulture);
            }
        }
        
        public static string GeneralTab_OpenLogButton {
            get {
                return ResourceManager.GetString("GeneralTab_OpenLogButton", _resourceCulture);
            }
        }
        
        public static string GeneralTab_SelectFolderDialog {
            get {
                return ResourceManager.GetString("GeneralTab_SelectFolderDialog", _resourceCulture);
            }
        }
        
        public static string GeneralTab_ShowAdsAndPromotions {
            get {
                return ResourceManager.GetString("GeneralTab_ShowAdsAndPromotions", _resourceCulture);
            }
        }
        
        public static string GeneralTab_StartMinimized {
            get {
                return ResourceManager.GetString("GeneralTab_StartMinimized", _resourceCulture);
            }
        }
        
        public static string GeneralTab_UpdateToPreRelease {
            get {
                return ResourceManager.GetString("GeneralTab_UpdateToPreRelease", _resourceCulture);
            }
        }
        
        /// <summary>
        /// GEOConverter_ follows GeneralTab_ because, with case ignored, "gen" sorts before "geo".
        /// Each of the four keys is read on its own, and nothing here ties one to another.
        /// </summary>
        public static string GEOConverter_East {
            get {
                return ResourceManager.GetString("GEOConverter_East", _resourceCulture);
            }
        }
        
        public static string GEOConverter_North {
            get {
                return ResourceManager.GetString("GEOConverter_North", _resourceCulture);
            }
        }
        
        public static string GEOConverter_South {
            get {
                return ResourceManager.GetString("GEOConverter_South", _resourceCulture);
            }
        }
        
        public static string GEOConverter_West {
            get {
                return ResourceManager.GetString("GEOConverter_West", _resourceCulture);
            }
        }

        public static string GridContainer_Author {
            get {
                return ResourceManager.GetString("GridContainer_Author", _resourceCulture);
            }
        }
        
        public static string GridContainer_Created {
            get {
                return ResourceManager.GetString("GridContainer_Created", _resourceCulture);
            }
        }
        
        public static string GridContainer_Notebook {
            get {
                return ResourceManager.GetString("GridContainer_Notebook", _resourceCulture);
            }
        }
        
        public static string GridContainer_Size {
            get {
                return ResourceManager.GetString("GridContainer_Size", _resourceCulture);
            }
        }

        public static string GridContainer_SourceUrl {
            get {
                return ResourceManager.GetString("GridContainer_SourceUrl", _resourceCulture);
            }
        }
        
        public static string GridContainer_SyncStat {
            get {
                return ResourceManager.GetString("GridContainer_SyncStat", _resourceCulture);
            }
        }
        
        public static string GridContainer_Title {
            get {
                return ResourceManager.GetString("GridContainer_Title", _resourceCulture);
            }
        }
        
        public static string GridContainer_Updated {
            get {
                return ResourceManager.GetString("GridContainer_Updated", _resourceCulture);
            }
        }
        
        /// <summary>
        /// GridContainerMenu_ comes after every GridContainer_ key because, with case ignored, the
        /// underscore in "GridContainer_" sorts before the 'm' of "GridContainerMenu".
        /// </summary>
        public static string GridContainerMenu_Delete {
            get {
                return ResourceManager.GetString("GridContainerMenu_Delete", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_ExportNotes {
            get {
                return ResourceManager.GetString("GridContainerMenu_ExportNotes", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_MergeNotes {
            get {
                return ResourceManager.GetString("GridContainerMenu_MergeNotes", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_MoveToNotebook {
            get {
                return ResourceManager.GetString("GridContainerMenu_MoveToNotebook", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_NewNote {
            get {
                return ResourceManager.GetString("GridContainerMenu_NewNote", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_OpenSeparate {
            get {
                return ResourceManager.GetString("GridContainerMenu_OpenSeparate", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_Tag {
            get {
                return ResourceManager.GetString("GridContainerMenu_Tag", _resourceCulture);
            }
        }
        
        public static string GridContainerMenu_Undelete {
            get {
                return ResourceManager.GetString("GridContainerMenu_Undelete", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The Group_ getters return the stored text as it is. Any placeholders inside it are left
        /// untouched here, because no formatting is applied after the lookup.
        /// </summary>
        public static string Group_DigitTitleValue {
            get {
                return ResourceManager.GetString("Group_DigitTitleValue", _resourceCulture);
            }
        }

        public static string Group_EmptyURL {
            get {
                return ResourceManager.GetString("Group_EmptyURL", _resourceCulture);
            }
        }
        
        public static string Group_SizePattern {
            get {
                return ResourceManager.GetString("Group_SizePattern", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The HotKeysTab_ keys start here. HotKeysTab_Plus and HotKeysTab_WindowsKey are separate
        /// entries, so a combined label built from them is assembled outside these getters.
        /// </summary>
        public static string HotKeysTab_CaptureScreen {
            get {
                return ResourceManager.GetString("HotKeysTab_CaptureScreen", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_CopySelection {
            get {
                return ResourceManager.GetString("HotKeysTab_CopySelection", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_FindInEvernote {
            get {
                return ResourceManager.GetString("HotKeysTab_FindInEvernote", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_Header {
            get {
                return ResourceManager.GetString("HotKeysTab_Header", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_NewNote {
            get {
                return ResourceManager.GetString("HotKeysTab_NewNote", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_PasteClipboard {
            get {
                return ResourceManager.GetString("HotKeysTab_PasteClipboard", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_Plus {
            get {
                return ResourceManager.GetString("HotKeysTab_Plus", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_PrintScreen {
            get {
                return ResourceManager.GetString("HotKeysTab_PrintScreen", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_UseAnotherKey {
            get {
                return ResourceManager.GetString("HotKeysTab_UseAnotherKey", _resourceCulture);
            }
        }
        
        public static string HotKeysTab_WindowsKey {
            get {
                return ResourceManager.GetString("HotKeysTab_WindowsKey", _resourceCulture);
            }
        }

        /// <summary>
        /// The HTMLTEMPLATE_ keys are all upper case, and their literals keep that casing exactly.
        /// They sort after HotKeysTab_ because, with case ignored, "ho" precedes "ht".
        /// </summary>
        public static string HTMLTEMPLATE_EXPORT {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_EXPORT", _resourceCulture);
            }
        }
        
        public static string HTMLTEMPLATE_EXPORT_NOTE {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_EXPORT_NOTE", _resourceCulture);
            }
        }
        
        public static string HTMLTEMPLATE_MAIL {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_MAIL", _resourceCulture);
            }
        }
        
        public static string HTMLTEMPLATE_MAIL_NOTE {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_MAIL_NOTE", _resourceCulture);
            }
        }
        
        /// <summary>
        /// HTMLTEMPLATE_MAIL_NOTE_TB sits between MAIL_NOTE and MAIL_TB because, after the shared
        /// "HTMLTEMPLATE_MAIL_", 'N' sorts before 'T'.
        /// </summary>
        public static string HTMLTEMPLATE_MAIL_NOTE_TB {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_MAIL_NOTE_TB", _resourceCulture);
            }
        }
        
        public static string HTMLTEMPLATE_MAIL_TB {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_MAIL_TB", _resourceCulture);
            }
        }
        
        public static string HTMLTEMPLATE_PRINT {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_PRINT", _resourceCulture);
            }
        }
        
        public static string HTMLTEMPLATE_PRINT_NOTE {
            get {
                return ResourceManager.GetString("HTMLTEMPLATE_PRINT_NOTE", _resourceCulture);
            }
        }
        
        /// <summary>
        /// Import_ keys come before ImportController_ keys for the same reason Export_ comes before
        /// ExportController_: with case ignored, the underscore sorts ahead of a letter.
        /// </summary>
        public static string Import_GeneralErrorMsg {
            get {
                return ResourceManager.GetString("Import_GeneralErrorMsg", _resourceCulture);
            }
        }

        public static string Import_LimitReachedMsg {
            get {
                return ResourceManager.GetString("Import_LimitReachedMsg", _resourceCulture);
            }
        }
        
        public static string ImportController_Filter {
            get {
                return ResourceManager.GetString("ImportController_Filter", _resourceCulture);
            }
        }
        
        public static string ImportController_ImportFreeNotes {
            get {
                return ResourceManager.GetString("ImportController_ImportFreeNotes", _resourceCulture);
            }
        }
        
        public static string ImportController_NotebookName {
            get {
                return ResourceManager.GetString("ImportController_NotebookName", _resourceCulture);
            }
        }
        
        /// <summary>
        /// ImportNotebook_DataImportSuccessful sorts ahead of the ImportNotebookDontFit_ keys
        /// because, with case ignored, the underscore precedes 'd'.
        /// </summary>
        public static string ImportNotebook_DataImportSuccessful {
            get {
                return ResourceManager.GetString("ImportNotebook_DataImportSuccessful", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The lowercase start of freeAlert and premiumAlert is part of each key, and the literal
        /// copies it exactly as in the property name.
        /// </summary>
        public static string ImportNotebookDontFit_freeAlert {
            get {
                return ResourceManager.GetString("ImportNotebookDontFit_freeAlert", _resourceCulture);
            }
        }

        public static string ImportNotebookDontFit_premiumAlert {
            get {
                return ResourceManager.GetString("ImportNotebookDontFit_premiumAlert", _resourceCulture);
            }
        }

        public static string ImportNotebookFitAlert {
            get {
                return ResourceManager.GetString("ImportNotebookFitAlert", _resourceCulture);
            }
        }
        
        public static string ImportNotebookLimitExceedAlert {
            get {
                return ResourceManager.GetString("ImportNotebookLimitExceedAlert", _resourceCulture);
            }
        }
        
        /// <summary>
        /// ImportOneNote_, ImportOneNoteDialog_ and ImportOneNoteDialogController_ are nested
        /// prefixes. Each shorter prefix ends in an underscore, which sorts before the letter that
        /// continues the longer one, so they appear shortest first.
        /// </summary>
        public static string ImportOneNote_ChooseSections {
            get {
                return ResourceManager.GetString("ImportOneNote_ChooseSections", _resourceCulture);
            }
        }
        
        public static string ImportOneNote_SelectNotebook {
            get {
                return ResourceManager.GetString("ImportOneNote_SelectNotebook", _resourceCulture);
            }
        }
        
        public static string ImportOneNote_SelectSections {
            get {
                return ResourceManager.GetString("ImportOneNote_SelectSections", _resourceCulture);
            }
        }
        
        public static string ImportOneNoteDialog_Back {
            get {
                return ResourceManager.GetString("ImportOneNoteDialog_Back", _resourceCulture);
            }
        }
        
        public static string ImportOneNoteDialog_Finish {
            get {
                return ResourceManager.GetString("ImportOneNoteDialog_Finish", _resourceCulture);
            }
        }
        
        public static string ImportOneNoteDialog_Next {
            get {
                return ResourceManager.GetString("ImportOneNoteDialog_Next", _resourceCulture);
            }
        }
        
        public static string ImportOneNoteDialog_Title {
            get {
                return ResourceManager.GetString("ImportOneNoteDialog_Title", _resourceCulture);
            }
        }
        
        public static string ImportOneNoteDialogController_MessageDontInstallOneNote {
            get {
                return ResourceManager.GetString("ImportOneNoteDialogController_MessageDontInstallOneNote", _resourceCulture);
            }
        }
        
        public static string ImportOneNoteDialogController_MessageDontInstallOneNote_Title {
            get {
                return ResourceManager.GetString("ImportOneNoteDialogController_MessageDontInstallOneNote_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        /// InserNotebook_Default keeps that exact spelling in both name and literal. It sorts
        /// before InsertHyperlink_ because at the sixth character 'N' precedes 't' when case is
        /// ignored.
        /// </summary>
        public static string InserNotebook_Default {
            get {
                return ResourceManager.GetString("InserNotebook_Default", _resourceCulture);
            }
        }
        
        public static string InsertHyperlink_WrongContent {
            get {
                return ResourceManager.GetString("InsertHyperlink_WrongContent", _resourceCulture);
            }
        }
        
        public static string InsertItemDialog_InsertSubtag {
            get {
                return ResourceManager.GetString("InsertItemDialog_InsertSubtag", _resourceCulture);
            }
        }
        
        public static string InsertItemDialog_Title {
            get {
                return ResourceManager.GetString("InsertItemDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        /// InsertNotebook_ is the largest group here. Each property in it does the same single
        /// lookup, so adding one means adding one entry and one matching getter.
        /// </summary>
        public static string InsertNotebook_CreationDate {
            get {
                return ResourceManager.GetString("InsertNotebook_CreationDate", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Description {
            get {
                return ResourceManager.GetString("InsertNotebook_Description", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_General {
            get {
                return ResourceManager.GetString("InsertNotebook_General", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Header {
            get {
                return ResourceManager.GetString("InsertNotebook_Header", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Identifier {
            get {
                return ResourceManager.GetString("InsertNotebook_Identifier", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_LocalOnly {
            get {
                return ResourceManager.GetString("InsertNotebook_LocalOnly", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_ModificationDate {
            get {
                return ResourceManager.GetString("InsertNotebook_ModificationDate", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Name {
            get {
                return ResourceManager.GetString("InsertNotebook_Name", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_NewestFirst {
            get {
                return ResourceManager.GetString("InsertNotebook_NewestFirst", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_OldestFirst {
            get {
                return ResourceManager.GetString("InsertNotebook_OldestFirst", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_PropertiesHeader {
            get {
                return ResourceManager.GetString("InsertNotebook_PropertiesHeader", _resourceCulture);
            }
        }
        
        /// <summary>
        /// InsertNotebook_Published and InsertNotebook_Publishing differ only in their endings and
        /// are separate entries, so each literal must keep its own ending.
        /// </summary>
        public static string InsertNotebook_Published {
            get {
                return ResourceManager.GetString("InsertNotebook_Published", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Publishing {
            get {
                return ResourceManager.GetString("InsertNotebook_Publishing", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_SharingUrl {
            get {
                return ResourceManager.GetString("InsertNotebook_SharingUrl", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_SortNotes {
            get {
                return ResourceManager.GetString("InsertNotebook_SortNotes", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Synchronized {
            get {
                return ResourceManager.GetString("InsertNotebook_Synchronized", _resourceCulture);
            }
        }
        
        public static string InsertNotebook_Type {
            get {
                return ResourceManager.GetString("InsertNotebook_Type", _resourceCulture);
            }
        }
        
        /// <summary>
        /// InsertNotebook_URL is written in capitals, unlike InsertNotebook_SharingUrl. Its literal
        /// keeps the capitals, and it sorts after Type because 'u' follows 't' when case is
        /// ignored.
        /// </summary>
        public static string InsertNotebook_URL {
            get {
                return ResourceManager.GetString("InsertNotebook_URL", _resourceCulture);
            }
        }
        
        /// <summary>
        /// InsertNotebookDialog_ keys follow the whole InsertNotebook_ group because, with case
        /// ignored, the underscore ending "InsertNotebook_" sorts before the 'd' of "Dialog".
        /// </summary>
        public static string InsertNotebookDialog_NameIsDuplicated {
            get {
                return ResourceManager.GetString("InsertNotebookDialog_NameIsDuplicated", _resourceCulture);
            }
        }
        
        public static string InsertNotebookDialog_NameIsIncorrect {
            get {
                return ResourceManager.GetString("InsertNotebookDialog_NameIsIncorrect", _resourceCulture);
            }
        }
        
        public static string InsertSavedSearch_Name {
            get {
                return ResourceManager.GetString("InsertSavedSearch_Name", _resourceCulture);
            }
        }
        
        public static string InsertSavedSearch_Query {
            get {
                return ResourceManager.GetString("InsertSavedSearch_Query", _resourceCulture);
            }
        }
        
        public static string InsertTableDialog_Columns {
            get {
                return ResourceManager.GetString("InsertTableDialog_Columns", _resourceCulture);
            }
        }
        
        public static string InsertTableDialog_Rows {
            get {
                return ResourceManager.GetString("InsertTableDialog_Rows", _resourceCulture);
            }
        }
        
        public static string InsertTableDialog_TableSizeError {
            get {
                return ResourceManager.GetString("InsertTableDialog_TableSizeError", _resourceCulture);
            }
        }
        
        public static string InsertTableDialog_Title {
            get {
                return ResourceManager.GetString("InsertTableDialog_Title", _resourceCulture);
            }
        }
        
        public static string InsertTableDialog_Width {
            get {
                return ResourceManager.GetString("InsertTableDialog_Width", _resourceCulture);
            }
        }
        
        /// <summary>
        /// The WidthType_ keys add a second underscore-separated segment. That segment is part of
        /// the literal like any other character, so both properties still follow the rule that the
        /// key equals the property name.
        /// </summary>
        public static string InsertTableDialog_WidthType_Percents {
            get {
                return ResourceManager.GetString("InsertTableDialog_WidthType_Percents", _resourceCulture);
            }
        }
        
        public static string InsertTableDialog_WidthType_Pixels {
            get {
                return ResourceManager.GetString("InsertTableDialog_WidthType_Pixels", _resourceCulture);
            }
        }
    }
}
