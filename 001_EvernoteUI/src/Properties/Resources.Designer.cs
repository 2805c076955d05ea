namespace Evernote.UI.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "2.5.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=true)]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        private static object _internalSyncObject;
        private static global::System.Globalization.CultureInfo _resourceCulture;
        
        /// <summary>
        ///   Initializes a new instance of the <see cref="Evernote.UI.Properties.Resources"/> class.
        /// </summary>
        public Resources() {
        }
        
        /// <summary>
        ///   Used for implementing a thread-safe singleton.
        /// </summary>
        public static object InternalSyncObject {
            get {
                if (object.ReferenceEquals(_internalSyncObject, null)) {
                    global::System.Threading.Interlocked.CompareExchange(ref _internalSyncObject, new object(), null);
                }
                return _internalSyncObject;
            }
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null))
                {
                    global::System.Threading.Monitor.Enter(InternalSyncObject);
                    try {
                        if (object.ReferenceEquals(_resourceManager, null))
                            global::System.Threading.Interlocked.Exchange<global::System.Resources.ResourceManager>(ref _resourceManager, new global::System.Resources.ResourceManager("Evernote.UI.Properties.Resources", typeof(Resources).Assembly));
                    }
                    finally {
                        global::System.Threading.Monitor.Exit(InternalSyncObject);
                    }
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return _resourceCulture;
            }
            set {
                _resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string About_Evernote {
            get {
                return ResourceManager.GetString("About_Evernote", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AboutDialog_AboutEvernote {
            get {
                return ResourceManager.GetString("AboutDialog_AboutEvernote", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AboutDialog_Copyright {
            get {
                return ResourceManager.GetString("AboutDialog_Copyright", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AboutDialog_LearnMore {
            get {
                return ResourceManager.GetString("AboutDialog_LearnMore", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AboutDialog_Title {
            get {
                return ResourceManager.GetString("AboutDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AboutDialog_Version {
            get {
                return ResourceManager.GetString("AboutDialog_Version", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountInfo_Title {
            get {
                return ResourceManager.GetString("AccountInfo_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountOptions_TabSync {
            get {
                return ResourceManager.GetString("AccountOptions_TabSync", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountPrivileges_Admin {
            get {
                return ResourceManager.GetString("AccountPrivileges_Admin", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountPrivileges_Free {
            get {
                return ResourceManager.GetString("AccountPrivileges_Free", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountPrivileges_None {
            get {
                return ResourceManager.GetString("AccountPrivileges_None", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountPrivileges_Normal {
            get {
                return ResourceManager.GetString("AccountPrivileges_Normal", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountPrivileges_Premium {
            get {
                return ResourceManager.GetString("AccountPrivileges_Premium", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountPrivileges_VIP {
            get {
                return ResourceManager.GetString("AccountPrivileges_VIP", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountProperties_ButtonCancel {
            get {
                return ResourceManager.GetString("AccountProperties_ButtonCancel", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountProperties_ButtonOk {
            get {
                return ResourceManager.GetString("AccountProperties_ButtonOk", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_AccountLevel {
            get {
                return ResourceManager.GetString("AccountUsage_AccountLevel", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_Audio {
            get {
                return ResourceManager.GetString("AccountUsage_Audio", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_CameraPhone {
            get {
                return ResourceManager.GetString("AccountUsage_CameraPhone", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_CurrentMonthUsage {
            get {
                return ResourceManager.GetString("AccountUsage_CurrentMonthUsage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_DaysLeftInCycle {
            get {
                return ResourceManager.GetString("AccountUsage_DaysLeftInCycle", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_EmailNotesTo {
            get {
                return ResourceManager.GetString("AccountUsage_EmailNotesTo", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_HResPhotos {
            get {
                return ResourceManager.GetString("AccountUsage_HResPhotos", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_MB {
            get {
                return ResourceManager.GetString("AccountUsage_MB", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_NotesRemaining {
            get {
                return ResourceManager.GetString("AccountUsage_NotesRemaining", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_OutOf {
            get {
                return ResourceManager.GetString("AccountUsage_OutOf", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_TypedNotes {
            get {
                return ResourceManager.GetString("AccountUsage_TypedNotes", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_UpgradeAccount {
            get {
                return ResourceManager.GetString("AccountUsage_UpgradeAccount", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_Used {
            get {
                return ResourceManager.GetString("AccountUsage_Used", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AccountUsage_WebClips {
            get {
                return ResourceManager.GetString("AccountUsage_WebClips", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ActivityLogDialog_BtnAdvanced {
            get {
                return ResourceManager.GetString("ActivityLogDialog_BtnAdvanced", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ActivityLogDialog_BtnCopyToClipboard {
            get {
                return ResourceManager.GetString("ActivityLogDialog_BtnCopyToClipboard", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ActivityLogDialog_BtnSaveAs {
            get {
                return ResourceManager.GetString("ActivityLogDialog_BtnSaveAs", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ActivityLogDialog_Title {
            get {
                return ResourceManager.GetString("ActivityLogDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap AdBrowser_Default {
            get {
                object obj = ResourceManager.GetObject("AdBrowser_Default", _resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AdBrowserCloseAlert {
            get {
                return ResourceManager.GetString("AdBrowserCloseAlert", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AllNotebooksName {
            get {
                return ResourceManager.GetString("AllNotebooksName", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AppCommands_SelectNotebook {
            get {
                return ResourceManager.GetString("AppCommands_SelectNotebook", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Application_Title {
            get {
                return ResourceManager.GetString("Application_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_Add {
            get {
                return ResourceManager.GetString("AssignTagsDialog_Add", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_CreateTag {
            get {
                return ResourceManager.GetString("AssignTagsDialog_CreateTag", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_DeselectAll {
            get {
                return ResourceManager.GetString("AssignTagsDialog_DeselectAll", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_HideUnassignTags {
            get {
                return ResourceManager.GetString("AssignTagsDialog_HideUnassignTags", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_List {
            get {
                return ResourceManager.GetString("AssignTagsDialog_List", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_SelectedTags {
            get {
                return ResourceManager.GetString("AssignTagsDialog_SelectedTags", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_Title {
            get {
                return ResourceManager.GetString("AssignTagsDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_Tree {
            get {
                return ResourceManager.GetString("AssignTagsDialog_Tree", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AssignTagsDialog_ViewAvailableTags {
            get {
                return ResourceManager.GetString("AssignTagsDialog_ViewAvailableTags", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttachFileDialog_Choose {
            get {
                return ResourceManager.GetString("AttachFileDialog_Choose", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeAttachment {
            get {
                return ResourceManager.GetString("AttributeAttachment", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeAudio {
            get {
                return ResourceManager.GetString("AttributeAudio", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeBefore {
            get {
                return ResourceManager.GetString("AttributeBefore", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeContains {
            get {
                return ResourceManager.GetString("AttributeContains", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeCreated {
            get {
                return ResourceManager.GetString("AttributeCreated", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeDateRange {
            get {
                return ResourceManager.GetString("AttributeDateRange", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeDesktopApplication {
            get {
                return ResourceManager.GetString("AttributeDesktopApplication", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeDue {
            get {
                return ResourceManager.GetString("AttributeDue", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeDueToday {
            get {
                return ResourceManager.GetString("AttributeDueToday", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeDueTomorrow {
            get {
                return ResourceManager.GetString("AttributeDueTomorrow", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeEmail {
            get {
                return ResourceManager.GetString("AttributeEmail", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeEmailedtoEvernote {
            get {
                return ResourceManager.GetString("AttributeEmailedtoEvernote", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeEncryptedtext {
            get {
                return ResourceManager.GetString("AttributeEncryptedtext", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeFinishedtodoitems {
            get {
                return ResourceManager.GetString("AttributeFinishedtodoitems", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeImages {
            get {
                return ResourceManager.GetString("AttributeImages", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeInk {
            get {
                return ResourceManager.GetString("AttributeInk", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeLastModified {
            get {
                return ResourceManager.GetString("AttributeLastModified", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeLastmonth {
            get {
                return ResourceManager.GetString("AttributeLastmonth", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeLastweek {
            get {
                return ResourceManager.GetString("AttributeLastweek", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeLastyear {
            get {
                return ResourceManager.GetString("AttributeLastyear", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeMobile {
            get {
                return ResourceManager.GetString("AttributeMobile", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributePastDue {
            get {
                return ResourceManager.GetString("AttributePastDue", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeSince {
            get {
                return ResourceManager.GetString("AttributeSince", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributesList_Header {
            get {
                return ResourceManager.GetString("AttributesList_Header", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeSource {
            get {
                return ResourceManager.GetString("AttributeSource", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeThismonth {
            get {
                return ResourceManager.GetString("AttributeThismonth", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeThisweek {
            get {
                return ResourceManager.GetString("AttributeThisweek", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeThisyear {
            get {
                return ResourceManager.GetString("AttributeThisyear", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeToday {
            get {
                return ResourceManager.GetString("AttributeToday", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeTodoitems {
            get {
                return ResourceManager.GetString("AttributeTodoitems", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeUnfinishedtodoitems {
            get {
                return ResourceManager.GetString("AttributeUnfinishedtodoitems", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeUpcoming {
            get {
                return ResourceManager.GetString("AttributeUpcoming", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeWebpage {
            get {
                return ResourceManager.GetString("AttributeWebpage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string AttributeYesterday {
            get {
                return ResourceManager.GetString("AttributeYesterday", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string BtnClose {
            get {
                return ResourceManager.GetString("BtnClose", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Button_Ignore {
            get {
                return ResourceManager.GetString("Button_Ignore", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Button_IgnoreAll {
            get {
                return ResourceManager.GetString("Button_IgnoreAll", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CantOpenDatabase {
            get {
                return ResourceManager.GetString("CantOpenDatabase", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckSpellingDialog_BtnAdd {
            get {
                return ResourceManager.GetString("CheckSpellingDialog_BtnAdd", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckSpellingDialog_ChangeTo {
            get {
                return ResourceManager.GetString("CheckSpellingDialog_ChangeTo", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckSpellingDialog_Header {
            get {
                return ResourceManager.GetString("CheckSpellingDialog_Header", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckSpellingDialog_NotInDictionary {
            get {
                return ResourceManager.GetString("CheckSpellingDialog_NotInDictionary", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckSpellingDialog_Suggestions {
            get {
                return ResourceManager.GetString("CheckSpellingDialog_Suggestions", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CheckSpellingDialog_Title {
            get {
                return ResourceManager.GetString("CheckSpellingDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeBrowser_AccountCreated {
            get {
                return ResourceManager.GetString("ChromeBrowser_AccountCreated", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeBrowser_ConnectionErrorMessage {
            get {
                return ResourceManager.GetString("ChromeBrowser_ConnectionErrorMessage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeBrowser_CreateAccount_Title {
            get {
                return ResourceManager.GetString("ChromeBrowser_CreateAccount_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeContextMenu_AddLink {
            get {
                return ResourceManager.GetString("ChromeContextMenu_AddLink", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeContextMenu_Adress {
            get {
                return ResourceManager.GetString("ChromeContextMenu_Adress", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeContextMenu_Edit {
            get {
                return ResourceManager.GetString("ChromeContextMenu_Edit", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeContextMenu_Insert {
            get {
                return ResourceManager.GetString("ChromeContextMenu_Insert", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeContextMenu_SetLink {
            get {
                return ResourceManager.GetString("ChromeContextMenu_SetLink", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_AddColumn {
            get {
                return ResourceManager.GetString("ChromeMenu_AddColumn", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_AddRow {
            get {
                return ResourceManager.GetString("ChromeMenu_AddRow", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_AddToDictionary {
            get {
                return ResourceManager.GetString("ChromeMenu_AddToDictionary", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Align {
            get {
                return ResourceManager.GetString("ChromeMenu_Align", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_AttachFiles {
            get {
                return ResourceManager.GetString("ChromeMenu_AttachFiles", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_BulletedList {
            get {
                return ResourceManager.GetString("ChromeMenu_BulletedList", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Center {
            get {
                return ResourceManager.GetString("ChromeMenu_Center", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_CheckAll {
            get {
                return ResourceManager.GetString("ChromeMenu_CheckAll", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Copy {
            get {
                return ResourceManager.GetString("ChromeMenu_Copy", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Cut {
            get {
                return ResourceManager.GetString("ChromeMenu_Cut", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Decrease {
            get {
                return ResourceManager.GetString("ChromeMenu_Decrease", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_DecryptPermanently {
            get {
                return ResourceManager.GetString("ChromeMenu_DecryptPermanently", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Edit {
            get {
                return ResourceManager.GetString("ChromeMenu_Edit", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Encrypt {
            get {
                return ResourceManager.GetString("ChromeMenu_Encrypt", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Font {
            get {
                return ResourceManager.GetString("ChromeMenu_Font", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_HorizontalRule {
            get {
                return ResourceManager.GetString("ChromeMenu_HorizontalRule", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Hyperlink {
            get {
                return ResourceManager.GetString("ChromeMenu_Hyperlink", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Indent {
            get {
                return ResourceManager.GetString("ChromeMenu_Indent", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Inscrease {
            get {
                return ResourceManager.GetString("ChromeMenu_Inscrease", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Insert {
            get {
                return ResourceManager.GetString("ChromeMenu_Insert", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_InsertCheckbox {
            get {
                return ResourceManager.GetString("ChromeMenu_InsertCheckbox", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Justify {
            get {
                return ResourceManager.GetString("ChromeMenu_Justify", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Left {
            get {
                return ResourceManager.GetString("ChromeMenu_Left", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_List {
            get {
                return ResourceManager.GetString("ChromeMenu_List", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Music {
            get {
                return ResourceManager.GetString("ChromeMenu_Music", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_MusicSave {
            get {
                return ResourceManager.GetString("ChromeMenu_MusicSave", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_NumberedList {
            get {
                return ResourceManager.GetString("ChromeMenu_NumberedList", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Open {
            get {
                return ResourceManager.GetString("ChromeMenu_Open", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_OpenWith {
            get {
                return ResourceManager.GetString("ChromeMenu_OpenWith", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Paste {
            get {
                return ResourceManager.GetString("ChromeMenu_Paste", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PastePlain {
            get {
                return ResourceManager.GetString("ChromeMenu_PastePlain", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PasteSpecial {
            get {
                return ResourceManager.GetString("ChromeMenu_PasteSpecial", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PDF {
            get {
                return ResourceManager.GetString("ChromeMenu_PDF", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PDFNextPage {
            get {
                return ResourceManager.GetString("ChromeMenu_PDFNextPage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PDFPrevPage {
            get {
                return ResourceManager.GetString("ChromeMenu_PDFPrevPage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PDFSave {
            get {
                return ResourceManager.GetString("ChromeMenu_PDFSave", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PDFSaveSearchable {
            get {
                return ResourceManager.GetString("ChromeMenu_PDFSaveSearchable", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Picture {
            get {
                return ResourceManager.GetString("ChromeMenu_Picture", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_PictureOpen {
            get {
                return ResourceManager.GetString("ChromeMenu_PictureOpen", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Remove {
            get {
                return ResourceManager.GetString("ChromeMenu_Remove", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_RemoveColumn {
            get {
                return ResourceManager.GetString("ChromeMenu_RemoveColumn", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_RemoveRow {
            get {
                return ResourceManager.GetString("ChromeMenu_RemoveRow", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Right {
            get {
                return ResourceManager.GetString("ChromeMenu_Right", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_SaveAs {
            get {
                return ResourceManager.GetString("ChromeMenu_SaveAs", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_SelectAll {
            get {
                return ResourceManager.GetString("ChromeMenu_SelectAll", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_ShowDecrypted {
            get {
                return ResourceManager.GetString("ChromeMenu_ShowDecrypted", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Table {
            get {
                return ResourceManager.GetString("ChromeMenu_Table", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_Todo {
            get {
                return ResourceManager.GetString("ChromeMenu_Todo", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ChromeMenu_UncheckAll {
            get {
                return ResourceManager.GetString("ChromeMenu_UncheckAll", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Clipper_NoSelection {
            get {
                return ResourceManager.GetString("Clipper_NoSelection", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClipperDialog_NoteAdded {
            get {
                return ResourceManager.GetString("ClipperDialog_NoteAdded", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClipperDialog_Title {
            get {
                return ResourceManager.GetString("ClipperDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClipperDialog_UnsuccessfulTitle {
            get {
                return ResourceManager.GetString("ClipperDialog_UnsuccessfulTitle", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClipperWarningMessage {
            get {
                return ResourceManager.GetString("ClipperWarningMessage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClippingPreferences_Title {
            get {
                return ResourceManager.GetString("ClippingPreferences_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClippingPreferencesDialog_SpecifyClippingDest {
            get {
                return ResourceManager.GetString("ClippingPreferencesDialog_SpecifyClippingDest", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ClippingPreferencesDialog_UseSelectedNotebook {
            get {
                return ResourceManager.GetString("ClippingPreferencesDialog_UseSelectedNotebook", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ConfirmMessageBox_Head {
            get {
                return ResourceManager.GetString("ConfirmMessageBox_Head", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ConfirmMessageBox_Offer {
            get {
                return ResourceManager.GetString("ConfirmMessageBox_Offer", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ConfirmMessageBox_Question {
            get {
                return ResourceManager.GetString("ConfirmMessageBox_Question", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string ConfirmMessageBox_Title {
            get {
                return ResourceManager.GetString("ConfirmMessageBox_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CreateNoteFromShortcut_ErrorNotSigendIn {
            get {
                return ResourceManager.GetString("CreateNoteFromShortcut_ErrorNotSigendIn", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CreateSavedSearch_Contains {
            get {
                return ResourceManager.GetString("CreateSavedSearch_Contains", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CreateSavedSearch_MatchingFollowing {
            get {
                return ResourceManager.GetString("CreateSavedSearch_MatchingFollowing", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CreateSavedSearch_NotesFrom {
            get {
                return ResourceManager.GetString("CreateSavedSearch_NotesFrom", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CreateSavedSearch_SearchExist {
            get {
                return ResourceManager.GetString("CreateSavedSearch_SearchExist", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string CreateSavedSearch_TaggedWith {
            get {
                return ResourceManager.GetString("CreateSavedSearch_TaggedWith", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DateAttribute_Today {
            get {
                return ResourceManager.GetString("DateAttribute_Today", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DateAttribute_Tomorrow {
            get {
                return ResourceManager.GetString("DateAttribute_Tomorrow", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DateAttribute_Yesterday {
            get {
                return ResourceManager.GetString("DateAttribute_Yesterday", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DatePicker_Now {
            get {
                return ResourceManager.GetString("DatePicker_Now", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DateTimeValidator_ErrorMessage {
            get {
                return ResourceManager.GetString("DateTimeValidator_ErrorMessage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DecryptionDialog_Hint {
            get {
                return ResourceManager.GetString("DecryptionDialog_Hint", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DecryptionDialog_Title {
            get {
                return ResourceManager.GetString("DecryptionDialog_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DecryptionDialog_WrongPassword {
            get {
                return ResourceManager.GetString("DecryptionDialog_WrongPassword", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DecryptionDialogPermanently_Title {
            get {
                return ResourceManager.GetString("DecryptionDialogPermanently_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DecryptionDialogShowEncryptedText_Title {
            get {
                return ResourceManager.GetString("DecryptionDialogShowEncryptedText_Title", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DeleteSavedSearch_DeleteMessage {
            get {
                return ResourceManager.GetString("DeleteSavedSearch_DeleteMessage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DeleteTagDialog_Header {
            get {
                return ResourceManager.GetString("DeleteTagDialog_Header", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DeleteTagsDialog_Header {
            get {
                return ResourceManager.GetString("DeleteTagsDialog_Header", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Dialog_Cancel {
            get {
                return ResourceManager.GetString("Dialog_Cancel", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string Dialog_OK {
            get {
                return ResourceManager.GetString("Dialog_OK", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_CreateNewNote {
            get {
                return ResourceManager.GetString("dnd_CreateNewNote", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_CreateNoteTag {
            get {
                return ResourceManager.GetString("dnd_CreateNoteTag", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_NoteToNotebooks {
            get {
                return ResourceManager.GetString("dnd_NoteToNotebooks", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_NoteToTags {
            get {
                return ResourceManager.GetString("dnd_NoteToTags", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_NoteToTrash {
            get {
                return ResourceManager.GetString("dnd_NoteToTrash", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_TagToGroup {
            get {
                return ResourceManager.GetString("dnd_TagToGroup", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_TagToNote {
            get {
                return ResourceManager.GetString("dnd_TagToNote", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_TagToTag {
            get {
                return ResourceManager.GetString("dnd_TagToTag", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string dnd_TopLevelTag {
            get {
                return ResourceManager.GetString("dnd_TopLevelTag", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DoubleValidator_ErrorMessage {
            get {
                return ResourceManager.GetString("DoubleValidator_ErrorMessage", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DragDropController_NoNotebookSelected {
            get {
                return ResourceManager.GetString("DragDropController_NoNotebookSelected", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DropFileOnShortcut_ErrorMaxSize {
            get {
                return ResourceManager.GetString("DropFileOnShortcut_ErrorMaxSize", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DropFileOnShortcut_ErrorNotLoggedIn {
            get {
                return ResourceManager.GetString("DropFileOnShortcut_ErrorNotLoggedIn", _resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string.
        /// </summary>
        public static string DueDateDialog_Date {
            get {
                return ResourceManager.GetString("DueDateDialog_Date", _resourceCulture);
            }
        }
    }
}
