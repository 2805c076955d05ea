namespace Evernote.UI.Properties {
    public partial class Resources {
        public static string SignInDialog_TransportError {
            get {
                return ResourceManager.GetString("SignInDialog_TransportError", _resourceCulture);
            }
        }
        
        public static string SignInDialog_UnknownError {
            get {
                return ResourceManager.GetString("SignInDialog_UnknownError", _resourceCulture);
            }
        }
        
        public static string SignInDialog_UserName {
            get {
                return ResourceManager.GetString("SignInDialog_UserName", _resourceCulture);
            }
        }
        
        public static string SignInDialog_WrongPassword {
            get {
                return ResourceManager.GetString("SignInDialog_WrongPassword", _resourceCulture);
            }
        }
        
        public static string SignInDialog_WrongPasswordOrUsername {
            get {
                return ResourceManager.GetString("SignInDialog_WrongPasswordOrUsername", _resourceCulture);
            }
        }
        
        public static string SignInDialog_WrongUsername {
            get {
                return ResourceManager.GetString("SignInDialog_WrongUsername", _resourceCulture);
            }
        }
        
        public static string SoftwareUpdateController_CantDownloadUpdate {
            get {
                return ResourceManager.GetString("SoftwareUpdateController_CantDownloadUpdate", _resourceCulture);
            }
        }
        
        public static string SoftwareUpdateForm_CancelButton {
            get {
                return ResourceManager.GetString("SoftwareUpdateForm_CancelButton", _resourceCulture);
            }
        }
        
        public static string SoftwareUpdateForm_DownloadButton {
            get {
                return ResourceManager.GetString("SoftwareUpdateForm_DownloadButton", _resourceCulture);
            }
        }
        
        public static string SoftwareUpdateForm_InstallButton {
            get {
                return ResourceManager.GetString("SoftwareUpdateForm_InstallButton", _resourceCulture);
            }
        }
        
        public static string SoftwareUpdateForm_Title {
            get {
                return ResourceManager.GetString("SoftwareUpdateForm_Title", _resourceCulture);
            }
        }
        
        public static string SoftwareUpdateForm_UpdatesFoundFormat {
            get {
                return ResourceManager.GetString("SoftwareUpdateForm_UpdatesFoundFormat", _resourceCulture);
            }
        }
        
        public static string SpellingTab_ApplicationLanguage {
            get {
                return ResourceManager.GetString("SpellingTab_ApplicationLanguage", _resourceCulture);
            }
        }
        
        public static string SpellingTab_DefaultLanguage {
            get {
                return ResourceManager.GetString("SpellingTab_DefaultLanguage", _resourceCulture);
            }
        }
        
        public static string SpellingTab_PreferredLanguages {
            get {
                return ResourceManager.GetString("SpellingTab_PreferredLanguages", _resourceCulture);
            }
        }
        
        public static string SpellingTab_SpellAsYouType {
            get {
                return ResourceManager.GetString("SpellingTab_SpellAsYouType", _resourceCulture);
            }
        }
        
        public static string SpellingTab_SpellCheckLang {
            get {
                return ResourceManager.GetString("SpellingTab_SpellCheckLang", _resourceCulture);
            }
        }
        
        public static string StylableControl_AlignCenter {
            get {
                return ResourceManager.GetString("StylableControl_AlignCenter", _resourceCulture);
            }
        }
        
        public static string StylableControl_AlignJustify {
            get {
                return ResourceManager.GetString("StylableControl_AlignJustify", _resourceCulture);
            }
        }
        
        public static string StylableControl_AlignLeft {
            get {
                return ResourceManager.GetString("StylableControl_AlignLeft", _resourceCulture);
            }
        }
        
        public static string StylableControl_AlignRight {
            get {
                return ResourceManager.GetString("StylableControl_AlignRight", _resourceCulture);
            }
        }
        
        public static string StylableControl_Bold {
            get {
                return ResourceManager.GetString("StylableControl_Bold", _resourceCulture);
            }
        }
        
        public static string StylableControl_Brush {
            get {
                return ResourceManager.GetString("StylableControl_Brush", _resourceCulture);
            }
        }
        
        public static string StylableControl_Bulleted_List {
            get {
                return ResourceManager.GetString("StylableControl_Bulleted_List", _resourceCulture);
            }
        }
        
        public static string StylableControl_Cutter {
            get {
                return ResourceManager.GetString("StylableControl_Cutter", _resourceCulture);
            }
        }
        
        public static string StylableControl_Indent {
            get {
                return ResourceManager.GetString("StylableControl_Indent", _resourceCulture);
            }
        }
        
        public static string StylableControl_Italic {
            get {
                return ResourceManager.GetString("StylableControl_Italic", _resourceCulture);
            }
        }
        
        public static string StylableControl_Numbered_List {
            get {
                return ResourceManager.GetString("StylableControl_Numbered_List", _resourceCulture);
            }
        }
        
        public static string StylableControl_Outdent {
            get {
                return ResourceManager.GetString("StylableControl_Outdent", _resourceCulture);
            }
        }
        
        public static string StylableControl_Pen {
            get {
                return ResourceManager.GetString("StylableControl_Pen", _resourceCulture);
            }
        }
        
        public static string StylableControl_PenWidth1 {
            get {
                return ResourceManager.GetString("StylableControl_PenWidth1", _resourceCulture);
            }
        }
        
        public static string StylableControl_PenWidth2 {
            get {
                return ResourceManager.GetString("StylableControl_PenWidth2", _resourceCulture);
            }
        }
        
        public static string StylableControl_PenWidth3 {
            get {
                return ResourceManager.GetString("StylableControl_PenWidth3", _resourceCulture);
            }
        }
        
        public static string StylableControl_PenWidth4 {
            get {
                return ResourceManager.GetString("StylableControl_PenWidth4", _resourceCulture);
            }
        }
        
        public static string StylableControl_PenWidth5 {
            get {
                return ResourceManager.GetString("StylableControl_PenWidth5", _resourceCulture);
            }
        }
        
        public static string StylableControl_PenWidth6 {
            get {
                return ResourceManager.GetString("StylableControl_PenWidth6", _resourceCulture);
            }
        }
        
        public static string StylableControl_RecoShape {
            get {
                return ResourceManager.GetString("StylableControl_RecoShape", _resourceCulture);
            }
        }
        
        public static string StylableControl_Redo {
            get {
                return ResourceManager.GetString("StylableControl_Redo", _resourceCulture);
            }
        }
        
        public static string StylableControl_Ruler {
            get {
                return ResourceManager.GetString("StylableControl_Ruler", _resourceCulture);
            }
        }
        
        public static string StylableControl_Selector {
            get {
                return ResourceManager.GetString("StylableControl_Selector", _resourceCulture);
            }
        }
        
        public static string StylableControl_Strikethrough {
            get {
                return ResourceManager.GetString("StylableControl_Strikethrough", _resourceCulture);
            }
        }
        
        public static string StylableControl_Table {
            get {
                return ResourceManager.GetString("StylableControl_Table", _resourceCulture);
            }
        }
        
        public static string StylableControl_To_Do {
            get {
                return ResourceManager.GetString("StylableControl_To_Do", _resourceCulture);
            }
        }
        
        public static string StylableControl_Underlined {
            get {
                return ResourceManager.GetString("StylableControl_Underlined", _resourceCulture);
            }
        }
        
        public static string StylableControl_Undo {
            get {
                return ResourceManager.GetString("StylableControl_Undo", _resourceCulture);
            }
        }
        
        public static string SyncInformation_NotesUploaded {
            get {
                return ResourceManager.GetString("SyncInformation_NotesUploaded", _resourceCulture);
            }
        }
        
        public static string SyncInformation_PasswordInvalid {
            get {
                return ResourceManager.GetString("SyncInformation_PasswordInvalid", _resourceCulture);
            }
        }
        
        public static string SyncLog_Title {
            get {
                return ResourceManager.GetString("SyncLog_Title", _resourceCulture);
            }
        }
        
        public static string SyncMenu_ShowLog {
            get {
                return ResourceManager.GetString("SyncMenu_ShowLog", _resourceCulture);
            }
        }
        
        public static string SyncPanel_Password {
            get {
                return ResourceManager.GetString("SyncPanel_Password", _resourceCulture);
            }
        }
        
        public static string SyncPanel_UserName {
            get {
                return ResourceManager.GetString("SyncPanel_UserName", _resourceCulture);
            }
        }
        
        public static string SyncStatus_Authenticating {
            get {
                return ResourceManager.GetString("SyncStatus_Authenticating", _resourceCulture);
            }
        }
        
        public static string SyncStatus_Cancelled {
            get {
                return ResourceManager.GetString("SyncStatus_Cancelled", _resourceCulture);
            }
        }
        
        public static string SyncStatus_Complete {
            get {
                return ResourceManager.GetString("SyncStatus_Complete", _resourceCulture);
            }
        }
        
        public static string SyncStatus_Failed {
            get {
                return ResourceManager.GetString("SyncStatus_Failed", _resourceCulture);
            }
        }
        
        public static string SyncStatus_LoadChangesList {
            get {
                return ResourceManager.GetString("SyncStatus_LoadChangesList", _resourceCulture);
            }
        }
        
        public static string SyncStatus_SyncClientItems {
            get {
                return ResourceManager.GetString("SyncStatus_SyncClientItems", _resourceCulture);
            }
        }
        
        public static string SyncStatus_SyncServerItems {
            get {
                return ResourceManager.GetString("SyncStatus_SyncServerItems", _resourceCulture);
            }
        }
        
        public static string SyncTab_AutoSync {
            get {
                return ResourceManager.GetString("SyncTab_AutoSync", _resourceCulture);
            }
        }
        
        public static string SyncTab_AutoSync_1 {
            get {
                return ResourceManager.GetString("SyncTab_AutoSync_1", _resourceCulture);
            }
        }
        
        public static string SyncTab_AutoSync_2 {
            get {
                return ResourceManager.GetString("SyncTab_AutoSync_2", _resourceCulture);
            }
        }
        
        public static string SyncTab_AutoSync_3 {
            get {
                return ResourceManager.GetString("SyncTab_AutoSync_3", _resourceCulture);
            }
        }
        
        public static string SyncTab_AutoSync_4 {
            get {
                return ResourceManager.GetString("SyncTab_AutoSync_4", _resourceCulture);
            }
        }
        
        public static string SyncTab_EnableSyncNotifications {
            get {
                return ResourceManager.GetString("SyncTab_EnableSyncNotifications", _resourceCulture);
            }
        }
        
        public static string SyncTab_GeneralGroup {
            get {
                return ResourceManager.GetString("SyncTab_GeneralGroup", _resourceCulture);
            }
        }
        
        public static string SyncTab_LastSync {
            get {
                return ResourceManager.GetString("SyncTab_LastSync", _resourceCulture);
            }
        }
        
        public static string SyncTab_Password {
            get {
                return ResourceManager.GetString("SyncTab_Password", _resourceCulture);
            }
        }
        
        public static string SyncTab_RememberPassword {
            get {
                return ResourceManager.GetString("SyncTab_RememberPassword", _resourceCulture);
            }
        }
        
        public static string SyncTab_StatisticsGroup {
            get {
                return ResourceManager.GetString("SyncTab_StatisticsGroup", _resourceCulture);
            }
        }
        
        public static string SyncTab_UserName {
            get {
                return ResourceManager.GetString("SyncTab_UserName", _resourceCulture);
            }
        }
        
        public static string SyncTab_WarnMeWhileSyncing {
            get {
                return ResourceManager.GetString("SyncTab_WarnMeWhileSyncing", _resourceCulture);
            }
        }
        
        public static string TagController_TagsMaxTitle {
            get {
                return ResourceManager.GetString("TagController_TagsMaxTitle", _resourceCulture);
            }
        }
        
        public static string TagList_RootElement {
            get {
                return ResourceManager.GetString("TagList_RootElement", _resourceCulture);
            }
        }
        
        public static string TagList_TagNameIsIncorrect {
            get {
                return ResourceManager.GetString("TagList_TagNameIsIncorrect", _resourceCulture);
            }
        }
        
        public static string TagListController_NewTagLabel {
            get {
                return ResourceManager.GetString("TagListController_NewTagLabel", _resourceCulture);
            }
        }
        
        public static string Tags_CircularReferenceError {
            get {
                return ResourceManager.GetString("Tags_CircularReferenceError", _resourceCulture);
            }
        }
        
        public static string Tags_EmptyMessage {
            get {
                return ResourceManager.GetString("Tags_EmptyMessage", _resourceCulture);
            }
        }
        
        public static string Tags_NoTagsAssign {
            get {
                return ResourceManager.GetString("Tags_NoTagsAssign", _resourceCulture);
            }
        }
        
        public static string TagsMenu_CreateSubTag {
            get {
                return ResourceManager.GetString("TagsMenu_CreateSubTag", _resourceCulture);
            }
        }
        
        public static string TagsMenu_CreateTag {
            get {
                return ResourceManager.GetString("TagsMenu_CreateTag", _resourceCulture);
            }
        }
        
        public static string TagsMenu_DeleteTag {
            get {
                return ResourceManager.GetString("TagsMenu_DeleteTag", _resourceCulture);
            }
        }
        
        public static string TagsMenu_DeleteTags {
            get {
                return ResourceManager.GetString("TagsMenu_DeleteTags", _resourceCulture);
            }
        }
        
        public static string TagsMenu_HideUnusedTags {
            get {
                return ResourceManager.GetString("TagsMenu_HideUnusedTags", _resourceCulture);
            }
        }
        
        public static string TagsMenu_RenameTag {
            get {
                return ResourceManager.GetString("TagsMenu_RenameTag", _resourceCulture);
            }
        }
        
        public static string TagsMenu_SortByName {
            get {
                return ResourceManager.GetString("TagsMenu_SortByName", _resourceCulture);
            }
        }
        
        public static string TagsMenu_SortByNoteCount {
            get {
                return ResourceManager.GetString("TagsMenu_SortByNoteCount", _resourceCulture);
            }
        }
        
        public static string ThumbnailView_UseAutoZoom {
            get {
                return ResourceManager.GetString("ThumbnailView_UseAutoZoom", _resourceCulture);
            }
        }
        
        public static string Toolbar_AllNotesBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_AllNotesBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_ContextMenu_IconAndText {
            get {
                return ResourceManager.GetString("Toolbar_ContextMenu_IconAndText", _resourceCulture);
            }
        }
        
        public static string Toolbar_ContextMenu_IconOnly {
            get {
                return ResourceManager.GetString("Toolbar_ContextMenu_IconOnly", _resourceCulture);
            }
        }
        
        public static string Toolbar_ContextMenu_TextOnly {
            get {
                return ResourceManager.GetString("Toolbar_ContextMenu_TextOnly", _resourceCulture);
            }
        }
        
        public static string Toolbar_DeleteBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_DeleteBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_EmailNoteBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_EmailNoteBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_HideNoteInfoBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_HideNoteInfoBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_InkNoteBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_InkNoteBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_NewNoteBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_NewNoteBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_PrintNoteBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_PrintNoteBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_QuotaStatus_label {
            get {
                return ResourceManager.GetString("Toolbar_QuotaStatus_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_ShowNoteInfoBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_ShowNoteInfoBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_SyncBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_SyncBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_SyncBtn_tooltip {
            get {
                return ResourceManager.GetString("Toolbar_SyncBtn_tooltip", _resourceCulture);
            }
        }
        
        public static string Toolbar_TrunkBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_TrunkBtn_label", _resourceCulture);
            }
        }
        
        public static string Toolbar_TrunkBtn_tooltip {
            get {
                return ResourceManager.GetString("Toolbar_TrunkBtn_tooltip", _resourceCulture);
            }
        }
        
        public static string Toolbar_WebCamNoteBtn_label {
            get {
                return ResourceManager.GetString("Toolbar_WebCamNoteBtn_label", _resourceCulture);
            }
        }
        
        public static string Trash {
            get {
                return ResourceManager.GetString("Trash", _resourceCulture);
            }
        }
        
        public static string TrashNoteCount {
            get {
                return ResourceManager.GetString("TrashNoteCount", _resourceCulture);
            }
        }
        
        public static string TrashPanel_AreYouSure {
            get {
                return ResourceManager.GetString("TrashPanel_AreYouSure", _resourceCulture);
            }
        }
        
        public static string TrashPanel_Clear {
            get {
                return ResourceManager.GetString("TrashPanel_Clear", _resourceCulture);
            }
        }
        
        public static string TrashPanel_Restore {
            get {
                return ResourceManager.GetString("TrashPanel_Restore", _resourceCulture);
            }
        }
        
        public static string TrunkBrowser_Title {
            get {
                return ResourceManager.GetString("TrunkBrowser_Title", _resourceCulture);
            }
        }
        
        public static string Updater_UpdatesAreNotFound {
            get {
                return ResourceManager.GetString("Updater_UpdatesAreNotFound", _resourceCulture);
            }
        }
        
        public static string Updater_UpdatesAreNotFound_Title {
            get {
                return ResourceManager.GetString("Updater_UpdatesAreNotFound_Title", _resourceCulture);
            }
        }
        
        public static string Updater_VersionNotFoundErrorMessage {
            get {
                return ResourceManager.GetString("Updater_VersionNotFoundErrorMessage", _resourceCulture);
            }
        }
        
        public static string UpgradeAccount_NoteHistory {
            get {
                return ResourceManager.GetString("UpgradeAccount_NoteHistory", _resourceCulture);
            }
        }
        
        public static string UpgradeAccount_NoteHistoryTitle {
            get {
                return ResourceManager.GetString("UpgradeAccount_NoteHistoryTitle", _resourceCulture);
            }
        }
        
        public static string UpgradeAccountQuestion {
            get {
                return ResourceManager.GetString("UpgradeAccountQuestion", _resourceCulture);
            }
        }
        
        public static string WarningForPreReleaseVersionMsg {
            get {
                return ResourceManager.GetString("WarningForPreReleaseVersionMsg", _resourceCulture);
            }
        }
        
        public static string WebCamCaptureDialog_AddToEnBtn {
            get {
                return ResourceManager.GetString("WebCamCaptureDialog_AddToEnBtn", _resourceCulture);
            }
        }
        
        public static string WebCamCaptureDialog_CaptureBtn {
            get {
                return ResourceManager.GetString("WebCamCaptureDialog_CaptureBtn", _resourceCulture);
            }
        }
        
        public static string WebCamCaptureDialog_DiscardBtn {
            get {
                return ResourceManager.GetString("WebCamCaptureDialog_DiscardBtn", _resourceCulture);
            }
        }
        
        public static string WebCamCaptureDialog_ReCaptureBtn {
            get {
                return ResourceManager.GetString("WebCamCaptureDialog_ReCaptureBtn", _resourceCulture);
            }
        }
        
        public static string WebCamCaptureDialog_Title {
            get {
                return ResourceManager.GetString("WebCamCaptureDialog_Title", _resourceCulture);
            }
        }
        
        public static string WebCamCaptureDialog_WebCamNotAvailable {
            get {
                return ResourceManager.GetString("WebCamCaptureDialog_WebCamNotAvailable", _resourceCulture);
            }
        }

        public static string AboutDialog_VersionFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, AboutDialog_Version, arg0, arg1);
        }
        
        public static string AccountUsage_DaysLeftInCycleFormat(object arg0) {
            return string.Format(_resourceCulture, AccountUsage_DaysLeftInCycle, arg0);
        }
        
        public static string AssignTagsDialog_SelectedTagsFormat(object arg0) {
            return string.Format(_resourceCulture, AssignTagsDialog_SelectedTags, arg0);
        }
        
        public static string CantOpenDatabaseFormat(object arg0) {
            return string.Format(_resourceCulture, CantOpenDatabase, arg0);
        }
        
        public static string ChromeBrowser_AccountCreatedFormat(object arg0) {
            return string.Format(_resourceCulture, ChromeBrowser_AccountCreated, arg0);
        }
        
        public static string CreateSavedSearch_ContainsFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, CreateSavedSearch_Contains, arg0, arg1);
        }
        
        public static string CreateSavedSearch_MatchingFollowingFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, CreateSavedSearch_MatchingFollowing, arg0, arg1);
        }
        
        public static string CreateSavedSearch_NotesFromFormat(object arg0) {
            return string.Format(_resourceCulture, CreateSavedSearch_NotesFrom, arg0);
        }
        
        public static string CreateSavedSearch_SearchExistFormat(object arg0) {
            return string.Format(_resourceCulture, CreateSavedSearch_SearchExist, arg0);
        }
        
        public static string DeleteSavedSearch_DeleteMessageFormat(object arg0) {
            return string.Format(_resourceCulture, DeleteSavedSearch_DeleteMessage, arg0);
        }
        
        public static string DeleteTagDialog_HeaderFormat(object arg0) {
            return string.Format(_resourceCulture, DeleteTagDialog_Header, arg0);
        }
        
        public static string DeleteTagsDialog_HeaderFormat(object arg0) {
            return string.Format(_resourceCulture, DeleteTagsDialog_Header, arg0);
        }
        
        public static string dnd_CreateNewNoteFormat(object arg0) {
            return string.Format(_resourceCulture, dnd_CreateNewNote, arg0);
        }
        
        public static string dnd_CreateNoteTagFormat(object arg0) {
            return string.Format(_resourceCulture, dnd_CreateNoteTag, arg0);
        }
        
        public static string dnd_NoteToNotebooksFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, dnd_NoteToNotebooks, arg0, arg1);
        }
        
        public static string dnd_NoteToTagsFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, dnd_NoteToTags, arg0, arg1);
        }
        
        public static string dnd_NoteToTrashFormat(object arg0) {
            return string.Format(_resourceCulture, dnd_NoteToTrash, arg0);
        }
        
        public static string dnd_TagToGroupFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, dnd_TagToGroup, arg0, arg1);
        }
        
        public static string dnd_TagToNoteFormat(object arg0) {
            return string.Format(_resourceCulture, dnd_TagToNote, arg0);
        }
        
        public static string dnd_TagToTagFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, dnd_TagToTag, arg0, arg1);
        }
        
        public static string dnd_TopLevelTagFormat(object arg0) {
            return string.Format(_resourceCulture, dnd_TopLevelTag, arg0);
        }
        
        public static string DropFileOnShortcut_ErrorMaxSizeFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, DropFileOnShortcut_ErrorMaxSize, arg0, arg1);
        }
        
        public static string DropFileOnShortcut_ErrorNotLoggedInFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, DropFileOnShortcut_ErrorNotLoggedIn, arg0, arg1);
        }
        
        public static string EmailNoteDialog_DefaultSubjectFormat(object arg0) {
            return string.Format(_resourceCulture, EmailNoteDialog_DefaultSubject, arg0);
        }
        
        public static string EmailNoteDialog_DefaultSubjectMultiFormat(object arg0) {
            return string.Format(_resourceCulture, EmailNoteDialog_DefaultSubjectMulti, arg0);
        }
        
        public static string EmailNoteDialog_ExceedsMaximumSizeFormat(object arg0, object arg1, object arg2) {
            return string.Format(_resourceCulture, EmailNoteDialog_ExceedsMaximumSize, arg0, arg1, arg2);
        }
        
        public static string EmailNoteDialog_FailedTextFormat(object arg0) {
            return string.Format(_resourceCulture, EmailNoteDialog_FailedText, arg0);
        }
        
        public static string EmailNoteDialog_NotesFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, EmailNoteDialog_Notes, arg0, arg1);
        }
        
        public static string EmailNoteDialog_SuccessFormat(object arg0) {
            return string.Format(_resourceCulture, EmailNoteDialog_Success, arg0);
        }
        
        public static string ENScript_Error_WrongUserFormat(object arg0) {
            return string.Format(_resourceCulture, ENScript_Error_WrongUser, arg0);
        }
        
        public static string ExportController_ExportInformationFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, ExportController_ExportInformation, arg0, arg1);
        }
        
        public static string GridContainerMenu_DeleteFormat(object arg0) {
            return string.Format(_resourceCulture, GridContainerMenu_Delete, arg0);
        }
        
        public static string GridContainerMenu_ExportNotesFormat(object arg0) {
            return string.Format(_resourceCulture, GridContainerMenu_ExportNotes, arg0);
        }
        
        public static string GridContainerMenu_UndeleteFormat(object arg0) {
            return string.Format(_resourceCulture, GridContainerMenu_Undelete, arg0);
        }
        
        public static string Group_SizePatternFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, Group_SizePattern, arg0, arg1);
        }
        
        public static string ImportNotebookDontFit_freeAlertFormat(object arg0) {
            return string.Format(_resourceCulture, ImportNotebookDontFit_freeAlert, arg0);
        }
        
        public static string ImportNotebookDontFit_premiumAlertFormat(object arg0) {
            return string.Format(_resourceCulture, ImportNotebookDontFit_premiumAlert, arg0);
        }
        
        public static string ImportNotebookFitAlertFormat(object arg0) {
            return string.Format(_resourceCulture, ImportNotebookFitAlert, arg0);
        }
        
        public static string ImportNotebookLimitExceedAlertFormat(object arg0) {
            return string.Format(_resourceCulture, ImportNotebookLimitExceedAlert, arg0);
        }
        
        public static string InsertItemDialog_InsertSubtagFormat(object arg0) {
            return string.Format(_resourceCulture, InsertItemDialog_InsertSubtag, arg0);
        }
        
        public static string InsertNotebookDialog_NameIsDuplicatedFormat(object arg0) {
            return string.Format(_resourceCulture, InsertNotebookDialog_NameIsDuplicated, arg0);
        }
        
        public static string InsertTagDialog_TagExistsFormat(object arg0) {
            return string.Format(_resourceCulture, InsertTagDialog_TagExists, arg0);
        }
        
        public static string LocationDialog_AltitudeLimitMessageFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, LocationDialog_AltitudeLimitMessage, arg0, arg1);
        }
        
        public static string LocationDialog_LatitudeLimitMessageFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, LocationDialog_LatitudeLimitMessage, arg0, arg1);
        }
        
        public static string LocationDialog_LongitudeLimitMessageFormat(object arg0, object arg1) {
            return string.Format(_resourceCulture, LocationDialog_LongitudeLimitMessage, arg0, arg1);
        }
        
        public static string MessageBox_CreateConfirm31DBCopy_InfoFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_CreateConfirm31DBCopy_Info, arg0);
        }
        
        public static string MessageBox_DeleteNote_InfoFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_DeleteNote_Info, arg0);
        }
        
        public static string MessageBox_DeleteNote_InfoBoldFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_DeleteNote_InfoBold, arg0);
        }
        
        public static string MessageBox_DeleteNotebook_InfoBoldFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_DeleteNotebook_InfoBold, arg0);
        }
        
        public static string MessageBox_DeleteNoteFromTrash_InfoBoldFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_DeleteNoteFromTrash_InfoBold, arg0);
        }
        
        public static string MessageBox_DeleteNoteToTrash_InfoBoldFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_DeleteNoteToTrash_InfoBold, arg0);
        }
        
        public static string MessageBox_DeleteTags_InfoBoldFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBox_DeleteTags_InfoBold, arg0);
        }
        
        public static string MessageBoxController_ConfirmFileReplacement_BigFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBoxController_ConfirmFileReplacement_Big, arg0);
        }
        
        public static string MessageBoxController_CreateDeleteSavedSearchMessageBox_TextFormat(object arg0) {
            return string.Format(_resourceCulture, MessageBoxController_CreateDeleteSavedSearchMessageBox_Text, arg0);
        }
        
        public static string NotebookList_NotebookExistFormat(object arg0) {
            return string.Format(_resourceCulture, NotebookList_NotebookExist, arg0);
        }
        
        public static string NotebookListController_LastNonLocalFormat(object arg0) {
            return string.Format(_resourceCulture, NotebookListController_LastNonLocal, arg0);
        }
        
        public static string NoteLimit_AnyUserModifyAttachmentFormat(object arg0) {
            return string.Format(_resourceCulture, NoteLimit_AnyUserModifyAttachment, arg0);
        }
        
        public static string NoteLimit_FreeUserImportNoteFormat(object arg0) {
            return string.Format(_resourceCulture, NoteLimit_FreeUserImportNote, arg0);
        }
        
        public static string OneNoteImport_CreateNoteFormat(object arg0) {
            return string.Format(_resourceCulture, OneNoteImport_CreateNote, arg0);
        }
        
        public static string OneNoteImport_CreateNotebookFormat(object arg0) {
            return string.Format(_resourceCulture, OneNoteImport_CreateNotebook, arg0);
        }
        
        public static string OneNoteImport_SelectSectionsInformationFormat(object arg0) {
            return string.Format(_resourceCulture, OneNoteImport_SelectSectionsInformation, arg0);
        }
        
        public static string Proxy_InformationFormat(object arg0, object arg1, object arg2) {
            return string.Format(_resourceCulture, Proxy_Information, arg0, arg1, arg2);
        }
        
        public static string QueryDefinitionPanel_ViewingFormat(object arg0) {
            return string.Format(_resourceCulture, QueryDefinitionPanel_Viewing, arg0);
        }
        
        public static string QueryMatchingFormat(object arg0) {
            return string.Format(_resourceCulture, QueryMatching, arg0);
        }
        
        public static string RegexValidationRule_TextShouldBeLongerFormat(object arg0) {
            return string.Format(_resourceCulture, RegexValidationRule_TextShouldBeLonger, arg0);
        }
    }
}
