namespace Evernote.UI.Properties {
    public partial class Resources {
        public partial class ResourceNames {
            public const string About_Evernote = "About_Evernote";
            
            public const string AboutDialog_AboutEvernote = "AboutDialog_AboutEvernote";
            
            public const string AboutDialog_Copyright = "AboutDialog_Copyright";
            
            public const string AboutDialog_LearnMore = "AboutDialog_LearnMore";
            
            public const string AboutDialog_Title = "AboutDialog_Title";
            
            public const string AboutDialog_Version = "AboutDialog_Version";
            
            public const string AccountInfo_Title = "AccountInfo_Title";
            
            public const string AccountOptions_TabSync = "AccountOptions_TabSync";
            
            public const string AccountPrivileges_Admin = "AccountPrivileges_Admin";
            
            public const string AccountPrivileges_Free = "AccountPrivileges_Free";
            
            public const string AccountPrivileges_None = "AccountPrivileges_None";
            
            public const string AccountPrivileges_Normal = "AccountPrivileges_Normal";
            
            public const string AccountPrivileges_Premium = "AccountPrivileges_Premium";
            
            public const string AccountPrivileges_VIP = "AccountPrivileges_VIP";
            
            public const string AccountProperties_ButtonCancel = "AccountProperties_ButtonCancel";
            
            public const string AccountProperties_ButtonOk = "AccountProperties_ButtonOk";
            
            public const string AccountUsage_AccountLevel = "AccountUsage_AccountLevel";
            
            public const string AccountUsage_Audio = "AccountUsage_Audio";
            
            public const string AccountUsage_CameraPhone = "AccountUsage_CameraPhone";
            
            public const string AccountUsage_CurrentMonthUsage = "AccountUsage_CurrentMonthUsage";
            
            public const string AccountUsage_DaysLeftInCycle = "AccountUsage_DaysLeftInCycle";
            
            public const string AccountUsage_EmailNotesTo = "AccountUsage_EmailNotesTo";
            
            public const string AccountUsage_HResPhotos = "AccountUsage_HResPhotos";
            
            public const string AccountUsage_MB = "AccountUsage_MB";
            
            public const string AccountUsage_NotesRemaining = "AccountUsage_NotesRemaining";
            
            public const string AccountUsage_OutOf = "AccountUsage_OutOf";
            
            public const string AccountUsage_TypedNotes = "AccountUsage_TypedNotes";
            
            public const string AccountUsage_UpgradeAccount = "AccountUsage_UpgradeAccount";
            
            public const string AccountUsage_Used = "AccountUsage_Used";
            
            public const string AccountUsage_WebClips = "AccountUsage_WebClips";
            
            public const string ActivityLogDialog_BtnAdvanced = "ActivityLogDialog_BtnAdvanced";
            
            public const string ActivityLogDialog_BtnCopyToClipboard = "ActivityLogDialog_BtnCopyToClipboard";
            
            public const string ActivityLogDialog_BtnSaveAs = "ActivityLogDialog_BtnSaveAs";
            
            public const string ActivityLogDialog_Title = "ActivityLogDialog_Title";
            
            public const string AdBrowser_Default = "AdBrowser_Default";
            
            public const string AdBrowserCloseAlert = "AdBrowserCloseAlert";
            
            public const string AllNotebooksName = "AllNotebooksName";
            
            public const string AppCommands_SelectNotebook = "AppCommands_SelectNotebook";
            
            public const string Application_Title = "Application_Title";
            
            public const string AssignTagsDialog_Add = "AssignTagsDialog_Add";
            
            public const string AssignTagsDialog_CreateTag = "AssignTagsDialog_CreateTag";
            
            public const string AssignTagsDialog_DeselectAll = "AssignTagsDialog_DeselectAll";
            
            public const string AssignTagsDialog_HideUnassignTags = "AssignTagsDialog_HideUnassignTags";
            
            public const string AssignTagsDialog_List = "AssignTagsDialog_List";
            
            public const string AssignTagsDialog_SelectedTags = "AssignTagsDialog_SelectedTags";
            
            public const string AssignTagsDialog_Title = "AssignTagsDialog_Title";
            
            public const string AssignTagsDialog_Tree = "AssignTagsDialog_Tree";
            
            public const string AssignTagsDialog_ViewAvailableTags = "AssignTagsDialog_ViewAvailableTags";
            
            public const string AttachFileDialog_Choose = "AttachFileDialog_Choose";
            
            public const string AttributeAttachment = "AttributeAttachment";
            
            public const string AttributeAudio = "AttributeAudio";
            
            public const string AttributeBefore = "AttributeBefore";
            
            public const string AttributeContains = "AttributeContains";
            
            public const string AttributeCreated = "AttributeCreated";
            
            public const string AttributeDateRange = "AttributeDateRange";
            
            public const string AttributeDesktopApplication = "AttributeDesktopApplication";
            
            public const string AttributeDue = "AttributeDue";
            
            public const string AttributeDueToday = "AttributeDueToday";
            
            public const string AttributeDueTomorrow = "AttributeDueTomorrow";
            
            public const string AttributeEmail = "AttributeEmail";
            
            public const string AttributeEmailedtoEvernote = "AttributeEmailedtoEvernote";
            
            public const string AttributeEncryptedtext = "AttributeEncryptedtext";
            
            public const string AttributeFinishedtodoitems = "AttributeFinishedtodoitems";
            
            public const string AttributeImages = "AttributeImages";
            
            public const string AttributeInk = "AttributeInk";
            
            public const string AttributeLastModified = "AttributeLastModified";
            
            public const string AttributeLastmonth = "AttributeLastmonth";
            
            public const string AttributeLastweek = "AttributeLastweek";
            
            public const string AttributeLastyear = "AttributeLastyear";
            
            public const string AttributeMobile = "AttributeMobile";
            
            public const string AttributePastDue = "AttributePastDue";
            
            public const string AttributeSince = "AttributeSince";
            
            public const string AttributesList_Header = "AttributesList_Header";
            
            public const string AttributeSource = "AttributeSource";
            
            public const string AttributeThismonth = "AttributeThismonth";
            
            public const string AttributeThisweek = "AttributeThisweek";
            
            public const string AttributeThisyear = "AttributeThisyear";
            
            public const string AttributeToday = "AttributeToday";
            
            public const string AttributeTodoitems = "AttributeTodoitems";
            
            public const string AttributeUnfinishedtodoitems = "AttributeUnfinishedtodoitems";
            
            public const string AttributeUpcoming = "AttributeUpcoming";
            
            public const string AttributeWebpage = "AttributeWebpage";
            
            public const string AttributeYesterday = "AttributeYesterday";
            
            public const string BtnClose = "BtnClose";
            
            public const string Button_Ignore = "Button_Ignore";
            
            public const string Button_IgnoreAll = "Button_IgnoreAll";
            
            public const string CantOpenDatabase = "CantOpenDatabase";
            
            public const string CheckSpellingDialog_BtnAdd = "CheckSpellingDialog_BtnAdd";
            
            public const string CheckSpellingDialog_ChangeTo = "CheckSpellingDialog_ChangeTo";
            
            public const string CheckSpellingDialog_Header = "CheckSpellingDialog_Header";
            
            public const string CheckSpellingDialog_NotInDictionary = "CheckSpellingDialog_NotInDictionary";
            
            public const string CheckSpellingDialog_Suggestions = "CheckSpellingDialog_Suggestions";
            
            public const string CheckSpellingDialog_Title = "CheckSpellingDialog_Title";
            
            public const string ChromeBrowser_AccountCreated = "ChromeBrowser_AccountCreated";
            
            public const string ChromeBrowser_ConnectionErrorMessage = "ChromeBrowser_ConnectionErrorMessage";
            
            public const string ChromeBrowser_CreateAccount_Title = "ChromeBrowser_CreateAccount_Title";
            
            public const string ChromeContextMenu_AddLink = "ChromeContextMenu_AddLink";
            
            public const string ChromeContextMenu_Adress = "ChromeContextMenu_Adress";
            
            public const string ChromeContextMenu_Edit = "ChromeContextMenu_Edit";
            
            public const string ChromeContextMenu_Insert = "ChromeContextMenu_Insert";
            
            public const string ChromeContextMenu_SetLink = "ChromeContextMenu_SetLink";
            
            public const string ChromeMenu_AddColumn = "ChromeMenu_AddColumn";
            
            public const string ChromeMenu_AddRow = "ChromeMenu_AddRow";
            
            public const string ChromeMenu_AddToDictionary = "ChromeMenu_AddToDictionary";
            
            public const string ChromeMenu_Align = "ChromeMenu_Align";
            
            public const string ChromeMenu_AttachFiles = "ChromeMenu_AttachFiles";
            
            public const string ChromeMenu_BulletedList = "ChromeMenu_BulletedList";
            
            public const string ChromeMenu_Center = "ChromeMenu_Center";
            
            public const string ChromeMenu_CheckAll = "ChromeMenu_CheckAll";
            
            public const string ChromeMenu_Copy = "ChromeMenu_Copy";
            
            public const string ChromeMenu_Cut = "ChromeMenu_Cut";
            
            public const string ChromeMenu_Decrease = "ChromeMenu_Decrease";
            
            public const string ChromeMenu_DecryptPermanently = "ChromeMenu_DecryptPermanently";
            
            public const string ChromeMenu_Edit = "ChromeMenu_Edit";
            
            public const string ChromeMenu_Encrypt = "ChromeMenu_Encrypt";
            
            public const string ChromeMenu_Font = "ChromeMenu_Font";
            
            public const string ChromeMenu_HorizontalRule = "ChromeMenu_HorizontalRule";
            
            public const string ChromeMenu_Hyperlink = "ChromeMenu_Hyperlink";
            
            public const string ChromeMenu_Indent = "ChromeMenu_Indent";
            
            public const string ChromeMenu_Inscrease = "ChromeMenu_Inscrease";
            
            public const string ChromeMenu_Insert = "ChromeMenu_Insert";
            
            public const string ChromeMenu_InsertCheckbox = "ChromeMenu_InsertCheckbox";
            
            public const string ChromeMenu_Justify = "ChromeMenu_Justify";
            
            public const string ChromeMenu_Left = "ChromeMenu_Left";
            
            public const string ChromeMenu_List = "ChromeMenu_List";
            
            public const string ChromeMenu_Music = "ChromeMenu_Music";
            
            public const string ChromeMenu_MusicSave = "ChromeMenu_MusicSave";
            
            public const string ChromeMenu_NumberedList = "ChromeMenu_NumberedList";
            
            public const string ChromeMenu_Open = "ChromeMenu_Open";
            
            public const string ChromeMenu_OpenWith = "ChromeMenu_OpenWith";
            
            public const string ChromeMenu_Paste = "ChromeMenu_Paste";
            
            public const string ChromeMenu_PastePlain = "ChromeMenu_PastePlain";
            
            public const string ChromeMenu_PasteSpecial = "ChromeMenu_PasteSpecial";
            
            public const string ChromeMenu_PDF = "ChromeMenu_PDF";
            
            public const string ChromeMenu_PDFNextPage = "ChromeMenu_PDFNextPage";
            
            public const string ChromeMenu_PDFPrevPage = "ChromeMenu_PDFPrevPage";
            
            public const string ChromeMenu_PDFSave = "ChromeMenu_PDFSave";
            
            public const string ChromeMenu_PDFSaveSearchable = "ChromeMenu_PDFSaveSearchable";
            
            public const string ChromeMenu_Picture = "ChromeMenu_Picture";
            
            public const string ChromeMenu_PictureOpen = "ChromeMenu_PictureOpen";
            
            public const string ChromeMenu_Remove = "ChromeMenu_Remove";
            
            public const string ChromeMenu_RemoveColumn = "ChromeMenu_RemoveColumn";
            
            public const string ChromeMenu_RemoveRow = "ChromeMenu_RemoveRow";
            
            public const string ChromeMenu_Right = "ChromeMenu_Right";
            
            public const string ChromeMenu_SaveAs = "ChromeMenu_SaveAs";
            
            public const string ChromeMenu_SelectAll = "ChromeMenu_SelectAll";
            
            public const string ChromeMenu_ShowDecrypted = "ChromeMenu_ShowDecrypted";
            
            public const string ChromeMenu_Table = "ChromeMenu_Table";
            
            public const string ChromeMenu_Todo = "ChromeMenu_Todo";
            
            public const string ChromeMenu_UncheckAll = "ChromeMenu_UncheckAll";
            
            public const string Clipper_NoSelection = "Clipper_NoSelection";
            
            public const string ClipperDialog_NoteAdded = "ClipperDialog_NoteAdded";
            
            public const string ClipperDialog_Title = "ClipperDialog_Title";
            
            public const string ClipperDialog_UnsuccessfulTitle = "ClipperDialog_UnsuccessfulTitle";
            
            public const string ClipperWarningMessage = "ClipperWarningMessage";
            
            public const string ClippingPreferences_Title = "ClippingPreferences_Title";
            
            public const string ClippingPreferencesDialog_SpecifyClippingDest = "ClippingPreferencesDialog_SpecifyClippingDest";
            
            public const string ClippingPreferencesDialog_UseSelectedNotebook = "ClippingPreferencesDialog_UseSelectedNotebook";
            
            public const string ConfirmMessageBox_Head = "ConfirmMessageBox_Head";
            
            public const string ConfirmMessageBox_Offer = "ConfirmMessageBox_Offer";
            
            public const string ConfirmMessageBox_Question = "ConfirmMessageBox_Question";
            
            public const string ConfirmMessageBox_Title = "ConfirmMessageBox_Title";
            
            public const string CreateNoteFromShortcut_ErrorNotSigendIn = "CreateNoteFromShortcut_ErrorNotSigendIn";
            
            public const string CreateSavedSearch_Contains = "CreateSavedSearch_Contains";
            
            public const string CreateSavedSearch_MatchingFollowing = "CreateSavedSearch_MatchingFollowing";
            
            public const string CreateSavedSearch_NotesFrom = "CreateSavedSearch_NotesFrom";
            
            public const string CreateSavedSearch_SearchExist = "CreateSavedSearch_SearchExist";
            
            public const string CreateSavedSearch_TaggedWith = "CreateSavedSearch_TaggedWith";
            
            public const string DateAttribute_Today = "DateAttribute_Today";
            
            public const string DateAttribute_Tomorrow = "DateAttribute_Tomorrow";
            
            public const string DateAttribute_Yesterday = "DateAttribute_Yesterday";
            
            public const string DatePicker_Now = "DatePicker_Now";
            
            public const string DateTimeValidator_ErrorMessage = "DateTimeValidator_ErrorMessage";
            
            public const string DecryptionDialog_Hint = "DecryptionDialog_Hint";
            
            public const string DecryptionDialog_Title = "DecryptionDialog_Title";
            
            public const string DecryptionDialog_WrongPassword = "DecryptionDialog_WrongPassword";
            
            public const string DecryptionDialogPermanently_Title = "DecryptionDialogPermanently_Title";
            
            public const string DecryptionDialogShowEncryptedText_Title = "DecryptionDialogShowEncryptedText_Title";
            
            public const string DeleteSavedSearch_DeleteMessage = "DeleteSavedSearch_DeleteMessage";
            
            public const string DeleteTagDialog_Header = "DeleteTagDialog_Header";
            
            public const string DeleteTagsDialog_Header = "DeleteTagsDialog_Header";
            
            public const string Dialog_Cancel = "Dialog_Cancel";
            
            public const string Dialog_OK = "Dialog_OK";
            
            public const string dnd_CreateNewNote = "dnd_CreateNewNote";
            
            public const string dnd_CreateNoteTag = "dnd_CreateNoteTag";
            
            public const string dnd_NoteToNotebooks = "dnd_NoteToNotebooks";
            
            public const string dnd_NoteToTags = "dnd_NoteToTags";
            
            public const string dnd_NoteToTrash = "dnd_NoteToTrash";
            
            public const string dnd_TagToGroup = "dnd_TagToGroup";
            
            public const string dnd_TagToNote = "dnd_TagToNote";
            
            public const string dnd_TagToTag = "dnd_TagToTag";
            
            public const string dnd_TopLevelTag = "dnd_TopLevelTag";
            
            public const string DoubleValidator_ErrorMessage = "DoubleValidator_ErrorMessage";
            
            public const string DragDropController_NoNotebookSelected = "DragDropController_NoNotebookSelected";
            
            public const string DropFileOnShortcut_ErrorMaxSize = "DropFileOnShortcut_ErrorMaxSize";
            
            public const string DropFileOnShortcut_ErrorNotLoggedIn = "DropFileOnShortcut_ErrorNotLoggedIn";
            
            public const string DueDateDialog_Date = "DueDateDialog_Date";
            
            public const string DueDateDialog_NextMonth = "DueDateDialog_NextMonth";
            
            public const string DueDateDialog_NextWeek = "DueDateDialog_NextWeek";
            
            public const string DueDateDialog_NoDueDate = "DueDateDialog_NoDueDate";
            
            public const string DueDateDialog_None = "DueDateDialog_None";
            
            public const string DueDateDialog_SpecifyNoteDueDate = "DueDateDialog_SpecifyNoteDueDate";
            
            public const string DueDateDialog_Time = "DueDateDialog_Time";
            
            public const string DueDateDialog_Title = "DueDateDialog_Title";
            
            public const string DueDateDialog_Today = "DueDateDialog_Today";
            
            public const string DueDateDialog_Tomorrow = "DueDateDialog_Tomorrow";
            
            public const string EmailNoteDialog_Authenticating = "EmailNoteDialog_Authenticating";
            
            public const string EmailNoteDialog_Cancelled = "EmailNoteDialog_Cancelled";
            
            public const string EmailNoteDialog_Cc = "EmailNoteDialog_Cc";
            
            public const string EmailNoteDialog_Completed = "EmailNoteDialog_Completed";
            
            public const string EmailNoteDialog_Connecting = "EmailNoteDialog_Connecting";
            
            public const string EmailNoteDialog_ConnectionToServerLost = "EmailNoteDialog_ConnectionToServerLost";
            
            public const string EmailNoteDialog_CouldnotConnectToServer = "EmailNoteDialog_CouldnotConnectToServer";
            
            public const string EmailNoteDialog_DefaultSubject = "EmailNoteDialog_DefaultSubject";
            
            public const string EmailNoteDialog_DefaultSubjectMulti = "EmailNoteDialog_DefaultSubjectMulti";
            
            public const string EmailNoteDialog_DontSetPassword = "EmailNoteDialog_DontSetPassword";
            
            public const string EmailNoteDialog_ExceedsMaximumSize = "EmailNoteDialog_ExceedsMaximumSize";
            
            public const string EmailNoteDialog_Failed = "EmailNoteDialog_Failed";
            
            public const string EmailNoteDialog_FailedDueToClientBehavior = "EmailNoteDialog_FailedDueToClientBehavior";
            
            public const string EmailNoteDialog_FailedDueToClientPermissions = "EmailNoteDialog_FailedDueToClientPermissions";
            
            public const string EmailNoteDialog_FailedDueToInvalidAuth = "EmailNoteDialog_FailedDueToInvalidAuth";
            
            public const string EmailNoteDialog_FailedDueToQuotaReached = "EmailNoteDialog_FailedDueToQuotaReached";
            
            public const string EmailNoteDialog_FailedDueToServerProblem = "EmailNoteDialog_FailedDueToServerProblem";
            
            public const string EmailNoteDialog_FailedDueToServiceDown = "EmailNoteDialog_FailedDueToServiceDown";
            
            public const string EmailNoteDialog_FailedForUnknownReason = "EmailNoteDialog_FailedForUnknownReason";
            
            public const string EmailNoteDialog_FailedText = "EmailNoteDialog_FailedText";
            
            public const string EmailNoteDialog_InvalidProtocolVersion = "EmailNoteDialog_InvalidProtocolVersion";
            
            public const string EmailNoteDialog_MailingNotes = "EmailNoteDialog_MailingNotes";
            
            public const string EmailNoteDialog_Notes = "EmailNoteDialog_Notes";
            
            public const string EmailNoteDialog_Preparingtosend = "EmailNoteDialog_Preparingtosend";
            
            public const string EmailNoteDialog_Send = "EmailNoteDialog_Send";
            
            public const string EmailNoteDialog_SendLater = "EmailNoteDialog_SendLater";
            
            public const string EmailNoteDialog_Subject = "EmailNoteDialog_Subject";
            
            public const string EmailNoteDialog_Success = "EmailNoteDialog_Success";
            
            public const string EmailNoteDialog_Title = "EmailNoteDialog_Title";
            
            public const string EmailNoteDialog_To = "EmailNoteDialog_To";
            
            public const string EmailProvidePassword_Text = "EmailProvidePassword_Text";
            
            public const string EncryptionDialog_Cancel = "EncryptionDialog_Cancel";
            
            public const string EncryptionDialog_EmptyPass = "EncryptionDialog_EmptyPass";
            
            public const string EncryptionDialog_Header = "EncryptionDialog_Header";
            
            public const string EncryptionDialog_Hint = "EncryptionDialog_Hint";
            
            public const string EncryptionDialog_HintContent = "EncryptionDialog_HintContent";
            
            public const string EncryptionDialog_MinPassLen = "EncryptionDialog_MinPassLen";
            
            public const string EncryptionDialog_OK = "EncryptionDialog_OK";
            
            public const string EncryptionDialog_Pass = "EncryptionDialog_Pass";
            
            public const string EncryptionDialog_PassMismatch = "EncryptionDialog_PassMismatch";
            
            public const string EncryptionDialog_ProvideNewPass = "EncryptionDialog_ProvideNewPass";
            
            public const string EncryptionDialog_Reenter = "EncryptionDialog_Reenter";
            
            public const string EncryptionDialog_ReenterPwdMismatch = "EncryptionDialog_ReenterPwdMismatch";
            
            public const string EncryptionDialog_UseOldPass = "EncryptionDialog_UseOldPass";
            
            public const string EncryptionDialog_UseSamePass = "EncryptionDialog_UseSamePass";
            
            public const string ENScript_Error_NotSignedIn = "ENScript_Error_NotSignedIn";
            
            public const string ENScript_Error_WrongUser = "ENScript_Error_WrongUser";
            
            public const string EvernoteInformationSyncFinishedText = "EvernoteInformationSyncFinishedText";
            
            public const string Export_NotEnoughSpaceOnDisk = "Export_NotEnoughSpaceOnDisk";
            
            public const string ExportController_DataExportSuccessful = "ExportController_DataExportSuccessful";
            
            public const string ExportController_ExportInformation = "ExportController_ExportInformation";
            
            public const string ExportController_ExportNoteTags = "ExportController_ExportNoteTags";
            
            public const string ExportController_Filter = "ExportController_Filter";
            
            public const string FileImportTab_AddBtn_Label = "FileImportTab_AddBtn_Label";
            
            public const string FileImportTab_ColumnFolderHeader = "FileImportTab_ColumnFolderHeader";
            
            public const string FileImportTab_ColumnSourceHeader = "FileImportTab_ColumnSourceHeader";
            
            public const string FileImportTab_ColumnSubfolderHeader = "FileImportTab_ColumnSubfolderHeader";
            
            public const string FileImportTab_ColumnTargetNotebookHeader = "FileImportTab_ColumnTargetNotebookHeader";
            
            public const string FileImportTab_DeleteItem = "FileImportTab_DeleteItem";
            
            public const string FileImportTab_FolderAlreadyExist = "FileImportTab_FolderAlreadyExist";
            
            public const string FileImportTab_Information_Label = "FileImportTab_Information_Label";
            
            public const string FileImportTab_KeepItem = "FileImportTab_KeepItem";
            
            public const string FileImportTab_RemoveBtn_Label = "FileImportTab_RemoveBtn_Label";
            
            public const string FirstNoteHint_FlowDocumentParagraph1Bold = "FirstNoteHint_FlowDocumentParagraph1Bold";
            
            public const string FirstNoteHint_FlowDocumentParagraph2 = "FirstNoteHint_FlowDocumentParagraph2";
            
            public const string FirstNoteHint_FlowDocumentParagraph3Bold = "FirstNoteHint_FlowDocumentParagraph3Bold";
            
            public const string FirstNoteHint_FlowDocumentParagraph4 = "FirstNoteHint_FlowDocumentParagraph4";
            
            public const string FirstNoteHint_FlowDocumentParagraph5Bold = "FirstNoteHint_FlowDocumentParagraph5Bold";
            
            public const string FirstNoteHint_FlowDocumentParagraph6 = "FirstNoteHint_FlowDocumentParagraph6";
            
            public const string FirstNoteHint_FlowDocumentParagraph7Bold = "FirstNoteHint_FlowDocumentParagraph7Bold";
            
            public const string FirstNoteHint_FlowDocumentParagraph8 = "FirstNoteHint_FlowDocumentParagraph8";
            
            public const string FirstNoteHint_FlowDocumentParagraph9 = "FirstNoteHint_FlowDocumentParagraph9";
            
            public const string FontChooser_FontFamily = "FontChooser_FontFamily";
            
            public const string FontChooser_Size = "FontChooser_Size";
            
            public const string FontChooser_Strikethrough = "FontChooser_Strikethrough";
            
            public const string FontChooser_Title = "FontChooser_Title";
            
            public const string FontChooser_Typeface = "FontChooser_Typeface";
            
            public const string FontChooser_Underline = "FontChooser_Underline";
            
            public const string GeneralTab_ChangeButton = "GeneralTab_ChangeButton";
            
            public const string GeneralTab_CheckForUpdates = "GeneralTab_CheckForUpdates";
            
            public const string GeneralTab_Clipping = "GeneralTab_Clipping";
            
            public const string GeneralTab_CommentAboutAds = "GeneralTab_CommentAboutAds";
            
            public const string GeneralTab_Header = "GeneralTab_Header";
            
            public const string GeneralTab_LaunchAtStart = "GeneralTab_LaunchAtStart";
            
            public const string GeneralTab_LocalFiles = "GeneralTab_LocalFiles";
            
            public const string GeneralTab_MyDefaultNotebook = "GeneralTab_MyDefaultNotebook";
            
            public const string GeneralTab_OpenDBButton = "GeneralTab_OpenDBButton";
            
            public const string GeneralTab_OpenLogButton = "GeneralTab_OpenLogButton";
            
            public const string GeneralTab_SelectFolderDialog = "GeneralTab_SelectFolderDialog";
            
            public const string GeneralTab_ShowAdsAndPromotions = "GeneralTab_ShowAdsAndPromotions";
            
            public const string GeneralTab_StartMinimized = "GeneralTab_StartMinimized";
            
            public const string GeneralTab_UpdateToPreRelease = "GeneralTab_UpdateToPreRelease";
            
            public const string GEOConverter_East = "GEOConverter_East";
            
            public const string GEOConverter_North = "GEOConverter_North";
            
            public const string GEOConverter_South = "GEOConverter_South";
            
            public const string GEOConverter_West = "GEOConverter_West";
            
            public const string GridContainer_Author = "GridContainer_Author";
            
            public const string GridContainer_Created = "GridContainer_Created";
            
            public const string GridContainer_Notebook = "GridContainer_Notebook";
            
            public const string GridContainer_Size = "GridContainer_Size";
            
            public const string GridContainer_SourceUrl = "GridContainer_SourceUrl";
            
            public const string GridContainer_SyncStat = "GridContainer_SyncStat";
            
            public const string GridContainer_Title = "GridContainer_Title";
            
            public const string GridContainer_Updated = "GridContainer_Updated";
            
            public const string GridContainerMenu_Delete = "GridContainerMenu_Delete";
            
            public const string GridContainerMenu_ExportNotes = "GridContainerMenu_ExportNotes";
            
            public const string GridContainerMenu_MergeNotes = "GridContainerMenu_MergeNotes";
            
            public const string GridContainerMenu_MoveToNotebook = "GridContainerMenu_MoveToNotebook";
            
            public const string GridContainerMenu_NewNote = "GridContainerMenu_NewNote";
            
            public const string GridContainerMenu_OpenSeparate = "GridContainerMenu_OpenSeparate";
            
            public const string GridContainerMenu_Tag = "GridContainerMenu_Tag";
            
            public const string GridContainerMenu_Undelete = "GridContainerMenu_Undelete";
            
            public const string Group_DigitTitleValue = "Group_DigitTitleValue";
            
            public const string Group_EmptyURL = "Group_EmptyURL";
            
            public const string Group_SizePattern = "Group_SizePattern";
            
            public const string HotKeysTab_CaptureScreen = "HotKeysTab_CaptureScreen";
            
            public const string HotKeysTab_CopySelection = "HotKeysTab_CopySelection";
            
            public const string HotKeysTab_FindInEvernote = "HotKeysTab_FindInEvernote";
            
            public const string HotKeysTab_Header = "HotKeysTab_Header";
            
            public const string HotKeysTab_NewNote = "HotKeysTab_NewNote";
            
            public const string HotKeysTab_PasteClipboard = "HotKeysTab_PasteClipboard";
            
            public const string HotKeysTab_Plus = "HotKeysTab_Plus";
            
            public const string HotKeysTab_PrintScreen = "HotKeysTab_PrintScreen";
            
            public const string HotKeysTab_UseAnotherKey = "HotKeysTab_UseAnotherKey";
            
            public const string HotKeysTab_WindowsKey = "HotKeysTab_WindowsKey";
            
            public const string HTMLTEMPLATE_EXPORT = "HTMLTEMPLATE_EXPORT";
            
            public const string HTMLTEMPLATE_EXPORT_NOTE = "HTMLTEMPLATE_EXPORT_NOTE";
            
            public const string HTMLTEMPLATE_MAIL = "HTMLTEMPLATE_MAIL";
            
            public const string HTMLTEMPLATE_MAIL_NOTE = "HTMLTEMPLATE_MAIL_NOTE";
            
            public const string HTMLTEMPLATE_MAIL_NOTE_TB = "HTMLTEMPLATE_MAIL_NOTE_TB";
            
            public const string HTMLTEMPLATE_MAIL_TB = "HTMLTEMPLATE_MAIL_TB";
            
            public const string HTMLTEMPLATE_PRINT = "HTMLTEMPLATE_PRINT";
            
            public const string HTMLTEMPLATE_PRINT_NOTE = "HTMLTEMPLATE_PRINT_NOTE";
            
            public const string Import_GeneralErrorMsg = "Import_GeneralErrorMsg";
            
            public const string Import_LimitReachedMsg = "Import_LimitReachedMsg";
            
            public const string ImportController_Filter = "ImportController_Filter";
            
            public const string ImportController_ImportFreeNotes = "ImportController_ImportFreeNotes";
            
            public const string ImportController_NotebookName = "ImportController_NotebookName";
            
            public const string ImportNotebook_DataImportSuccessful = "ImportNotebook_DataImportSuccessful";
            
            public const string ImportNotebookDontFit_freeAlert = "ImportNotebookDontFit_freeAlert";
            
            public const string ImportNotebookDontFit_premiumAlert = "ImportNotebookDontFit_premiumAlert";
            
            public const string ImportNotebookFitAlert = "ImportNotebookFitAlert";
            
            public const string ImportNotebookLimitExceedAlert = "ImportNotebookLimitExceedAlert";
            
            public const string ImportOneNote_ChooseSections = "ImportOneNote_ChooseSections";
            
            public const string ImportOneNote_SelectNotebook = "ImportOneNote_SelectNotebook";
            
            public const string ImportOneNote_SelectSections = "ImportOneNote_SelectSections";
            
            public const string ImportOneNoteDialog_Back = "ImportOneNoteDialog_Back";
            
            public const string ImportOneNoteDialog_Finish = "ImportOneNoteDialog_Finish";
            
            public const string ImportOneNoteDialog_Next = "ImportOneNoteDialog_Next";
            
            public const string ImportOneNoteDialog_Title = "ImportOneNoteDialog_Title";
            
            public const string ImportOneNoteDialogController_MessageDontInstallOneNote = "ImportOneNoteDialogController_MessageDontInstallOneNote";
            
            public const string ImportOneNoteDialogController_MessageDontInstallOneNote_Title = "ImportOneNoteDialogController_MessageDontInstallOneNote_Title";
            
            public const string InserNotebook_Default = "InserNotebook_Default";
            
            public const string InsertHyperlink_WrongContent = "InsertHyperlink_WrongContent";
            
            public const string InsertItemDialog_InsertSubtag = "InsertItemDialog_InsertSubtag";
            
            public const string InsertItemDialog_Title = "InsertItemDialog_Title";
            
            public const string InsertNotebook_CreationDate = "InsertNotebook_CreationDate";
            
            public const string InsertNotebook_Description = "InsertNotebook_Description";
            
            public const string InsertNotebook_General = "InsertNotebook_General";
            
            public const string InsertNotebook_Header = "InsertNotebook_Header";
            
            public const string InsertNotebook_Identifier = "InsertNotebook_Identifier";
            
            public const string InsertNotebook_LocalOnly = "InsertNotebook_LocalOnly";
            
            public const string InsertNotebook_ModificationDate = "InsertNotebook_ModificationDate";
            
            public const string InsertNotebook_Name = "InsertNotebook_Name";
            
            public const string InsertNotebook_NewestFirst = "InsertNotebook_NewestFirst";
            
            public const string InsertNotebook_OldestFirst = "InsertNotebook_OldestFirst";
            
            public const string InsertNotebook_PropertiesHeader = "InsertNotebook_PropertiesHeader";
            
            public const string InsertNotebook_Published = "InsertNotebook_Published";
            
            public const string InsertNotebook_Publishing = "InsertNotebook_Publishing";
            
            public const string InsertNotebook_SharingUrl = "InsertNotebook_SharingUrl";
            
            public const string InsertNotebook_SortNotes = "InsertNotebook_SortNotes";
            
            public const string InsertNotebook_Synchronized = "InsertNotebook_Synchronized";
            
            public const string InsertNotebook_Type = "InsertNotebook_Type";
            
            public const string InsertNotebook_URL = "InsertNotebook_URL";
            
            public const string InsertNotebookDialog_NameIsDuplicated = "InsertNotebookDialog_NameIsDuplicated";
            
            public const string InsertNotebookDialog_NameIsIncorrect = "InsertNotebookDialog_NameIsIncorrect";
            
            public const string InsertSavedSearch_Name = "InsertSavedSearch_Name";
            
            public const string InsertSavedSearch_Query = "InsertSavedSearch_Query";
            
            public const string InsertTableDialog_Columns = "InsertTableDialog_Columns";
            
            public const string InsertTableDialog_Rows = "InsertTableDialog_Rows";
            
            public const string InsertTableDialog_TableSizeError = "InsertTableDialog_TableSizeError";
            
            public const string InsertTableDialog_Title = "InsertTableDialog_Title";
            
            public const string InsertTableDialog_Width = "InsertTableDialog_Width";
            
            public const string InsertTableDialog_WidthType_Percents = "InsertTableDialog_WidthType_Percents";
            
            public const string InsertTableDialog_WidthType_Pixels = "InsertTableDialog_WidthType_Pixels";
            
            public const string InsertTagDialog_TagExists = "InsertTagDialog_TagExists";
            
            public const string ListContainer_Created = "ListContainer_Created";
            
            public const string ListContainer_DateCreated = "ListContainer_DateCreated";
            
            public const string ListContainer_DateUpdated = "ListContainer_DateUpdated";
            
            public const string ListContainer_ReverseSort = "ListContainer_ReverseSort";
            
            public const string ListContainer_ShowGroups = "ListContainer_ShowGroups";
            
            public const string ListContainer_Size = "ListContainer_Size";
            
            public const string ListContainer_SourceURL = "ListContainer_SourceURL";
            
            public const string ListContainer_TagDateCreated = "ListContainer_TagDateCreated";
            
            public const string ListContainer_TagDateUpdated = "ListContainer_TagDateUpdated";
            
            public const string ListContainer_Tagged = "ListContainer_Tagged";
            
            public const string ListContainer_TagSize = "ListContainer_TagSize";
            
            public const string ListContainer_TagSourceURL = "ListContainer_TagSourceURL";
            
            public const string ListContainer_TagTitle = "ListContainer_TagTitle";
            
            public const string ListContainer_Title = "ListContainer_Title";
            
            public const string ListContainer_Updated = "ListContainer_Updated";
            
            public const string LocationDialog_AltitudeLimitMessage = "LocationDialog_AltitudeLimitMessage";
            
            public const string LocationDialog_ClearAll = "LocationDialog_ClearAll";
            
            public const string LocationDialog_CurrentLocation = "LocationDialog_CurrentLocation";
            
            public const string LocationDialog_Details = "LocationDialog_Details";
            
            public const string LocationDialog_LatitudeLimitMessage = "LocationDialog_LatitudeLimitMessage";
            
            public const string LocationDialog_LongitudeLimitMessage = "LocationDialog_LongitudeLimitMessage";
            
            public const string LocationDialog_Title = "LocationDialog_Title";
            
            public const string MainMenu_AddLink = "MainMenu_AddLink";
            
            public const string MainMenu_Alignment = "MainMenu_Alignment";
            
            public const string MainMenu_AttachFile = "MainMenu_AttachFile";
            
            public const string MainMenu_AutoUpdateFolder = "MainMenu_AutoUpdateFolder";
            
            public const string MainMenu_Bold = "MainMenu_Bold";
            
            public const string MainMenu_BulletedList = "MainMenu_BulletedList";
            
            public const string MainMenu_Center = "MainMenu_Center";
            
            public const string MainMenu_ClippingPreferences = "MainMenu_ClippingPreferences";
            
            public const string MainMenu_DecreaseIndent = "MainMenu_DecreaseIndent";
            
            public const string MainMenu_Delete = "MainMenu_Delete";
            
            public const string MainMenu_Edit = "MainMenu_Edit";
            
            public const string MainMenu_Edit_SelectAll = "MainMenu_Edit_SelectAll";
            
            public const string MainMenu_EditCopy = "MainMenu_EditCopy";
            
            public const string MainMenu_EditCut = "MainMenu_EditCut";
            
            public const string MainMenu_EditPaste = "MainMenu_EditPaste";
            
            public const string MainMenu_EditPastePlain = "MainMenu_EditPastePlain";
            
            public const string MainMenu_EditPasteSpc = "MainMenu_EditPasteSpc";
            
            public const string MainMenu_EditRedo = "MainMenu_EditRedo";
            
            public const string MainMenu_EditSelectAll = "MainMenu_EditSelectAll";
            
            public const string MainMenu_EditUndo = "MainMenu_EditUndo";
            
            public const string MainMenu_EncryptSelectedText = "MainMenu_EncryptSelectedText";
            
            public const string MainMenu_ENPortable = "MainMenu_ENPortable";
            
            public const string MainMenu_Evernote = "MainMenu_Evernote";
            
            public const string MainMenu_Exit = "MainMenu_Exit";
            
            public const string MainMenu_File = "MainMenu_File";
            
            public const string MainMenu_FileEmail = "MainMenu_FileEmail";
            
            public const string MainMenu_FileExport = "MainMenu_FileExport";
            
            public const string MainMenu_FileImport = "MainMenu_FileImport";
            
            public const string MainMenu_FileImportEv2xDatabase = "MainMenu_FileImportEv2xDatabase";
            
            public const string MainMenu_FileImportEvExport = "MainMenu_FileImportEvExport";
            
            public const string MainMenu_FileImportOneNote = "MainMenu_FileImportOneNote";
            
            public const string MainMenu_FileNew = "MainMenu_FileNew";
            
            public const string MainMenu_FileNewInkNote = "MainMenu_FileNewInkNote";
            
            public const string MainMenu_FileNewNote = "MainMenu_FileNewNote";
            
            public const string MainMenu_FileNewNotebook = "MainMenu_FileNewNotebook";
            
            public const string MainMenu_FileNewSavedSearch = "MainMenu_FileNewSavedSearch";
            
            public const string MainMenu_FileNewTag = "MainMenu_FileNewTag";
            
            public const string MainMenu_FileNewWebCamNote = "MainMenu_FileNewWebCamNote";
            
            public const string MainMenu_FilePageSetup = "MainMenu_FilePageSetup";
            
            public const string MainMenu_FilePrint = "MainMenu_FilePrint";
            
            public const string MainMenu_FilePrintPreview = "MainMenu_FilePrintPreview";
            
            public const string MainMenu_FileResetSavedSearch = "MainMenu_FileResetSavedSearch";
            
            public const string MainMenu_Find = "MainMenu_Find";
            
            public const string MainMenu_FindNext = "MainMenu_FindNext";
            
            public const string MainMenu_FindNotes = "MainMenu_FindNotes";
            
            public const string MainMenu_FindPrev = "MainMenu_FindPrev";
            
            public const string MainMenu_FindWithin = "MainMenu_FindWithin";
            
            public const string MainMenu_Font = "MainMenu_Font";
            
            public const string MainMenu_Format = "MainMenu_Format";
            
            public const string MainMenu_GoToSelectedNote = "MainMenu_GoToSelectedNote";
            
            public const string MainMenu_Help = "MainMenu_Help";
            
            public const string MainMenu_HelpAbout = "MainMenu_HelpAbout";
            
            public const string MainMenu_HelpActivityLog = "MainMenu_HelpActivityLog";
            
            public const string MainMenu_HelpCheckForUpdates = "MainMenu_HelpCheckForUpdates";
            
            public const string MainMenu_HelpKeyboardShorts = "MainMenu_HelpKeyboardShorts";
            
            public const string MainMenu_HelpOnlineHelp = "MainMenu_HelpOnlineHelp";
            
            public const string MainMenu_HelpTechSupport = "MainMenu_HelpTechSupport";
            
            public const string MainMenu_HorizontalRule = "MainMenu_HorizontalRule";
            
            public const string MainMenu_IncreaseIndent = "MainMenu_IncreaseIndent";
            
            public const string MainMenu_Indent = "MainMenu_Indent";
            
            public const string MainMenu_InsertTable = "MainMenu_InsertTable";
            
            public const string MainMenu_Italic = "MainMenu_Italic";
            
            public const string MainMenu_JumpToSelection = "MainMenu_JumpToSelection";
            
            public const string MainMenu_Justify = "MainMenu_Justify";
            
            public const string MainMenu_Larger = "MainMenu_Larger";
            
            public const string MainMenu_Left = "MainMenu_Left";
            
            public const string MainMenu_Link = "MainMenu_Link";
            
            public const string MainMenu_Lists = "MainMenu_Lists";
            
            public const string MainMenu_MoveToTrash = "MainMenu_MoveToTrash";
            
            public const string MainMenu_Note = "MainMenu_Note";
            
            public const string MainMenu_NoteAttributes = "MainMenu_NoteAttributes";
            
            public const string MainMenu_NoteDelete = "MainMenu_NoteDelete";
            
            public const string MainMenu_NoteMerge = "MainMenu_NoteMerge";
            
            public const string MainMenu_NoteReindex = "MainMenu_NoteReindex";
            
            public const string MainMenu_NoteSpellCheck = "MainMenu_NoteSpellCheck";
            
            public const string MainMenu_NoteTag = "MainMenu_NoteTag";
            
            public const string MainMenu_NoteUndelete = "MainMenu_NoteUndelete";
            
            public const string MainMenu_NoteViewGoogleEarth = "MainMenu_NoteViewGoogleEarth";
            
            public const string MainMenu_NumberedList = "MainMenu_NumberedList";
            
            public const string MainMenu_OpenTrunk = "MainMenu_OpenTrunk";
            
            public const string MainMenu_ReleaseNotes = "MainMenu_ReleaseNotes";
            
            public const string MainMenu_RemoveLink = "MainMenu_RemoveLink";
            
            public const string MainMenu_Right = "MainMenu_Right";
            
            public const string MainMenu_SaveAttachments = "MainMenu_SaveAttachments";
            
            public const string MainMenu_ShowEditingToolbar = "MainMenu_ShowEditingToolbar";
            
            public const string MainMenu_ShowLeftPanel = "MainMenu_ShowLeftPanel";
            
            public const string MainMenu_ShowMiddlePanel = "MainMenu_ShowMiddlePanel";
            
            public const string MainMenu_ShowNoteInfo = "MainMenu_ShowNoteInfo";
            
            public const string MainMenu_ShowNotePanel = "MainMenu_ShowNotePanel";
            
            public const string MainMenu_ShowQueryDefinition = "MainMenu_ShowQueryDefinition";
            
            public const string MainMenu_SimplifyFormatting = "MainMenu_SimplifyFormatting";
            
            public const string MainMenu_Smaller = "MainMenu_Smaller";
            
            public const string MainMenu_Strikethrough = "MainMenu_Strikethrough";
            
            public const string MainMenu_Style = "MainMenu_Style";
            
            public const string MainMenu_ToDo = "MainMenu_ToDo";
            
            public const string MainMenu_ToDo_CheckAll = "MainMenu_ToDo_CheckAll";
            
            public const string MainMenu_ToDo_InsertCheckBox = "MainMenu_ToDo_InsertCheckBox";
            
            public const string MainMenu_ToDo_UncheckAll = "MainMenu_ToDo_UncheckAll";
            
            public const string MainMenu_ToolAccInfo = "MainMenu_ToolAccInfo";
            
            public const string MainMenu_ToolAccPage = "MainMenu_ToolAccPage";
            
            public const string MainMenu_ToolOptions = "MainMenu_ToolOptions";
            
            public const string MainMenu_Tools = "MainMenu_Tools";
            
            public const string MainMenu_ToolSignIn = "MainMenu_ToolSignIn";
            
            public const string MainMenu_ToolSignOut = "MainMenu_ToolSignOut";
            
            public const string MainMenu_ToolsSync = "MainMenu_ToolsSync";
            
            public const string MainMenu_Underline = "MainMenu_Underline";
            
            public const string MainMenu_View = "MainMenu_View";
            
            public const string MainMenu_ViewCustomHeight = "MainMenu_ViewCustomHeight";
            
            public const string MainMenu_ViewNoteList = "MainMenu_ViewNoteList";
            
            public const string MainMenu_ViewNoteMixed = "MainMenu_ViewNoteMixed";
            
            public const string MainMenu_ViewNoteThumbnail = "MainMenu_ViewNoteThumbnail";
            
            public const string MergeNotesHeader = "MergeNotesHeader";
            
            public const string Message_NoPrinterInstalled = "Message_NoPrinterInstalled";
            
            public const string MessageBox_CreateConfirm31DBCopy_BtnCancel = "MessageBox_CreateConfirm31DBCopy_BtnCancel";
            
            public const string MessageBox_CreateConfirm31DBCopy_BtnOk = "MessageBox_CreateConfirm31DBCopy_BtnOk";
            
            public const string MessageBox_CreateConfirm31DBCopy_Info = "MessageBox_CreateConfirm31DBCopy_Info";
            
            public const string MessageBox_CreateConfirm31DBCopy_InfoBold = "MessageBox_CreateConfirm31DBCopy_InfoBold";
            
            public const string MessageBox_DeleteNote_Info = "MessageBox_DeleteNote_Info";
            
            public const string MessageBox_DeleteNote_InfoBold = "MessageBox_DeleteNote_InfoBold";
            
            public const string MessageBox_DeleteNotebook_BtnCancel = "MessageBox_DeleteNotebook_BtnCancel";
            
            public const string MessageBox_DeleteNotebook_BtnOk = "MessageBox_DeleteNotebook_BtnOk";
            
            public const string MessageBox_DeleteNotebook_Info = "MessageBox_DeleteNotebook_Info";
            
            public const string MessageBox_DeleteNotebook_InfoBold = "MessageBox_DeleteNotebook_InfoBold";
            
            public const string MessageBox_DeleteNoteFromTrash_Info = "MessageBox_DeleteNoteFromTrash_Info";
            
            public const string MessageBox_DeleteNoteFromTrash_InfoBold = "MessageBox_DeleteNoteFromTrash_InfoBold";
            
            public const string MessageBox_DeleteNoteToTrash_Info = "MessageBox_DeleteNoteToTrash_Info";
            
            public const string MessageBox_DeleteNoteToTrash_InfoBold = "MessageBox_DeleteNoteToTrash_InfoBold";
            
            public const string MessageBox_DeleteTableColumn = "MessageBox_DeleteTableColumn";
            
            public const string MessageBox_DeleteTableRow = "MessageBox_DeleteTableRow";
            
            public const string MessageBox_DeleteTags_InfoBold = "MessageBox_DeleteTags_InfoBold";
            
            public const string MessageBox_ErrorCaption = "MessageBox_ErrorCaption";
            
            public const string MessageBox_ErrorResourceAlreadyOpened = "MessageBox_ErrorResourceAlreadyOpened";
            
            public const string MessageBox_InkNotesCantBeMerged = "MessageBox_InkNotesCantBeMerged";
            
            public const string MessageBox_NoteContentSizeExceeded = "MessageBox_NoteContentSizeExceeded";
            
            public const string MessageBox_NoteSizeExceeded = "MessageBox_NoteSizeExceeded";
            
            public const string MessageBoxController_BtnAbandonChanges = "MessageBoxController_BtnAbandonChanges";
            
            public const string MessageBoxController_BtnCancel = "MessageBoxController_BtnCancel";
            
            public const string MessageBoxController_BtnGoPremium = "MessageBoxController_BtnGoPremium";
            
            public const string MessageBoxController_BtnNo = "MessageBoxController_BtnNo";
            
            public const string MessageBoxController_BtnSaveAttachments = "MessageBoxController_BtnSaveAttachments";
            
            public const string MessageBoxController_BtnYes = "MessageBoxController_BtnYes";
            
            public const string MessageBoxController_ChangeDBFolder = "MessageBoxController_ChangeDBFolder";
            
            public const string MessageBoxController_CheckSpellingCompleted = "MessageBoxController_CheckSpellingCompleted";
            
            public const string MessageBoxController_ConfirmFileReplacement_Big = "MessageBoxController_ConfirmFileReplacement_Big";
            
            public const string MessageBoxController_ConfirmFileReplacement_Cancel = "MessageBoxController_ConfirmFileReplacement_Cancel";
            
            public const string MessageBoxController_ConfirmFileReplacement_No = "MessageBoxController_ConfirmFileReplacement_No";
            
            public const string MessageBoxController_ConfirmFileReplacement_Small = "MessageBoxController_ConfirmFileReplacement_Small";
            
            public const string MessageBoxController_ConfirmFileReplacement_Yes = "MessageBoxController_ConfirmFileReplacement_Yes";
            
            public const string MessageBoxController_ConfirmFileReplacement_YesToAll = "MessageBoxController_ConfirmFileReplacement_YesToAll";
            
            public const string MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnRun = "MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnRun";
            
            public const string MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnSave = "MessageBoxController_CreateDeleteSavedSearchMessageBox_BtnSave";
            
            public const string MessageBoxController_CreateDeleteSavedSearchMessageBox_Text = "MessageBoxController_CreateDeleteSavedSearchMessageBox_Text";
            
            public const string MessageBoxController_CreateDeleteSavedSearchMessageBox_Title = "MessageBoxController_CreateDeleteSavedSearchMessageBox_Title";
            
            public const string MessageBoxController_DontHaveAccess = "MessageBoxController_DontHaveAccess";
            
            public const string MessageBoxController_GetRealPlayerButton = "MessageBoxController_GetRealPlayerButton";
            
            public const string MessageBoxController_GetRealPlayerInfo = "MessageBoxController_GetRealPlayerInfo";
            
            public const string MessageBoxController_HotKeyExists = "MessageBoxController_HotKeyExists";
            
            public const string MessageBoxController_LoginBeforeClipping = "MessageBoxController_LoginBeforeClipping";
            
            public const string MessageBoxController_NoConnectionMessageBox_Text = "MessageBoxController_NoConnectionMessageBox_Text";
            
            public const string MessageBoxController_NoConnectionMessageBox_Title = "MessageBoxController_NoConnectionMessageBox_Title";
            
            public const string MessageBoxController_OkButton = "MessageBoxController_OkButton";
            
            public const string MessageBoxController_OpenedNotesCountWarning = "MessageBoxController_OpenedNotesCountWarning";
            
            public const string MessageBoxController_OpenNotesWarning = "MessageBoxController_OpenNotesWarning";
            
            public const string MessageBoxController_Retry = "MessageBoxController_Retry";
            
            public const string MessageBoxController_SyncInProgress_CancelAndSignOut = "MessageBoxController_SyncInProgress_CancelAndSignOut";
            
            public const string MessageBoxController_SyncInProgress_Content = "MessageBoxController_SyncInProgress_Content";
            
            public const string MessageBoxController_SyncInProgress_Title = "MessageBoxController_SyncInProgress_Title";
            
            public const string MessageBoxController_SyncInProgress_WaitAndSignOut = "MessageBoxController_SyncInProgress_WaitAndSignOut";
            
            public const string MessageBoxController_UpgradeToEvernotePremiumBtn = "MessageBoxController_UpgradeToEvernotePremiumBtn";
            
            public const string MessageBoxController_WrongFileType_Big = "MessageBoxController_WrongFileType_Big";
            
            public const string MessageBoxController_WrongFileType_Small = "MessageBoxController_WrongFileType_Small";
            
            public const string MessageBoxController_WrongHotKey = "MessageBoxController_WrongHotKey";
            
            public const string MessageBoxDelete_TagInfo = "MessageBoxDelete_TagInfo";
            
            public const string MessageDelete_CheckBoxOffer = "MessageDelete_CheckBoxOffer";
            
            public const string NATIVE_INKRECO_ALLRIGHTSRESERVED = "NATIVE_INKRECO_ALLRIGHTSRESERVED";
            
            public const string NATIVE_INKRECO_EVERNOTECOPYRIGHT = "NATIVE_INKRECO_EVERNOTECOPYRIGHT";
            
            public const string NATIVE_MAILNOTE_NODEFMAILCLIENT = "NATIVE_MAILNOTE_NODEFMAILCLIENT";
            
            public const string NATIVE_NOTE_UNTITLEDNOTE = "NATIVE_NOTE_UNTITLEDNOTE";
            
            public const string NATIVE_NOTEMERGER_AUTHOR = "NATIVE_NOTEMERGER_AUTHOR";
            
            public const string NATIVE_NOTEMERGER_MAP = "NATIVE_NOTEMERGER_MAP";
            
            public const string NATIVE_NOTEMERGER_SOURCEURL = "NATIVE_NOTEMERGER_SOURCEURL";
            
            public const string NATIVE_SCREENCAPTURE_DESKTOPTITLE = "NATIVE_SCREENCAPTURE_DESKTOPTITLE";
            
            public const string NATIVE_SCREENCAPTURE_RECTSIZETIP = "NATIVE_SCREENCAPTURE_RECTSIZETIP";
            
            public const string NATIVE_SCREENCAPTURE_WINDOWTITLE = "NATIVE_SCREENCAPTURE_WINDOWTITLE";
            
            public const string NoSelectedNotes_Text = "NoSelectedNotes_Text";
            
            public const string Notebook_DescriptionInvalidText = "Notebook_DescriptionInvalidText";
            
            public const string Notebook_NameInvalidText = "Notebook_NameInvalidText";
            
            public const string Notebook_UriInvalidText = "Notebook_UriInvalidText";
            
            public const string NotebookController_NotebooksMaxTitle = "NotebookController_NotebooksMaxTitle";
            
            public const string NotebookList_NotebookExist = "NotebookList_NotebookExist";
            
            public const string NotebookList_RootElement = "NotebookList_RootElement";
            
            public const string NotebookListController_LastNonLocal = "NotebookListController_LastNonLocal";
            
            public const string NotebooksList_Header = "NotebooksList_Header";
            
            public const string NotebooksMenu_CreateNotebook = "NotebooksMenu_CreateNotebook";
            
            public const string NotebooksMenu_DeleteNotebook = "NotebooksMenu_DeleteNotebook";
            
            public const string NotebooksMenu_ExportNotesNotebook = "NotebooksMenu_ExportNotesNotebook";
            
            public const string NotebooksMenu_Properties = "NotebooksMenu_Properties";
            
            public const string NotebooksMenu_RenameNotebook = "NotebooksMenu_RenameNotebook";
            
            public const string NotebooksMenu_StopPublishing = "NotebooksMenu_StopPublishing";
            
            public const string NoteContainer_NoItemsInfo = "NoteContainer_NoItemsInfo";
            
            public const string NoteContainer_ViewAllNotes = "NoteContainer_ViewAllNotes";
            
            public const string NoteController_NoteMaxTitle = "NoteController_NoteMaxTitle";
            
            public const string NoteHistory_DownloadProgress = "NoteHistory_DownloadProgress";
            
            public const string NoteHistoryProvidePassword_Text = "NoteHistoryProvidePassword_Text";
            
            public const string NoteLimit_AnyUserModifyAttachment = "NoteLimit_AnyUserModifyAttachment";
            
            public const string NoteLimit_FreeUserAddAttachemnt = "NoteLimit_FreeUserAddAttachemnt";
            
            public const string NoteLimit_FreeUserAddContents = "NoteLimit_FreeUserAddContents";
            
            public const string NoteLimit_FreeUserCreateNoteFromAttachment = "NoteLimit_FreeUserCreateNoteFromAttachment";
            
            public const string NoteLimit_FreeUserImportNote = "NoteLimit_FreeUserImportNote";
            
            public const string NoteLimit_FreeUserMergeNotes = "NoteLimit_FreeUserMergeNotes";
            
            public const string NoteLimit_FreeUserModifyAttachmentMessage = "NoteLimit_FreeUserModifyAttachmentMessage";
            
            public const string NoteLimit_FreeUserReadOnlyAttachments = "NoteLimit_FreeUserReadOnlyAttachments";
            
            public const string NoteListToday = "NoteListToday";
            
            public const string NoteTagsView_NotTagged = "NoteTagsView_NotTagged";
            
            public const string NoteView_AllowRecoStatusToolTip = "NoteView_AllowRecoStatusToolTip";
            
            public const string NoteView_Altitude = "NoteView_Altitude";
            
            public const string NoteView_Author = "NoteView_Author";
            
            public const string NoteView_Clear = "NoteView_Clear";
            
            public const string NoteView_Created = "NoteView_Created";
            
            public const string NoteView_DisallowRecoStatusToolTip = "NoteView_DisallowRecoStatusToolTip";
            
            public const string NoteView_Edit = "NoteView_Edit";
            
            public const string NoteView_EditSourceUrl = "NoteView_EditSourceUrl";
            
            public const string NoteView_GoogleMapValueRegex = "NoteView_GoogleMapValueRegex";
            
            public const string NoteView_ImgComplete = "NoteView_ImgComplete";
            
            public const string NoteView_ImgNA = "NoteView_ImgNA";
            
            public const string NoteView_Latitude = "NoteView_Latitude";
            
            public const string NoteView_Location = "NoteView_Location";
            
            public const string NoteView_Longitude = "NoteView_Longitude";
            
            public const string NoteView_Notebook = "NoteView_Notebook";
            
            public const string NoteView_NoteHistory = "NoteView_NoteHistory";
            
            public const string NoteView_NoteURLEmptyMessage = "NoteView_NoteURLEmptyMessage";
            
            public const string NoteView_Open = "NoteView_Open";
            
            public const string NoteView_Set = "NoteView_Set";
            
            public const string NoteView_SetSourceUrl = "NoteView_SetSourceUrl";
            
            public const string NoteView_SetToCurrentDate = "NoteView_SetToCurrentDate";
            
            public const string NoteView_TitleInvalidText = "NoteView_TitleInvalidText";
            
            public const string NoteView_Updated = "NoteView_Updated";
            
            public const string NoteView_ViewOnMap = "NoteView_ViewOnMap";
            
            public const string NoteViewTypeSwitcher_ViewNoteList = "NoteViewTypeSwitcher_ViewNoteList";
            
            public const string NoteViewTypeSwitcher_ViewNoteMixed = "NoteViewTypeSwitcher_ViewNoteMixed";
            
            public const string NoteViewTypeSwitcher_ViewNoteThumbnail = "NoteViewTypeSwitcher_ViewNoteThumbnail";
            
            public const string NotifyIcon_ClipCurrentSelection = "NotifyIcon_ClipCurrentSelection";
            
            public const string NotifyIcon_Header = "NotifyIcon_Header";
            
            public const string NotifyIcon_NewNoteMenu = "NotifyIcon_NewNoteMenu";
            
            public const string NotifyIcon_OpenEvernote = "NotifyIcon_OpenEvernote";
            
            public const string NotifyIcon_StartScreenClipping = "NotifyIcon_StartScreenClipping";
            
            public const string OneNoteImport_CreateNote = "OneNoteImport_CreateNote";
            
            public const string OneNoteImport_CreateNotebook = "OneNoteImport_CreateNotebook";
            
            public const string OneNoteImport_FirstAction = "OneNoteImport_FirstAction";
            
            public const string OneNoteImport_FirstHeader = "OneNoteImport_FirstHeader";
            
            public const string OneNoteImport_FirstInformation = "OneNoteImport_FirstInformation";
            
            public const string OneNoteImport_NoSectionsInformation = "OneNoteImport_NoSectionsInformation";
            
            public const string OneNoteImport_SecondAction = "OneNoteImport_SecondAction";
            
            public const string OneNoteImport_SecondHeader = "OneNoteImport_SecondHeader";
            
            public const string OneNoteImport_SelectSectionsInformation = "OneNoteImport_SelectSectionsInformation";
            
            public const string OneNoteImport_ThirdAction = "OneNoteImport_ThirdAction";
            
            public const string Option_DisplayTab = "Option_DisplayTab";
            
            public const string Option_SpellingTab = "Option_SpellingTab";
            
            public const string Option_SpellingTab_ErrorNoSpellCheckLanguageSelected = "Option_SpellingTab_ErrorNoSpellCheckLanguageSelected";
            
            public const string OptionDialog_RestartApplication = "OptionDialog_RestartApplication";
            
            public const string Options_GeneralTab = "Options_GeneralTab";
            
            public const string Options_HotKeysTab = "Options_HotKeysTab";
            
            public const string Options_Title = "Options_Title";
            
            public const string OptionsApply = "OptionsApply";
            
            public const string OptionsLanguage = "OptionsLanguage";
            
            public const string OptionTab_GroupName = "OptionTab_GroupName";
            
            public const string OptionTab_NoteList = "OptionTab_NoteList";
            
            public const string OptionTab_NoteText = "OptionTab_NoteText";
            
            public const string OptionTab_SourceList = "OptionTab_SourceList";
            
            public const string Password_InvalidPasswordText = "Password_InvalidPasswordText";
            
            public const string PasteSpec_Bitmap = "PasteSpec_Bitmap";
            
            public const string PasteSpec_FileDrop = "PasteSpec_FileDrop";
            
            public const string PasteSpec_FormattedText = "PasteSpec_FormattedText";
            
            public const string PasteSpec_SimpleText = "PasteSpec_SimpleText";
            
            public const string PasteSpecialDialog_Label = "PasteSpecialDialog_Label";
            
            public const string PasteSpecialDialog_Title = "PasteSpecialDialog_Title";
            
            public const string PDFFilesFilter = "PDFFilesFilter";
            
            public const string ProgressDialog_ImportingNote = "ProgressDialog_ImportingNote";
            
            public const string ProvidePassword_Text = "ProvidePassword_Text";
            
            public const string ProvidePassword_Title = "ProvidePassword_Title";
            
            public const string Proxy_Information = "Proxy_Information";
            
            public const string Proxy_Password = "Proxy_Password";
            
            public const string Proxy_UserName = "Proxy_UserName";
            
            public const string QueryAll = "QueryAll";
            
            public const string QueryAnd = "QueryAnd";
            
            public const string QueryAny = "QueryAny";
            
            public const string QueryContaining = "QueryContaining";
            
            public const string QueryContainsTheWord = "QueryContainsTheWord";
            
            public const string QueryContainsTheWords = "QueryContainsTheWords";
            
            public const string QueryContainsWord = "QueryContainsWord";
            
            public const string QueryContainsWords = "QueryContainsWords";
            
            public const string QueryCreatedBefore = "QueryCreatedBefore";
            
            public const string QueryCreatedSince = "QueryCreatedSince";
            
            public const string QueryDefinitionPanel_Reset = "QueryDefinitionPanel_Reset";
            
            public const string QueryDefinitionPanel_Save = "QueryDefinitionPanel_Save";
            
            public const string QueryDefinitionPanel_Viewing = "QueryDefinitionPanel_Viewing";
            
            public const string QueryDueBefore = "QueryDueBefore";
            
            public const string QueryDueSince = "QueryDueSince";
            
            public const string QueryMatching = "QueryMatching";
            
            public const string QueryNoneOfTheFollowing = "QueryNoneOfTheFollowing";
            
            public const string QueryOfTheFollowing = "QueryOfTheFollowing";
            
            public const string QueryTaggedWith = "QueryTaggedWith";
            
            public const string QueryTitledWith = "QueryTitledWith";
            
            public const string QueryUpdatedBefore = "QueryUpdatedBefore";
            
            public const string QueryUpdatedSince = "QueryUpdatedSince";
            
            public const string QueryWithAdvancedFilters = "QueryWithAdvancedFilters";
            
            public const string QueryWithSourceOf = "QueryWithSourceOf";
            
            public const string QuotaAlert50_DaysRemaining_GT15 = "QuotaAlert50_DaysRemaining_GT15";
            
            public const string QuotaAlert50_DaysRemaining_LE15 = "QuotaAlert50_DaysRemaining_LE15";
            
            public const string QuotaAlert75 = "QuotaAlert75";
            
            public const string QuotaAlert95 = "QuotaAlert95";
            
            public const string QuotaAlert95_Premium = "QuotaAlert95_Premium";
            
            public const string QuotaExceededAlert = "QuotaExceededAlert";
            
            public const string QuotaExceededAlert_Premium = "QuotaExceededAlert_Premium";
            
            public const string RegexValidationRule_TextShouldBeLonger = "RegexValidationRule_TextShouldBeLonger";
            
            public const string RegexValidationRule_TextShouldBeShorter = "RegexValidationRule_TextShouldBeShorter";
            
            public const string RegexValidationRule_ValueShouldBeBigger = "RegexValidationRule_ValueShouldBeBigger";
            
            public const string RegexValidationRule_ValueShouldBeLess = "RegexValidationRule_ValueShouldBeLess";
            
            public const string ReleaseNotes = "ReleaseNotes";
            
            public const string ReleaseNotes_Title = "ReleaseNotes_Title";
            
            public const string SavedSearch_Create = "SavedSearch_Create";
            
            public const string SavedSearch_Delete = "SavedSearch_Delete";
            
            public const string SavedSearch_Properties = "SavedSearch_Properties";
            
            public const string SavedSearch_Rename = "SavedSearch_Rename";
            
            public const string SavedSearch_SavedSearchNameInvalidText = "SavedSearch_SavedSearchNameInvalidText";
            
            public const string SavedSearchDialog_CreateTitle = "SavedSearchDialog_CreateTitle";
            
            public const string SavedSearchDialog_EditTitle = "SavedSearchDialog_EditTitle";
            
            public const string SavedSearches_EmptyMessage = "SavedSearches_EmptyMessage";
            
            public const string SavedSearches_Header = "SavedSearches_Header";
            
            public const string SavedSearchListController_SavedSearchMaxTitle = "SavedSearchListController_SavedSearchMaxTitle";
            
            public const string SavedSearchProperties_EmptyQuery = "SavedSearchProperties_EmptyQuery";
            
            public const string SavedSearchProperties_NameIsIncorrect = "SavedSearchProperties_NameIsIncorrect";
            
            public const string SavedSearchProperties_UnexistingItems = "SavedSearchProperties_UnexistingItems";
            
            public const string ScreenCapture_XHairTip = "ScreenCapture_XHairTip";
            
            public const string Search_QueryInvalidText = "Search_QueryInvalidText";
            
            public const string SearchExplanation_DateAfter = "SearchExplanation_DateAfter";
            
            public const string SearchExplanation_DateBefore = "SearchExplanation_DateBefore";
            
            public const string SearchExplanation_Due = "SearchExplanation_Due";
            
            public const string SearchExplanation_InThePast = "SearchExplanation_InThePast";
            
            public const string SignInDialog_BtnCancel = "SignInDialog_BtnCancel";
            
            public const string SignInDialog_BtnOk = "SignInDialog_BtnOk";
            
            public const string SignInDialog_ClipPages = "SignInDialog_ClipPages";
            
            public const string SignInDialog_ConnectionTimeOut = "SignInDialog_ConnectionTimeOut";
            
            public const string SignInDialog_CreateFreeAcc = "SignInDialog_CreateFreeAcc";
            
            public const string SignInDialog_CreateNotes = "SignInDialog_CreateNotes";
            
            public const string SignInDialog_DontHaveUsername = "SignInDialog_DontHaveUsername";
            
            public const string SignInDialog_FindOutMore = "SignInDialog_FindOutMore";
            
            public const string SignInDialog_ForgotPass = "SignInDialog_ForgotPass";
            
            public const string SignInDialog_ForgotPassUrl = "SignInDialog_ForgotPassUrl";
            
            public const string SignInDialog_GetFreeAccountNow = "SignInDialog_GetFreeAccountNow";
            
            public const string SigninDialog_GetStarted = "SigninDialog_GetStarted";
            
            public const string SignInDialog_HeaderInformation = "SignInDialog_HeaderInformation";
            
            public const string SignInDialog_HintHeader = "SignInDialog_HintHeader";
            
            public const string SignInDialog_Information = "SignInDialog_Information";
            
            public const string SignInDialog_LogIn = "SignInDialog_LogIn";
            
            public const string SignInDialog_Mute = "SignInDialog_Mute";
            
            public const string SignInDialog_NeedPassword = "SignInDialog_NeedPassword";
            
            public const string SignInDialog_OldVersion = "SignInDialog_OldVersion";
            
            public const string SignInDialog_OrganizeTasks = "SignInDialog_OrganizeTasks";
            
            public const string SignInDialog_Password = "SignInDialog_Password";
            
            public const string SignInDialog_Pause = "SignInDialog_Pause";
            
            public const string SignInDialog_Play = "SignInDialog_Play";
            
            public const string SignInDialog_RememberPassword = "SignInDialog_RememberPassword";
            
            public const string SignInDialog_Replay = "SignInDialog_Replay";
            
            public const string SignInDialog_ShareMemories = "SignInDialog_ShareMemories";
            
            public const string SignInDialog_SignIn = "SignInDialog_SignIn";
            
            public const string SignInDialog_Sound = "SignInDialog_Sound";
            
            public const string SignInDialog_StaySignedIn = "SignInDialog_StaySignedIn";
            
            public const string SignInDialog_SyncNote = "SignInDialog_SyncNote";
            
            public const string SignInDialog_TransportError = "SignInDialog_TransportError";
            
            public const string SignInDialog_UnknownError = "SignInDialog_UnknownError";
            
            public const string SignInDialog_UserName = "SignInDialog_UserName";
            
            public const string SignInDialog_WrongPassword = "SignInDialog_WrongPassword";
            
            public const string SignInDialog_WrongPasswordOrUsername = "SignInDialog_WrongPasswordOrUsername";
            
            public const string SignInDialog_WrongUsername = "SignInDialog_WrongUsername";
            
            public const string SoftwareUpdateController_CantDownloadUpdate = "SoftwareUpdateController_CantDownloadUpdate";
            
            public const string SoftwareUpdateForm_CancelButton = "SoftwareUpdateForm_CancelButton";
            
            public const string SoftwareUpdateForm_DownloadButton = "SoftwareUpdateForm_DownloadButton";
            
            public const string SoftwareUpdateForm_InstallButton = "SoftwareUpdateForm_InstallButton";
            
            public const string SoftwareUpdateForm_Title = "SoftwareUpdateForm_Title";
            
            public const string SoftwareUpdateForm_UpdatesFoundFormat = "SoftwareUpdateForm_UpdatesFoundFormat";
            
            public const string SpellingTab_ApplicationLanguage = "SpellingTab_ApplicationLanguage";
            
            public const string SpellingTab_DefaultLanguage = "SpellingTab_DefaultLanguage";
            
            public const string SpellingTab_PreferredLanguages = "SpellingTab_PreferredLanguages";
            
            public const string SpellingTab_SpellAsYouType = "SpellingTab_SpellAsYouType";
            
            public const string SpellingTab_SpellCheckLang = "SpellingTab_SpellCheckLang";
            
            public const string StylableControl_AlignCenter = "StylableControl_AlignCenter";
            
            public const string StylableControl_AlignJustify = "StylableControl_AlignJustify";
            
            public const string StylableControl_AlignLeft = "StylableControl_AlignLeft";
            
            public const string StylableControl_AlignRight = "StylableControl_AlignRight";
            
            public const string StylableControl_Bold = "StylableControl_Bold";
            
            public const string StylableControl_Brush = "StylableControl_Brush";
            
            public const string StylableControl_Bulleted_List = "StylableControl_Bulleted_List";
            
            public const string StylableControl_Cutter = "StylableControl_Cutter";
            
            public const string StylableControl_Indent = "StylableControl_Indent";
            
            public const string StylableControl_Italic = "StylableControl_Italic";
            
            public const string StylableControl_Numbered_List = "StylableControl_Numbered_List";
            
            public const string StylableControl_Outdent = "StylableControl_Outdent";
            
            public const string StylableControl_Pen = "StylableControl_Pen";
            
            public const string StylableControl_PenWidth1 = "StylableControl_PenWidth1";
            
            public const string StylableControl_PenWidth2 = "StylableControl_PenWidth2";
            
            public const string StylableControl_PenWidth3 = "StylableControl_PenWidth3";
            
            public const string StylableControl_PenWidth4 = "StylableControl_PenWidth4";
            
            public const string StylableControl_PenWidth5 = "StylableControl_PenWidth5";
            
            public const string StylableControl_PenWidth6 = "StylableControl_PenWidth6";
            
            public const string StylableControl_RecoShape = "StylableControl_RecoShape";
            
            public const string StylableControl_Redo = "StylableControl_Redo";
            
            public const string StylableControl_Ruler = "StylableControl_Ruler";
            
            public const string StylableControl_Selector = "StylableControl_Selector";
            
            public const string StylableControl_Strikethrough = "StylableControl_Strikethrough";
            
            public const string StylableControl_Table = "StylableControl_Table";
            
            public const string StylableControl_To_Do = "StylableControl_To_Do";
            
            public const string StylableControl_Underlined = "StylableControl_Underlined";
            
            public const string StylableControl_Undo = "StylableControl_Undo";
            
            public const string SyncInformation_NotesUploaded = "SyncInformation_NotesUploaded";
            
            public const string SyncInformation_PasswordInvalid = "SyncInformation_PasswordInvalid";
            
            public const string SyncLog_Title = "SyncLog_Title";
            
            public const string SyncMenu_ShowLog = "SyncMenu_ShowLog";
            
            public const string SyncPanel_Password = "SyncPanel_Password";
            
            public const string SyncPanel_UserName = "SyncPanel_UserName";
            
            public const string SyncStatus_Authenticating = "SyncStatus_Authenticating";
            
            public const string SyncStatus_Cancelled = "SyncStatus_Cancelled";
            
            public const string SyncStatus_Complete = "SyncStatus_Complete";
            
            public const string SyncStatus_Failed = "SyncStatus_Failed";
            
            public const string SyncStatus_LoadChangesList = "SyncStatus_LoadChangesList";
            
            public const string SyncStatus_SyncClientItems = "SyncStatus_SyncClientItems";
            
            public const string SyncStatus_SyncServerItems = "SyncStatus_SyncServerItems";
            
            public const string SyncTab_AutoSync = "SyncTab_AutoSync";
            
            public const string SyncTab_AutoSync_1 = "SyncTab_AutoSync_1";
            
            public const string SyncTab_AutoSync_2 = "SyncTab_AutoSync_2";
            
            public const string SyncTab_AutoSync_3 = "SyncTab_AutoSync_3";
            
            public const string SyncTab_AutoSync_4 = "SyncTab_AutoSync_4";
            
            public const string SyncTab_EnableSyncNotifications = "SyncTab_EnableSyncNotifications";
            
            public const string SyncTab_GeneralGroup = "SyncTab_GeneralGroup";
            
            public const string SyncTab_LastSync = "SyncTab_LastSync";
            
            public const string SyncTab_Password = "SyncTab_Password";
            
            public const string SyncTab_RememberPassword = "SyncTab_RememberPassword";
            
            public const string SyncTab_StatisticsGroup = "SyncTab_StatisticsGroup";
            
            public const string SyncTab_UserName = "SyncTab_UserName";
            
            public const string SyncTab_WarnMeWhileSyncing = "SyncTab_WarnMeWhileSyncing";
            
            public const string TagController_TagsMaxTitle = "TagController_TagsMaxTitle";
            
            public const string TagList_RootElement = "TagList_RootElement";
            
            public const string TagList_TagNameIsIncorrect = "TagList_TagNameIsIncorrect";
            
            public const string TagListController_NewTagLabel = "TagListController_NewTagLabel";
            
            public const string Tags_CircularReferenceError = "Tags_CircularReferenceError";
            
            public const string Tags_EmptyMessage = "Tags_EmptyMessage";
            
            public const string Tags_NoTagsAssign = "Tags_NoTagsAssign";
            
            public const string TagsMenu_CreateSubTag = "TagsMenu_CreateSubTag";
            
            public const string TagsMenu_CreateTag = "TagsMenu_CreateTag";
            
            public const string TagsMenu_DeleteTag = "TagsMenu_DeleteTag";
            
            public const string TagsMenu_DeleteTags = "TagsMenu_DeleteTags";
            
            public const string TagsMenu_HideUnusedTags = "TagsMenu_HideUnusedTags";
            
            public const string TagsMenu_RenameTag = "TagsMenu_RenameTag";
            
            public const string TagsMenu_SortByName = "TagsMenu_SortByName";
            
            public const string TagsMenu_SortByNoteCount = "TagsMenu_SortByNoteCount";
            
            public const string ThumbnailView_UseAutoZoom = "ThumbnailView_UseAutoZoom";
            
            public const string Toolbar_AllNotesBtn_label = "Toolbar_AllNotesBtn_label";
            
            public const string Toolbar_ContextMenu_IconAndText = "Toolbar_ContextMenu_IconAndText";
            
            public const string Toolbar_ContextMenu_IconOnly = "Toolbar_ContextMenu_IconOnly";
            
            public const string Toolbar_ContextMenu_TextOnly = "Toolbar_ContextMenu_TextOnly";
            
            public const string Toolbar_DeleteBtn_label = "Toolbar_DeleteBtn_label";
            
            public const string Toolbar_EmailNoteBtn_label = "Toolbar_EmailNoteBtn_label";
            
            public const string Toolbar_HideNoteInfoBtn_label = "Toolbar_HideNoteInfoBtn_label";
            
            public const string Toolbar_InkNoteBtn_label = "Toolbar_InkNoteBtn_label";
            
            public const string Toolbar_NewNoteBtn_label = "Toolbar_NewNoteBtn_label";
            
            public const string Toolbar_PrintNoteBtn_label = "Toolbar_PrintNoteBtn_label";
            
            public const string Toolbar_QuotaStatus_label = "Toolbar_QuotaStatus_label";
            
            public const string Toolbar_ShowNoteInfoBtn_label = "Toolbar_ShowNoteInfoBtn_label";
            
            public const string Toolbar_SyncBtn_label = "Toolbar_SyncBtn_label";
            
            public const string Toolbar_SyncBtn_tooltip = "Toolbar_SyncBtn_tooltip";
            
            public const string Toolbar_TrunkBtn_label = "Toolbar_TrunkBtn_label";
            
            public const string Toolbar_TrunkBtn_tooltip = "Toolbar_TrunkBtn_tooltip";
            
            public const string Toolbar_WebCamNoteBtn_label = "Toolbar_WebCamNoteBtn_label";
            
            public const string Trash = "Trash";
            
            public const string TrashNoteCount = "TrashNoteCount";
            
            public const string TrashPanel_AreYouSure = "TrashPanel_AreYouSure";
            
            public const string TrashPanel_Clear = "TrashPanel_Clear";
            
            public const string TrashPanel_Restore = "TrashPanel_Restore";
            
            public const string TrunkBrowser_Title = "TrunkBrowser_Title";
            
            public const string Updater_UpdatesAreNotFound = "Updater_UpdatesAreNotFound";
            
            public const string Updater_UpdatesAreNotFound_Title = "Updater_UpdatesAreNotFound_Title";
            
            public const string Updater_VersionNotFoundErrorMessage = "Updater_VersionNotFoundErrorMessage";
            
            public const string UpgradeAccount_NoteHistory = "UpgradeAccount_NoteHistory";
            
            public const string UpgradeAccount_NoteHistoryTitle = "UpgradeAccount_NoteHistoryTitle";
            
            public const string UpgradeAccountQuestion = "UpgradeAccountQuestion";
            
            public const string WarningForPreReleaseVersionMsg = "WarningForPreReleaseVersionMsg";
            
            public const string WebCamCaptureDialog_AddToEnBtn = "WebCamCaptureDialog_AddToEnBtn";
            
            public const string WebCamCaptureDialog_CaptureBtn = "WebCamCaptureDialog_CaptureBtn";
            
            public const string WebCamCaptureDialog_DiscardBtn = "WebCamCaptureDialog_DiscardBtn";
            
            public const string WebCamCaptureDialog_ReCaptureBtn = "WebCamCaptureDialog_ReCaptureBtn";
            
            public const string WebCamCaptureDialog_Title = "WebCamCaptureDialog_Title";
            
            public const string WebCamCaptureDialog_WebCamNotAvailable = "WebCamCaptureDialog_WebCamNotAvailable";
        }
    }
}
