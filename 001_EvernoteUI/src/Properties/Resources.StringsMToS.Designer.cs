namespace Evernote.UI.Properties {
    public partial class Resources {
        
        public static string MessageBoxController_WrongFileType_Small {
            get {
                return ResourceManager.GetString("MessageBoxController_WrongFileType_Small", _resourceCulture);
            }
        }
        
        public static string MessageBoxController_WrongHotKey {
            get {
                return ResourceManager.GetString("MessageBoxController_WrongHotKey", _resourceCulture);
            }
        }
        
        public static string MessageBoxDelete_TagInfo {
            get {
                return ResourceManager.GetString("MessageBoxDelete_TagInfo", _resourceCulture);
            }
        }
        
        public static string MessageDelete_CheckBoxOffer {
            get {
                return ResourceManager.GetString("MessageDelete_CheckBoxOffer", _resourceCulture);
            }
        }
        
        public static string NATIVE_INKRECO_ALLRIGHTSRESERVED {
            get {
                return ResourceManager.GetString("NATIVE_INKRECO_ALLRIGHTSRESERVED", _resourceCulture);
            }
        }
        
        public static string NATIVE_INKRECO_EVERNOTECOPYRIGHT {
            get {
                return ResourceManager.GetString("NATIVE_INKRECO_EVERNOTECOPYRIGHT", _resourceCulture);
            }
        }
        
        public static string NATIVE_MAILNOTE_NODEFMAILCLIENT {
            get {
                return ResourceManager.GetString("NATIVE_MAILNOTE_NODEFMAILCLIENT", _resourceCulture);
            }
        }

        public static string NATIVE_NOTE_UNTITLEDNOTE {
            get {
                return ResourceManager.GetString("NATIVE_NOTE_UNTITLEDNOTE", _resourceCulture);
            }
        }
        
        public static string NATIVE_NOTEMERGER_AUTHOR {
            get {
                return ResourceManager.GetString("NATIVE_NOTEMERGER_AUTHOR", _resourceCulture);
            }
        }
        
        public static string NATIVE_NOTEMERGER_MAP {
            get {
                return ResourceManager.GetString("NATIVE_NOTEMERGER_MAP", _resourceCulture);
            }
        }
        
        public static string NATIVE_NOTEMERGER_SOURCEURL {
            get {
                return ResourceManager.GetString("NATIVE_NOTEMERGER_SOURCEURL", _resourceCulture);
            }
        }
        
        public static string NATIVE_SCREENCAPTURE_DESKTOPTITLE {
            get {
                return ResourceManager.GetString("NATIVE_SCREENCAPTURE_DESKTOPTITLE", _resourceCulture);
            }
        }
        
        public static string NATIVE_SCREENCAPTURE_RECTSIZETIP {
            get {
                return ResourceManager.GetString("NATIVE_SCREENCAPTURE_RECTSIZETIP", _resourceCulture);
            }
        }
        
        public static string NATIVE_SCREENCAPTURE_WINDOWTITLE {
            get {
                return ResourceManager.GetString("NATIVE_SCREENCAPTURE_WINDOWTITLE", _resourceCulture);
            }
        }
        
        public static string NoSelectedNotes_Text {
            get {
                return ResourceManager.GetString("NoSelectedNotes_Text", _resourceCulture);
            }
        }
        
        public static string Notebook_DescriptionInvalidText {
            get {
                return ResourceManager.GetString("Notebook_DescriptionInvalidText", _resourceCulture);
            }
        }
        
        public static string Notebook_NameInvalidText {
            get {
                return ResourceManager.GetString("Notebook_NameInvalidText", _resourceCulture);
            }
        }
        
        public static string Notebook_UriInvalidText {
            get {
                return ResourceManager.GetString("Notebook_UriInvalidText", _resourceCulture);
            }
        }
        
        public static string NotebookController_NotebooksMaxTitle {
            get {
                return ResourceManager.GetString("NotebookController_NotebooksMaxTitle", _resourceCulture);
            }
        }
        
        public static string NotebookList_NotebookExist {
            get {
                return ResourceManager.GetString("NotebookList_NotebookExist", _resourceCulture);
            }
        }
        
        public static string NotebookList_RootElement {
            get {
                return ResourceManager.GetString("NotebookList_RootElement", _resourceCulture);
            }
        }
        
        public static string NotebookListController_LastNonLocal {
            get {
                return ResourceManager.GetString("NotebookListController_LastNonLocal", _resourceCulture);
            }
        }
        
        public static string NotebooksList_Header {
            get {
                return ResourceManager.GetString("NotebooksList_Header", _resourceCulture);
            }
        }
        
        public static string NotebooksMenu_CreateNotebook {
            get {
                return ResourceManager.GetString("NotebooksMenu_CreateNotebook", _resourceCulture);
            }
        }
        
        public static string NotebooksMenu_DeleteNotebook {
            get {
                return ResourceManager.GetString("NotebooksMenu_DeleteNotebook", _resourceCulture);
            }
        }
        
        public static string NotebooksMenu_ExportNotesNotebook {
            get {
                return ResourceManager.GetString("NotebooksMenu_ExportNotesNotebook", _resourceCulture);
            }
        }
        
        public static string NotebooksMenu_Properties {
            get {
                return ResourceManager.GetString("NotebooksMenu_Properties", _resourceCulture);
            }
        }
        
        public static string NotebooksMenu_RenameNotebook {
            get {
                return ResourceManager.GetString("NotebooksMenu_RenameNotebook", _resourceCulture);
            }
        }
        
        public static string NotebooksMenu_StopPublishing {
            get {
                return ResourceManager.GetString("NotebooksMenu_StopPublishing", _resourceCulture);
            }
        }
        
        public static string NoteContainer_NoItemsInfo {
            get {
                return ResourceManager.GetString("NoteContainer_NoItemsInfo", _resourceCulture);
            }
        }
        
        public static string NoteContainer_ViewAllNotes {
            get {
                return ResourceManager.GetString("NoteContainer_ViewAllNotes", _resourceCulture);
            }
        }
        
        public static string NoteController_NoteMaxTitle {
            get {
                return ResourceManager.GetString("NoteController_NoteMaxTitle", _resourceCulture);
            }
        }
        
        public static string NoteHistory_DownloadProgress {
            get {
                return ResourceManager.GetString("NoteHistory_DownloadProgress", _resourceCulture);
            }
        }
        
        public static string NoteHistoryProvidePassword_Text {
            get {
                return ResourceManager.GetString("NoteHistoryProvidePassword_Text", _resourceCulture);
            }
        }
        
        public static string NoteLimit_AnyUserModifyAttachment {
            get {
                return ResourceManager.GetString("NoteLimit_AnyUserModifyAttachment", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserAddAttachemnt {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserAddAttachemnt", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserAddContents {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserAddContents", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserCreateNoteFromAttachment {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserCreateNoteFromAttachment", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserImportNote {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserImportNote", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserMergeNotes {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserMergeNotes", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserModifyAttachmentMessage {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserModifyAttachmentMessage", _resourceCulture);
            }
        }
        
        public static string NoteLimit_FreeUserReadOnlyAttachments {
            get {
                return ResourceManager.GetString("NoteLimit_FreeUserReadOnlyAttachments", _resourceCulture);
            }
        }
        
        public static string NoteListToday {
            get {
                return ResourceManager.GetString("NoteListToday", _resourceCulture);
            }
        }
        
        public static string NoteTagsView_NotTagged {
            get {
                return ResourceManager.GetString("NoteTagsView_NotTagged", _resourceCulture);
            }
        }
        
        public static string NoteView_AllowRecoStatusToolTip {
            get {
                return ResourceManager.GetString("NoteView_AllowRecoStatusToolTip", _resourceCulture);
            }
        }
        
        public static string NoteView_Altitude {
            get {
                return ResourceManager.GetString("NoteView_Altitude", _resourceCulture);
            }
        }
        
        public static string NoteView_Author {
            get {
                return ResourceManager.GetString("NoteView_Author", _resourceCulture);
            }
        }
        
        public static string NoteView_Clear {
            get {
                return ResourceManager.GetString("NoteView_Clear", _resourceCulture);
            }
        }
        
        public static string NoteView_Created {
            get {
                return ResourceManager.GetString("NoteView_Created", _resourceCulture);
            }
        }
        
        public static string NoteView_DisallowRecoStatusToolTip {
            get {
                return ResourceManager.GetString("NoteView_DisallowRecoStatusToolTip", _resourceCulture);
            }
        }
        
        public static string NoteView_Edit {
            get {
                return ResourceManager.GetString("NoteView_Edit", _resourceCulture);
            }
        }
        
        public static string NoteView_EditSourceUrl {
            get {
                return ResourceManager.GetString("NoteView_EditSourceUrl", _resourceCulture);
            }
        }
        
        public static string NoteView_GoogleMapValueRegex {
            get {
                return ResourceManager.GetString("NoteView_GoogleMapValueRegex", _resourceCulture);
            }
        }
        
        public static string NoteView_ImgComplete {
            get {
                return ResourceManager.GetString("NoteView_ImgComplete", _resourceCulture);
            }
        }
        
        public static string NoteView_ImgNA {
            get {
                return ResourceManager.GetString("NoteView_ImgNA", _resourceCulture);
            }
        }
        
        public static string NoteView_Latitude {
            get {
                return ResourceManager.GetString("NoteView_Latitude", _resourceCulture);
            }
        }
        
        public static string NoteView_Location {
            get {
                return ResourceManager.GetString("NoteView_Location", _resourceCulture);
            }
        }
        
        public static string NoteView_Longitude {
            get {
                return ResourceManager.GetString("NoteView_Longitude", _resourceCulture);
            }
        }
        
        public static string NoteView_Notebook {
            get {
                return ResourceManager.GetString("NoteView_Notebook", _resourceCulture);
            }
        }
        
        public static string NoteView_NoteHistory {
            get {
                return ResourceManager.GetString("NoteView_NoteHistory", _resourceCulture);
            }
        }
        
        public static string NoteView_NoteURLEmptyMessage {
            get {
                return ResourceManager.GetString("NoteView_NoteURLEmptyMessage", _resourceCulture);
            }
        }
        
        public static string NoteView_Open {
            get {
                return ResourceManager.GetString("NoteView_Open", _resourceCulture);
            }
        }
        
        public static string NoteView_Set {
            get {
                return ResourceManager.GetString("NoteView_Set", _resourceCulture);
            }
        }
        
        public static string NoteView_SetSourceUrl {
            get {
                return ResourceManager.GetString("NoteView_SetSourceUrl", _resourceCulture);
            }
        }
        
        public static string NoteView_SetToCurrentDate {
            get {
                return ResourceManager.GetString("NoteView_SetToCurrentDate", _resourceCulture);
            }
        }
        
        public static string NoteView_TitleInvalidText {
            get {
                return ResourceManager.GetString("NoteView_TitleInvalidText", _resourceCulture);
            }
        }
        
        public static string NoteView_Updated {
            get {
                return ResourceManager.GetString("NoteView_Updated", _resourceCulture);
            }
        }
        
        public static string NoteView_ViewOnMap {
            get {
                return ResourceManager.GetString("NoteView_ViewOnMap", _resourceCulture);
            }
        }
        
        public static string NoteViewTypeSwitcher_ViewNoteList {
            get {
                return ResourceManager.GetString("NoteViewTypeSwitcher_ViewNoteList", _resourceCulture);
            }
        }
        
        public static string NoteViewTypeSwitcher_ViewNoteMixed {
            get {
                return ResourceManager.GetString("NoteViewTypeSwitcher_ViewNoteMixed", _resourceCulture);
            }
        }
        
        public static string NoteViewTypeSwitcher_ViewNoteThumbnail {
            get {
                return ResourceManager.GetString("NoteViewTypeSwitcher_ViewNoteThumbnail", _resourceCulture);
            }
        }
        
        public static string NotifyIcon_ClipCurrentSelection {
            get {
                return ResourceManager.GetString("NotifyIcon_ClipCurrentSelection", _resourceCulture);
            }
        }
        
        public static string NotifyIcon_Header {
            get {
                return ResourceManager.GetString("NotifyIcon_Header", _resourceCulture);
            }
        }
        
        public static string NotifyIcon_NewNoteMenu {
            get {
                return ResourceManager.GetString("NotifyIcon_NewNoteMenu", _resourceCulture);
            }
        }
        
        public static string NotifyIcon_OpenEvernote {
            get {
                return ResourceManager.GetString("NotifyIcon_OpenEvernote", _resourceCulture);
            }
        }
        
        public static string NotifyIcon_StartScreenClipping {
            get {
                return ResourceManager.GetString("NotifyIcon_StartScreenClipping", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_CreateNote {
            get {
                return ResourceManager.GetString("OneNoteImport_CreateNote", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_CreateNotebook {
            get {
                return ResourceManager.GetString("OneNoteImport_CreateNotebook", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_FirstAction {
            get {
                return ResourceManager.GetString("OneNoteImport_FirstAction", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_FirstHeader {
            get {
                return ResourceManager.GetString("OneNoteImport_FirstHeader", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_FirstInformation {
            get {
                return ResourceManager.GetString("OneNoteImport_FirstInformation", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_NoSectionsInformation {
            get {
                return ResourceManager.GetString("OneNoteImport_NoSectionsInformation", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_SecondAction {
            get {
                return ResourceManager.GetString("OneNoteImport_SecondAction", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_SecondHeader {
            get {
                return ResourceManager.GetString("OneNoteImport_SecondHeader", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_SelectSectionsInformation {
            get {
                return ResourceManager.GetString("OneNoteImport_SelectSectionsInformation", _resourceCulture);
            }
        }
        
        public static string OneNoteImport_ThirdAction {
            get {
                return ResourceManager.GetString("OneNoteImport_ThirdAction", _resourceCulture);
            }
        }
        
        public static string Option_DisplayTab {
            get {
                return ResourceManager.GetString("Option_DisplayTab", _resourceCulture);
            }
        }
        
        public static string Option_SpellingTab {
            get {
                return ResourceManager.GetString("Option_SpellingTab", _resourceCulture);
            }
        }
        
        public static string Option_SpellingTab_ErrorNoSpellCheckLanguageSelected {
            get {
                return ResourceManager.GetString("Option_SpellingTab_ErrorNoSpellCheckLanguageSelected", _resourceCulture);
            }
        }
        
        public static string OptionDialog_RestartApplication {
            get {
                return ResourceManager.GetString("OptionDialog_RestartApplication", _resourceCulture);
            }
        }
        
        public static string Options_GeneralTab {
            get {
                return ResourceManager.GetString("Options_GeneralTab", _resourceCulture);
            }
        }
        
        public static string Options_HotKeysTab {
            get {
                return ResourceManager.GetString("Options_HotKeysTab", _resourceCulture);
            }
        }
        
        public static string Options_Title {
            get {
                return ResourceManager.GetString("Options_Title", _resourceCulture);
            }
        }
        
        public static string OptionsApply {
            get {
                return ResourceManager.GetString("OptionsApply", _resourceCulture);
            }
        }
        
        public static string OptionsLanguage {
            get {
                return ResourceManager.GetString("OptionsLanguage", _resourceCulture);
            }
        }
        
        public static string OptionTab_GroupName {
            get {
                return ResourceManager.GetString("OptionTab_GroupName", _resourceCulture);
            }
        }
        
        public static string OptionTab_NoteList {
            get {
                return ResourceManager.GetString("OptionTab_NoteList", _resourceCulture);
            }
        }
        
        public static string OptionTab_NoteText {
            get {
                return ResourceManager.GetString("OptionTab_NoteText", _resourceCulture);
            }
        }
        
        public static string OptionTab_SourceList {
            get {
                return ResourceManager.GetString("OptionTab_SourceList", _resourceCulture);
            }
        }
        
        public static string Password_InvalidPasswordText {
            get {
                return ResourceManager.GetString("Password_InvalidPasswordText", _resourceCulture);
            }
        }
        
        public static string PasteSpec_Bitmap {
            get {
                return ResourceManager.GetString("PasteSpec_Bitmap", _resourceCulture);
            }
        }
        
        public static string PasteSpec_FileDrop {
            get {
                return ResourceManager.GetString("PasteSpec_FileDrop", _resourceCulture);
            }
        }
        
        public static string PasteSpec_FormattedText {
            get {
                return ResourceManager.GetString("PasteSpec_FormattedText", _resourceCulture);
            }
        }
        
        public static string PasteSpec_SimpleText {
            get {
                return ResourceManager.GetString("PasteSpec_SimpleText", _resourceCulture);
            }
        }
        
        public static string PasteSpecialDialog_Label {
            get {
                return ResourceManager.GetString("PasteSpecialDialog_Label", _resourceCulture);
            }
        }
        
        public static string PasteSpecialDialog_Title {
            get {
                return ResourceManager.GetString("PasteSpecialDialog_Title", _resourceCulture);
            }
        }
        
        public static string PDFFilesFilter {
            get {
                return ResourceManager.GetString("PDFFilesFilter", _resourceCulture);
            }
        }
        
        public static string ProgressDialog_ImportingNote {
            get {
                return ResourceManager.GetString("ProgressDialog_ImportingNote", _resourceCulture);
            }
        }
        
        public static string ProvidePassword_Text {
            get {
                return ResourceManager.GetString("ProvidePassword_Text", _resourceCulture);
            }
        }
        
        public static string ProvidePassword_Title {
            get {
                return ResourceManager.GetString("ProvidePassword_Title", _resourceCulture);
            }
        }
        
        public static string Proxy_Information {
            get {
                return ResourceManager.GetString("Proxy_Information", _resourceCulture);
            }
        }
        
        public static string Proxy_Password {
            get {
                return ResourceManager.GetString("Proxy_Password", _resourceCulture);
            }
        }
        
        public static string Proxy_UserName {
            get {
                return ResourceManager.GetString("Proxy_UserName", _resourceCulture);
            }
        }
        
        public static string QueryAll {
            get {
                return ResourceManager.GetString("QueryAll", _resourceCulture);
            }
        }
        
        public static string QueryAnd {
            get {
                return ResourceManager.GetString("QueryAnd", _resourceCulture);
            }
        }
        
        public static string QueryAny {
            get {
                return ResourceManager.GetString("QueryAny", _resourceCulture);
            }
        }
        
        public static string QueryContaining {
            get {
                return ResourceManager.GetString("QueryContaining", _resourceCulture);
            }
        }
        
        public static string QueryContainsTheWord {
            get {
                return ResourceManager.GetString("QueryContainsTheWord", _resourceCulture);
            }
        }
        
        public static string QueryContainsTheWords {
            get {
                return ResourceManager.GetString("QueryContainsTheWords", _resourceCulture);
            }
        }
        
        public static string QueryContainsWord {
            get {
                return ResourceManager.GetString("QueryContainsWord", _resourceCulture);
            }
        }
        
        public static string QueryContainsWords {
            get {
                return ResourceManager.GetString("QueryContainsWords", _resourceCulture);
            }
        }
        
        public static string QueryCreatedBefore {
            get {
                return ResourceManager.GetString("QueryCreatedBefore", _resourceCulture);
            }
        }
        
        public static string QueryCreatedSince {
            get {
                return ResourceManager.GetString("QueryCreatedSince", _resourceCulture);
            }
        }
        
        public static string QueryDefinitionPanel_Reset {
            get {
                return ResourceManager.GetString("QueryDefinitionPanel_Reset", _resourceCulture);
            }
        }
        
        public static string QueryDefinitionPanel_Save {
            get {
                return ResourceManager.GetString("QueryDefinitionPanel_Save", _resourceCulture);
            }
        }
        
        public static string QueryDefinitionPanel_Viewing {
            get {
                return ResourceManager.GetString("QueryDefinitionPanel_Viewing", _resourceCulture);
            }
        }
        
        public static string QueryDueBefore {
            get {
                return ResourceManager.GetString("QueryDueBefore", _resourceCulture);
            }
        }
        
        public static string QueryDueSince {
            get {
                return ResourceManager.GetString("QueryDueSince", _resourceCulture);
            }
        }
        
        public static string QueryMatching {
            get {
                return ResourceManager.GetString("QueryMatching", _resourceCulture);
            }
        }
        
        public static string QueryNoneOfTheFollowing {
            get {
                return ResourceManager.GetString("QueryNoneOfTheFollowing", _resourceCulture);
            }
        }
        
        public static string QueryOfTheFollowing {
            get {
                return ResourceManager.GetString("QueryOfTheFollowing", _resourceCulture);
            }
        }
        
        public static string QueryTaggedWith {
            get {
                return ResourceManager.GetString("QueryTaggedWith", _resourceCulture);
            }
        }
        
        public static string QueryTitledWith {
            get {
                return ResourceManager.GetString("QueryTitledWith", _resourceCulture);
            }
        }
        
        public static string QueryUpdatedBefore {
            get {
                return ResourceManager.GetString("QueryUpdatedBefore", _resourceCulture);
            }
        }
        
        public static string QueryUpdatedSince {
            get {
                return ResourceManager.GetString("QueryUpdatedSince", _resourceCulture);
            }
        }
        
        public static string QueryWithAdvancedFilters {
            get {
                return ResourceManager.GetString("QueryWithAdvancedFilters", _resourceCulture);
            }
        }
        
        public static string QueryWithSourceOf {
            get {
                return ResourceManager.GetString("QueryWithSourceOf", _resourceCulture);
            }
        }
        
        public static string QuotaAlert50_DaysRemaining_GT15 {
            get {
                return ResourceManager.GetString("QuotaAlert50_DaysRemaining_GT15", _resourceCulture);
            }
        }
        
        public static string QuotaAlert50_DaysRemaining_LE15 {
            get {
                return ResourceManager.GetString("QuotaAlert50_DaysRemaining_LE15", _resourceCulture);
            }
        }
        
        public static string QuotaAlert75 {
            get {
                return ResourceManager.GetString("QuotaAlert75", _resourceCulture);
            }
        }
        
        public static string QuotaAlert95 {
            get {
                return ResourceManager.GetString("QuotaAlert95", _resourceCulture);
            }
        }
        
        public static string QuotaAlert95_Premium {
            get {
                return ResourceManager.GetString("QuotaAlert95_Premium", _resourceCulture);
            }
        }
        
        public static string QuotaExceededAlert {
            get {
                return ResourceManager.GetString("QuotaExceededAlert", _resourceCulture);
            }
        }
        
        public static string QuotaExceededAlert_Premium {
            get {
                return ResourceManager.GetString("QuotaExceededAlert_Premium", _resourceCulture);
            }
        }
        
        public static string RegexValidationRule_TextShouldBeLonger {
            get {
                return ResourceManager.GetString("RegexValidationRule_TextShouldBeLonger", _resourceCulture);
            }
        }
        
        public static string RegexValidationRule_TextShouldBeShorter {
            get {
                return ResourceManager.GetString("RegexValidationRule_TextShouldBeShorter", _resourceCulture);
            }
        }
        
        public static string RegexValidationRule_ValueShouldBeBigger {
            get {
                return ResourceManager.GetString("RegexValidationRule_ValueShouldBeBigger", _resourceCulture);
            }
        }
        
        public static string RegexValidationRule_ValueShouldBeLess {
            get {
                return ResourceManager.GetString("RegexValidationRule_ValueShouldBeLess", _resourceCulture);
            }
        }
        
        public static string ReleaseNotes {
            get {
                return ResourceManager.GetString("ReleaseNotes", _resourceCulture);
            }
        }
        
        public static string ReleaseNotes_Title {
            get {
                return ResourceManager.GetString("ReleaseNotes_Title", _resourceCulture);
            }
        }

        public static string SavedSearch_Create {
            get {
                return ResourceManager.GetString("SavedSearch_Create", _resourceCulture);
            }
        }
        
        public static string SavedSearch_Delete {
            get {
                return ResourceManager.GetString("SavedSearch_Delete", _resourceCulture);
            }
        }
        
        public static string SavedSearch_Properties {
            get {
                return ResourceManager.GetString("SavedSearch_Properties", _resourceCulture);
            }
        }
        
        public static string SavedSearch_Rename {
            get {
                return ResourceManager.GetString("SavedSearch_Rename", _resourceCulture);
            }
        }
        
        public static string SavedSearch_SavedSearchNameInvalidText {
            get {
                return ResourceManager.GetString("SavedSearch_SavedSearchNameInvalidText", _resourceCulture);
            }
        }
        
        public static string SavedSearchDialog_CreateTitle {
            get {
                return ResourceManager.GetString("SavedSearchDialog_CreateTitle", _resourceCulture);
            }
        }
        
        public static string SavedSearchDialog_EditTitle {
            get {
                return ResourceManager.GetString("SavedSearchDialog_EditTitle", _resourceCulture);
            }
        }
        
        public static string SavedSearches_EmptyMessage {
            get {
                return ResourceManager.GetString("SavedSearches_EmptyMessage", _resourceCulture);
            }
        }
        
        public static string SavedSearches_Header {
            get {
                return ResourceManager.GetString("SavedSearches_Header", _resourceCulture);
            }
        }
        
        public static string SavedSearchListController_SavedSearchMaxTitle {
            get {
                return ResourceManager.GetString("SavedSearchListController_SavedSearchMaxTitle", _resourceCulture);
            }
        }
        
        public static string SavedSearchProperties_EmptyQuery {
            get {
                return ResourceManager.GetString("SavedSearchProperties_EmptyQuery", _resourceCulture);
            }
        }
        
        public static string SavedSearchProperties_NameIsIncorrect {
            get {
                return ResourceManager.GetString("SavedSearchProperties_NameIsIncorrect", _resourceCulture);
            }
        }
        
        public static string SavedSearchProperties_UnexistingItems {
            get {
                return ResourceManager.GetString("SavedSearchProperties_UnexistingItems", _resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap ScreenCapture_XHairTip {
            get {
                object obj = ResourceManager.GetObject("ScreenCapture_XHairTip", _resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Search_QueryInvalidText {
            get {
                return ResourceManager.GetString("Search_QueryInvalidText", _resourceCulture);
            }
        }
        
        public static string SearchExplanation_DateAfter {
            get {
                return ResourceManager.GetString("SearchExplanation_DateAfter", _resourceCulture);
            }
        }
        
        public static string SearchExplanation_DateBefore {
            get {
                return ResourceManager.GetString("SearchExplanation_DateBefore", _resourceCulture);
            }
        }
        
        public static string SearchExplanation_Due {
            get {
                return ResourceManager.GetString("SearchExplanation_Due", _resourceCulture);
            }
        }
        
        public static string SearchExplanation_InThePast {
            get {
                return ResourceManager.GetString("SearchExplanation_InThePast", _resourceCulture);
            }
        }
        
        public static string SignInDialog_BtnCancel {
            get {
                return ResourceManager.GetString("SignInDialog_BtnCancel", _resourceCulture);
            }
        }
        
        public static string SignInDialog_BtnOk {
            get {
                return ResourceManager.GetString("SignInDialog_BtnOk", _resourceCulture);
            }
        }
        
        public static string SignInDialog_ClipPages {
            get {
                return ResourceManager.GetString("SignInDialog_ClipPages", _resourceCulture);
            }
        }
        
        public static string SignInDialog_ConnectionTimeOut {
            get {
                return ResourceManager.GetString("SignInDialog_ConnectionTimeOut", _resourceCulture);
            }
        }
        
        public static string SignInDialog_CreateFreeAcc {
            get {
                return ResourceManager.GetString("SignInDialog_CreateFreeAcc", _resourceCulture);
            }
        }
        
        public static string SignInDialog_CreateNotes {
            get {
                return ResourceManager.GetString("SignInDialog_CreateNotes", _resourceCulture);
            }
        }
        
        public static string SignInDialog_DontHaveUsername {
            get {
                return ResourceManager.GetString("SignInDialog_DontHaveUsername", _resourceCulture);
            }
        }
        
        public static string SignInDialog_FindOutMore {
            get {
                return ResourceManager.GetString("SignInDialog_FindOutMore", _resourceCulture);
            }
        }
        
        public static string SignInDialog_ForgotPass {
            get {
                return ResourceManager.GetString("SignInDialog_ForgotPass", _resourceCulture);
            }
        }
        
        public static string SignInDialog_ForgotPassUrl {
            get {
                return ResourceManager.GetString("SignInDialog_ForgotPassUrl", _resourceCulture);
            }
        }
        
        public static string SignInDialog_GetFreeAccountNow {
            get {
                return ResourceManager.GetString("SignInDialog_GetFreeAccountNow", _resourceCulture);
            }
        }
        
        public static string SigninDialog_GetStarted {
            get {
                return ResourceManager.GetString("SigninDialog_GetStarted", _resourceCulture);
            }
        }
        
        public static string SignInDialog_HeaderInformation {
            get {
                return ResourceManager.GetString("SignInDialog_HeaderInformation", _resourceCulture);
            }
        }
        
        public static string SignInDialog_HintHeader {
            get {
                return ResourceManager.GetString("SignInDialog_HintHeader", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Information {
            get {
                return ResourceManager.GetString("SignInDialog_Information", _resourceCulture);
            }
        }
        
        public static string SignInDialog_LogIn {
            get {
                return ResourceManager.GetString("SignInDialog_LogIn", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Mute {
            get {
                return ResourceManager.GetString("SignInDialog_Mute", _resourceCulture);
            }
        }
        
        public static string SignInDialog_NeedPassword {
            get {
                return ResourceManager.GetString("SignInDialog_NeedPassword", _resourceCulture);
            }
        }
        
        public static string SignInDialog_OldVersion {
            get {
                return ResourceManager.GetString("SignInDialog_OldVersion", _resourceCulture);
            }
        }
        
        public static string SignInDialog_OrganizeTasks {
            get {
                return ResourceManager.GetString("SignInDialog_OrganizeTasks", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Password {
            get {
                return ResourceManager.GetString("SignInDialog_Password", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Pause {
            get {
                return ResourceManager.GetString("SignInDialog_Pause", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Play {
            get {
                return ResourceManager.GetString("SignInDialog_Play", _resourceCulture);
            }
        }
        
        public static string SignInDialog_RememberPassword {
            get {
                return ResourceManager.GetString("SignInDialog_RememberPassword", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Replay {
            get {
                return ResourceManager.GetString("SignInDialog_Replay", _resourceCulture);
            }
        }
        
        public static string SignInDialog_ShareMemories {
            get {
                return ResourceManager.GetString("SignInDialog_ShareMemories", _resourceCulture);
            }
        }
        
        public static string SignInDialog_SignIn {
            get {
                return ResourceManager.GetString("SignInDialog_SignIn", _resourceCulture);
            }
        }
        
        public static string SignInDialog_Sound {
            get {
                return ResourceManager.GetString("SignInDialog_Sound", _resourceCulture);
            }
        }
        
        public static string SignInDialog_StaySignedIn {
            get {
                return ResourceManager.GetString("SignInDialog_StaySignedIn", _resourceCulture);
            }
        }
        
        public static string SignInDialog_SyncNote {
            get {
                return ResourceManager.GetString("SignInDialog_SyncNote", _resourceCulture);
            }
        }
    }
}
