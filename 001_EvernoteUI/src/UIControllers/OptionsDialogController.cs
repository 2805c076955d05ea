/*
 * Runs the options dialog: it fills the hot key, sync, display and spelling tabs from stored
 * settings when built, and fills the general tab on its first Loaded event, when the account's
 * privilege level is also looked up, in the background where needed. While the dialog is open, the
 * source-list and note-list font combos are bound two-way to the main window, so choices show at
 * once; on closing, the main window gets back the remembered Initial fonts. Each hot key text box
 * turns key presses into its own KeyMapInfo, kept in _keyMaps and linked to an action through
 * _controlActions. OK saves the general, sync and display tabs, then the spelling and hot key
 * tabs; it closes the dialog only if both of those pass their checks. A new data folder moves the
 * database and dictionary files, after any running sync has been cancelled and its worker has
 * finished.
 */
using Evernote.Common;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Built around an OptionsDialog (_control); CreateDialog gets it through the dialog's
    /// Controller property, and ShowDialog shows it modally.
    /// </summary>
    public class OptionsDialogController : BaseController<OptionsDialog>
    {
        /// <summary>
        /// Sync settings object, taken from ApplicationController in InitSyncTab, edited in
        /// SaveSyncTabOptions and written back with UpdateContext.
        /// </summary>
        private ApplicationContext _context;
        private readonly AccountDetailsManager _manager;
        /// <summary>
        /// Message from a failed spelling save, shown by btnOk_Click and reset to null in its
        /// finally block after every OK click.
        /// </summary>
        private string _lastError;
        /// <summary>
        /// Links each of the five hot key text boxes to the action it edits; its entries decide
        /// which boxes are saved and registered.
        /// </summary>
        private readonly Dictionary<TextBox, HotkeyActions> _controlActions = new Dictionary<TextBox, HotkeyActions>();
        /// <summary>
        /// The key combination being edited in each hot key box, seeded from settings in
        /// InitHotKeysTab and rebuilt on each key press.
        /// </summary>
        private readonly Dictionary<TextBox, KeyMapInfo> _keyMaps = new Dictionary<TextBox, KeyMapInfo>();
        /// <summary>
        /// Last hot key box that got focus, or the box that failed the check; btnOk_Click moves
        /// focus back to it after a hot key error.
        /// </summary>
        private TextBox _keybardFocusedHotKey;
        /// <summary>
        /// Target folder kept while a running sync is cancelled; Instance_SyncWorkerFinshed uses it
        /// and sets it back to null.
        /// </summary>
        private string _newPath;
        /// <summary>
        /// Stays true until InitGeneralTab runs, so the general tab and the account usage lookup
        /// are set up only once, however often it loads.
        /// </summary>
        private bool _initGeneralTabFirstTime = true;

        public OptionsDialogController(OptionsDialog control) : base(control)
        {
            // Taken once here; LoadAccountUsageData gives it to the background usage task.
            _manager = Facade.AccountDetailsManager;

            AddClickHandler(control.btnOk, btnOk_Click);
            AddClickHandler(control.btnCancel, btnCancel_Click);
            // The general tab is filled on its first Loaded event, not here; the other four tabs
            // are filled right away.
            AddLoadedHandler(control.ucGeneral, ucGeneral_Loaded);
            control.Closing += control_Closing;

            InitHotKeysTab();
            InitSyncTab();
            InitDisplayTab();
            InitSpellingTab();
        }

        /// <summary>
        /// Any exception from the base Dispose is logged and not thrown on.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #region Display Option

        /// <summary>
        /// The application font combo holds font family names as strings, while the two list font
        /// combos hold FontFamily objects; SaveDisplayTabOption reads them back with "as string"
        /// and "as FontFamily" to match.
        /// </summary>
        private void InitDisplayTab()
        {
            try
            {
                string font;
                int size;
                var fontSizes = new FontSizes();
                _control.ucDsiplay.cmbFontSizes.ItemsSource = fontSizes;
                _control.ucDsiplay.cmbFonts.ItemsSource = Fonts.SystemFontFamilies.Select(ff => ff.Source);

                // Reads the stored "DefaultFont" name and point size; the Initial values are kept
                // so SaveDisplayTabOption writes only when something changed.
                ApplicationContext.GetDefaultFont("DefaultFont", out font, out size);
                _control.ucDsiplay.InitialFont = font;
                _control.ucDsiplay.InitialSize = size;
                // Selects the FontSizes entry whose Pt equals the stored size; with 11 stored, the
                // entry with Pt 11 is selected.
                _control.ucDsiplay.cmbFontSizes.SelectedValue = fontSizes.Find(r => r.Pt == size);
                _control.ucDsiplay.cmbFonts.SelectedValue = font;


                // The main window's current list fonts are kept as the Initial values;
                // control_Closing puts them back, which undoes the live preview if OK was not
                // used.
                _control.ucDsiplay.InitialSourceListFont = ((MainForm)GetMainWindow()).SourceListFont;
                _control.ucDsiplay.InitialSourceListSize = ((MainForm)GetMainWindow()).SourceListFontSize;
                ExecuteBindingFonts(_control.ucDsiplay.cmbSourceListFonts, _control.ucDsiplay.cmbSourceListFontSizes,
                                   "SourceListFont", "SourceListFontSize", "DefaultSourceListFont");

                _control.ucDsiplay.InitialNoteListFont = ((MainForm)GetMainWindow()).NoteListFont;
                _control.ucDsiplay.InitialNoteListSize = ((MainForm)GetMainWindow()).NoteListFontSize;
                ExecuteBindingFonts(_control.ucDsiplay.cmbNoteListFonts, _control.ucDsiplay.cmbNoteListFontSizes,
                                   "NoteListFont", "NoteListFontSize", "DefaultNoteListFont");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Binds one font combo and one size combo two-way to the named main-window properties,
        /// then selects the family and size stored under key.
        /// </summary>
        private static void ExecuteBindingFonts(Selector cmbFont, Selector cmbSize,
                                                string fontFamilyPropertyName, string fontSizePropertyName, string key)
        {
            try
            {
                string family;
                int size;
                var fontSizes = new FontSizes();

                cmbFont.ItemsSource = Fonts.SystemFontFamilies;
                cmbSize.ItemsSource = fontSizes;

                ApplicationContext.GetDefaultFont(key, out family, out size);

                // Any binding left from before is removed first, so each combo is bound to the
                // main window only once.
                BindingOperations.ClearBinding(cmbFont, Selector.SelectedValueProperty);
                BindingOperations.ClearBinding(cmbSize, Selector.SelectedValueProperty);

                var binding = new Binding(fontFamilyPropertyName) { Source = GetMainWindow(), Mode = BindingMode.TwoWay };
                cmbFont.SetBinding(Selector.SelectedValueProperty, binding);
                // Picks the system family whose Source equals the stored name; if none matches,
                // FirstOrDefault gives null and nothing is selected.
                cmbFont.SelectedValue = Fonts.SystemFontFamilies.FirstOrDefault(ff => ff.Source == family);

                var bindingSize = new Binding(fontSizePropertyName) { Source = GetMainWindow(), Mode = BindingMode.TwoWay };
                cmbSize.SetBinding(Selector.SelectedValueProperty, bindingSize);
                cmbSize.SelectedValue = fontSizes.Find(r => r.Pt == size);

            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #endregion

        private void ucGeneral_Loaded(object sender, RoutedEventArgs e)
        {
            // Both steps run only on the first load, because InitGeneralTab sets the flag to
            // false.
            if (_initGeneralTabFirstTime)
            {
                InitGeneralTab();
                LoadAccountUsageData();
            }
        }

        private void LoadAccountUsageData()
        {
            try
            {
                // Nothing is looked up while not connected, so the ad checkbox stays disabled, as
                // InitGeneralTab left it.
                if (Facade.Connected)
                {
                    // NORMAL accounts fetch usage data with a background task while the dialog
                    // shows progress; any other level fills the UI at once from the known level.
                    if (Facade.AccountDetailsManager.UserPrivilegeLevel == UserPrivilegeLevel.NORMAL)
                    {
                        SetProgress(_control);

                        var getAccountUsageTask = new AccountDetailsManager.AccountUsageDataTask(_manager);
                        // The completion handler is marshalled to the default thread, and it hands
                        // the UI update to Invoke as well.
                        getAccountUsageTask.MarshalCompletedToDefaultThread = true;
                        getAccountUsageTask.ExecuteCompleted += getAccountUsageTask_ExecuteCompleted;
                        TaskProcessorController.Instance.PushTask(getAccountUsageTask);
                    }
                    else
                    {
                        PopulateUIWithAccountUsageData(Facade.AccountDetailsManager.UserPrivilegeLevel);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Does anything only when the task result is AccountUsageData; any other result leaves the
        /// progress state as it is.
        /// </summary>
        private void getAccountUsageTask_ExecuteCompleted(Evernote.Core.TaskProcessorCore.Task arg1, TaskFinishEventArgs arg2)
        {
            try
            {
                if (arg1.Result is AccountUsageData)
                {
                    var usageData = (AccountUsageData)arg1.Result;
                    Invoke(new Action<UserPrivilegeLevel>(PopulateUIWithAccountUsageData), usageData.AccountType);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void PopulateUIWithAccountUsageData(UserPrivilegeLevel data)
        {
            try
            {
                // Clears the progress shown by LoadAccountUsageData before the ad checkbox is set.
                ResetProgress(_control);
                // Levels up to NORMAL must show ads: the box is forced on and locked. Higher
                // levels unlock it and copy the current setting, but only if an
                // AdsControlController exists.
                if (data <= UserPrivilegeLevel.NORMAL)
                {
                    _control.ucGeneral.cbShowAd.IsChecked = true;
                    _control.ucGeneral.cbShowAd.IsEnabled = false;
                }
                else
                {
                    var cont = ExistingControllers.Instance.GetController(typeof(AdsControlController)) as AdsControlController;
                    if (cont != null)
                    {
                        _control.ucGeneral.cbShowAd.IsEnabled = true;
                        _control.ucGeneral.cbShowAd.IsChecked = cont.ShowAd;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void InitGeneralTab()
        {
            try
            {
                // Guard against a second call; the flag is cleared before any handler is attached,
                // so the handlers are added only once.
                if (!_initGeneralTabFirstTime)
                    return;
                _initGeneralTabFirstTime = false;

                // Stays disabled until PopulateUIWithAccountUsageData decides whether the account
                // may turn ads off.
                _control.ucGeneral.cbShowAd.IsEnabled = false;
                AddClickHandler(_control.ucGeneral.btnChange, btnChange_Click);
                AddClickHandler(_control.ucGeneral.btnOpenDatabaseFolder, btnOpenDatabaseFolder_Click);
                AddClickHandler(_control.ucGeneral.btnOpenLogFolder, btnOpenLogFolder_Click);
                // Attached before IsChecked is set below, so setting it to true runs
                // Lounch_Checked; the line that sets cbStartMinimized.IsEnabled covers the
                // unchecked case.
                _control.ucGeneral.cbLaunchAtStart.Checked += Lounch_Checked;
                _control.ucGeneral.cbLaunchAtStart.Unchecked += Lounch_Checked;
                _control.ucGeneral.tbFilePath.TextChanged += tbFilePath_TextChanged;

                _control.ucGeneral.tbFilePath.Text = ApplicationContext.DefaultEvernotePath;
                _control.ucGeneral.cbLaunchAtStart.IsChecked = ApplicationContext.AutoStart;
                _control.ucGeneral.cbStartMinimized.IsChecked = ApplicationContext.StartMinimized;
                _control.ucGeneral.cbCheckForUpdates.IsChecked = ApplicationContext.AutoUpdateCheck;
                _control.ucGeneral.cbStartMinimized.IsEnabled = _control.ucGeneral.cbLaunchAtStart.IsChecked == true;
                _control.ucGeneral.cbUpdateToPreRelease.IsChecked = ApplicationContext.GetUpdaterUrlType() == UpdaterUrlType.Preview;

                // Attached only after the checkbox has its stored value, so loading a stored
                // pre-release setting does not show the warning; it shows only when the user
                // checks it.
                AddHandler(_control.ucGeneral.cbUpdateToPreRelease, ToggleButton.CheckedEvent, new RoutedEventHandler(UpdateToPrerelease_Checked));
                // Scrolls by 10 units per character, so for long paths the end of the path is
                // shown.
                _control.ucGeneral.tbFilePath.ScrollToHorizontalOffset(_control.ucGeneral.tbFilePath.Text.Length * 10);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void tbFilePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                _control.ucGeneral.tbFilePath.ScrollToHorizontalOffset(_control.ucGeneral.tbFilePath.Text.Length * 10);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #region Spelling Tab

        private void InitSpellingTab()
        {
            try
            {
                _control.ucSpelling.cbSpellAsYouType.IsChecked = SpellCheckController.EnableCheckSpellingAsYouType;

                // Exactly one of the two radio buttons is checked, depending on whether predefined
                // dictionaries are in use.
                if (SpellCheckController.UsePredefinedDictionaries())
                    _control.ucSpelling.rbPreferredLanguages.IsChecked = true;
                else
                    _control.ucSpelling.rbDefaultLanguage.IsChecked = true;

                _control.ucSpelling.cmbLanguages.ItemsSource = ApplicationController.GetAppLanguages();
                // The UI language combo is matched by culture name against the culture set for the
                // next run.
                _control.ucSpelling.cmbLanguages.SelectedValue = ApplicationController.GetNextRunUiCulture().Name;

                _control.ucSpelling.lvPreferredLanguages.ItemsSource = SpellCheckController.GetAvailableDictionaries();

                var uiLabel = _control.ucSpelling.rbDefaultLanguage.Content.ToString();
                // Adds the default dictionary's name to the radio label, so label "X" with
                // dictionary "Y" reads "X (Y)".
                _control.ucSpelling.rbDefaultLanguage.Content = string.Format("{0} ({1})",
                                                                              uiLabel, SpellCheckController.GetDefaultActiveDictionary().DisplayName);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #endregion

        /// <summary>
        /// Handles both Checked and Unchecked: start minimized is only offered with launch at
        /// start, and unchecking launch also clears it.
        /// </summary>
        private void Lounch_Checked(object sender, RoutedEventArgs e)
        {
            _control.ucGeneral.cbStartMinimized.IsEnabled = _control.ucGeneral.cbLaunchAtStart.IsChecked == true;
            if (!_control.ucGeneral.cbStartMinimized.IsEnabled)
            {
                _control.ucGeneral.cbStartMinimized.IsChecked = false;
            }
        }

        /// <summary>
        /// Only shows a warning; the choice is saved with the other general options when OK is
        /// clicked.
        /// </summary>
        private void UpdateToPrerelease_Checked(object sender, RoutedEventArgs args)
        {
            try
            {
                MessageBoxController
                    .CreateWarningMessageAboutUpdateToPreReleaseOption(GetParentWindow())
                    .ShowDialog();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #region General Option clicks

        /// <summary>
        /// Creates the log folder if needed, then passes its path to Process.Start; an empty
        /// setting does nothing.
        /// </summary>
        private static void btnOpenLogFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string folder = ApplicationContext.LogsPath;
                if (string.IsNullOrEmpty(folder))
                    return;
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                Process.Start(folder);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }


        /// <summary>
        /// The database folder is opened only if it exists and is never created here; an error
        /// while opening it is logged by the inner catch.
        /// </summary>
        private static void btnOpenDatabaseFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string folder = ApplicationContext.DefaultEvernotePath + "\\Databases";
                if (Directory.Exists(folder))
                {
                    try
                    {
                        Process.Start(folder);
                    }
                    catch (Exception e2)
                    {
                        Logger.Instance.Error(e2);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            CopyDatabases();
        }

        /// <summary>
        /// Despite its name, this only lets the user pick a folder; no files move until OK is
        /// clicked, when SaveGeneralTabOptions compares the text box path with the stored one.
        /// </summary>
        public void CopyDatabases()
        {
            try
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = Resources.GeneralTab_SelectFolderDialog;
                    dialog.SelectedPath = _control.ucGeneral.tbFilePath.Text;
                    // The WinForms folder dialog is parented to the main window through its native
                    // handle when one exists; without one it opens with no owner.
                    var source = PresentationSource.FromVisual(GetMainWindow()) as HwndSource;
                    System.Windows.Forms.DialogResult result;
                    if (source != null)
                    {
                        var window = new NativeHWndSource { Handle = source.Handle };
                        result = dialog.ShowDialog(window);
                    }
                    else
                        result = dialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        ExactCopy(dialog);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Checks the picked folder and, if it differs from the current data folder, puts it in the
        /// path box and creates it.
        /// </summary>
        private void ExactCopy(System.Windows.Forms.FolderBrowserDialog dialog)
        {
            string newPath = dialog.SelectedPath;
            // For an unwritable folder the user chooses: Cancel stops, No checks the same path
            // again, and any other answer opens the folder browser again.
            if (!ApplicationController.Instance.CheckDirectoryWritePermission(newPath))
            {
                var msgBox = MessageBoxController.CreateDoesntHaveAccessToFolder(GetParentWindow(), newPath);

                MessageBoxResult r = msgBox.ShowDialog();
                if (r == MessageBoxResult.Cancel)
                    return;

                if (r == MessageBoxResult.No)
                {
                    ExactCopy(dialog);
                    return;
                }

                CopyDatabases();
                return;
            }
            if (string.IsNullOrEmpty(newPath))
                return;

            // Compared after trimming trailing backslashes and spaces and lowering case, so
            // "C:\Data\" and "c:\data" count as the same folder and nothing changes.
            string oldPath = ApplicationContext.DefaultEvernotePath.TrimEnd('\\', ' ').ToLower();
            if (oldPath == newPath.TrimEnd('\\', ' ').ToLower())
                return;

            _control.ucGeneral.tbFilePath.Text = newPath;

            if (!Directory.Exists(newPath))
                Directory.CreateDirectory(newPath);
        }

        /// <summary>
        /// Runs once, after a sync cancelled by SaveGeneralTabOptions ends: it removes itself from
        /// the event, then runs the move on the UI thread with the saved path.
        /// </summary>
        private void Instance_SyncWorkerFinshed()
        {
            try
            {
                SyncController.Instance.SyncWorkerFinshed -= Instance_SyncWorkerFinshed;
                var copyDelegate = new Action<string>(CopyDatabases);
                Invoke(copyDelegate,
                    _newPath);
                _newPath = null;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Closes the database if connected, moves database and dictionary files under the new
        /// root, stores the new root, then logs back in only if it was connected before.
        /// </summary>
        private void CopyDatabases(string newPath)
        {
            try
            {
                bool connected = Facade.Connected;
                if (connected)
                {
                    // Done before MoveFiles, so the database files are moved while the database is
                    // closed.
                    Facade.CloseDatabase(CloseDatabaseArguments.Default);
                }
                // Files land in "Databases" and "Dict" under the new root; for root D:\Notes the
                // databases go to D:\Notes\Databases.
                MoveFiles(newPath, ApplicationContext.GetDatabasePath(), "Databases");
                MoveFiles(newPath, ApplicationContext.UserDictionaryPath, "Dict");
                ApplicationContext.DefaultEvernotePath = newPath;
                if (connected)
                {
                    ApplicationController.Instance.LogUserIn(false);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Moves only the top-level files of oldFolder, not its subfolders, and replaces files of
        /// the same name in the target; a missing oldFolder moves nothing and creates no target.
        /// </summary>
        private void MoveFiles(string newRootFolder, string oldFolder, string newFolderName)
        {
            string[] files = null;
            if (Directory.Exists(oldFolder))
                files = Directory.GetFiles(oldFolder);
            if (files != null)
            {
                string newFolder = Path.Combine(newRootFolder, newFolderName);
                if (!Directory.Exists(newFolder))
                    Directory.CreateDirectory(newFolder);
                foreach (string fileName in files)
                {
                    string newFileName = Path.Combine(newFolder, Path.GetFileName(fileName));
                    if (File.Exists(newFileName))
                        File.Delete(newFileName);
                    File.Move(fileName, newFileName);
                }
            }
        }
        #endregion

        #region Hotkeys Option

        /// <summary>
        /// Each "Other" checkbox handles both Checked and Unchecked, so its text box is enabled or
        /// disabled in both directions.
        /// </summary>
        private void InitHotKeysTab()
        {
            _control.ucHotKeys.rbPrintScreenOther.Checked += rbPrintScreen_Checked;
            _control.ucHotKeys.rbPrintScreen.Checked += rbPrintScreen_Checked;

            _control.ucHotKeys.cbFindInEvernoteOther.Checked += cbFindInEvernote_Checked;
            _control.ucHotKeys.cbFindInEvernoteOther.Unchecked += cbFindInEvernote_Checked;

            _control.ucHotKeys.cbCopySelectionOther.Checked += cbCopySelection_Checked;
            _control.ucHotKeys.cbCopySelectionOther.Unchecked += cbCopySelection_Checked;

            _control.ucHotKeys.cbNewNoteOther.Checked += cbNewNote_Checked;
            _control.ucHotKeys.cbNewNoteOther.Unchecked += cbNewNote_Checked;

            _control.ucHotKeys.cbPasteClipboardOther.Checked += cbPasteClipboard_Checked;
            _control.ucHotKeys.cbPasteClipboardOther.Unchecked += cbPasteClipboard_Checked;


            // Only these five actions get a text box; other HotkeyActions values have no box and
            // are skipped in the loop below.
            _controlActions.Add(_control.ucHotKeys.tbCopySelectionOther, HotkeyActions.CopySelection);
            _controlActions.Add(_control.ucHotKeys.tbPrintScreenOther, HotkeyActions.CaptureScreen);
            _controlActions.Add(_control.ucHotKeys.tbNewNoteOther, HotkeyActions.NewNote);
            _controlActions.Add(_control.ucHotKeys.tbPasteClipboardOther, HotkeyActions.PasteClipboard);
            _controlActions.Add(_control.ucHotKeys.tbFindInEvernoteOther, HotkeyActions.FindInEvernote);

            _control.ucHotKeys.cbFindInEvernoteOther.IsChecked = ApplicationContext.EnableGlobalFindInEvernoteKey;
            _control.ucHotKeys.tbFindInEvernoteOther.IsEnabled = ApplicationContext.EnableGlobalFindInEvernoteKey;

            _control.ucHotKeys.cbCopySelectionOther.IsChecked = ApplicationContext.EnableGlobalCopySelectionHotKey;
            _control.ucHotKeys.tbCopySelectionOther.IsEnabled = ApplicationContext.EnableGlobalCopySelectionHotKey;

            _control.ucHotKeys.cbNewNoteOther.IsChecked = ApplicationContext.EnableGlobalNewNoteHotKey;
            _control.ucHotKeys.tbNewNoteOther.IsEnabled = ApplicationContext.EnableGlobalNewNoteHotKey;

            _control.ucHotKeys.cbPasteClipboardOther.IsChecked = ApplicationContext.EnableGlobalPasteClipboardHotKey;
            _control.ucHotKeys.tbPasteClipboardOther.IsEnabled = ApplicationContext.EnableGlobalPasteClipboardHotKey;

            _control.ucHotKeys.tbCopySelectionOther.GotFocus += HotKeyTextGotFocus;
            _control.ucHotKeys.tbPrintScreenOther.GotFocus += HotKeyTextGotFocus;
            _control.ucHotKeys.tbNewNoteOther.GotFocus += HotKeyTextGotFocus;
            _control.ucHotKeys.tbPasteClipboardOther.GotFocus += HotKeyTextGotFocus;
            _control.ucHotKeys.tbFindInEvernoteOther.GotFocus += HotKeyTextGotFocus;

            // For each action with a box, seeds its KeyMapInfo from settings and hooks the key and
            // selection handlers. The screen capture box shows text only when the stored key is
            // not the default one, which is shown by the default radio button instead.
            foreach (var val in (HotkeyActions[])Enum.GetValues(typeof(HotkeyActions))) {
                var info = ApplicationContext.GetHotkeyInfo(val);
                var control = GetControlByAction(val);
                if (control != null) {
                    _keyMaps.Add(control, new KeyMapInfo(info.KeyCode));
                    AddHandler(control, UIElement.PreviewKeyDownEvent, new KeyEventHandler(control_PreviewKeyDown));
                    AddHandler(control, UIElement.PreviewKeyUpEvent, new KeyEventHandler(control_PreviewKeyUp));
                    AddHandler(control, TextBoxBase.SelectionChangedEvent, new RoutedEventHandler(control_SelectionChanged));

                    if (val != HotkeyActions.CaptureScreen)
                        control.Text = info.ToString();
                    else {
                        if (info == ApplicationContext.DefaultCaptureScreenHotKey) {
                            _control.ucHotKeys.rbPrintScreen.IsChecked = true;
                            _control.ucHotKeys.rbPrintScreenOther.IsChecked = false;
                        }
                        else {
                            _control.ucHotKeys.rbPrintScreen.IsChecked = false;
                            _control.ucHotKeys.rbPrintScreenOther.IsChecked = true;
                            control.Text = info.ToString();
                        }
                    }
                }
            }
        }



        private void HotKeyTextGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Remembered so btnOk_Click can move focus back to a hot key box after a hot key
                // error.
                _keybardFocusedHotKey = (TextBox)sender;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Shared across instances; stops the Select call below, which raises SelectionChanged
        /// again, from running this handler again.
        /// </summary>
        private static bool _isInTheSelectionEvent;
        /// <summary>
        /// Keeps the caret at the end of a hot key box with nothing selected, so the text only
        /// changes through the key handlers.
        /// </summary>
        private static void control_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_isInTheSelectionEvent)
            {
                _isInTheSelectionEvent = true;
                var control = (TextBox)sender;
                control.Select(control.Text.Length, 0);
                _isInTheSelectionEvent = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Reverse lookup in _controlActions; returns null when the action has no text box.
        /// </summary>
        private TextBox GetControlByAction(HotkeyActions action)
        {
            foreach (var key in _controlActions.Keys)
            {
                if (_controlActions[key] == action)
                    return key;
            }
            return null;
        }

        /// <summary>
        /// Handles both check and uncheck: the box follows the checkbox, then gets focus so a key
        /// can be typed at once.
        /// </summary>
        private void cbFindInEvernote_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = _control.ucHotKeys.cbFindInEvernoteOther.IsChecked.Value;
            _control.ucHotKeys.tbFindInEvernoteOther.IsEnabled = isChecked;
            _control.ucHotKeys.tbFindInEvernoteOther.Focus();
        }

        private void cbCopySelection_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = _control.ucHotKeys.cbCopySelectionOther.IsChecked.Value;
            _control.ucHotKeys.tbCopySelectionOther.IsEnabled = isChecked;
            _control.ucHotKeys.tbCopySelectionOther.Focus();
        }

        private void cbNewNote_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = _control.ucHotKeys.cbNewNoteOther.IsChecked.Value;
            _control.ucHotKeys.tbNewNoteOther.IsEnabled = isChecked;
            _control.ucHotKeys.tbNewNoteOther.Focus();
        }

        private void cbPasteClipboard_Checked(object sender, RoutedEventArgs e)
        {
            var isChecked = _control.ucHotKeys.cbPasteClipboardOther.IsChecked.Value;
            _control.ucHotKeys.tbPasteClipboardOther.IsEnabled = isChecked;
            _control.ucHotKeys.tbPasteClipboardOther.Focus();
        }

        /// <summary>
        /// Both radio buttons call this; the custom box is enabled only while the default
        /// screen-capture key is not chosen.
        /// </summary>
        private void rbPrintScreen_Checked(object sender, RoutedEventArgs e)
        {
            bool defaultSelected = !_control.ucHotKeys.rbPrintScreen.IsChecked.Value;
            _control.ucHotKeys.tbPrintScreenOther.IsEnabled = defaultSelected;
            _control.ucHotKeys.tbPrintScreenOther.Focus();
        }

        /// <summary>
        /// Builds the combination from each key press: a completed map starts fresh, modifier keys
        /// only add modifier flags, and any other key becomes the main key. The combination is
        /// rejected when it clashes with an app shortcut, a navigation key or Ctrl+C.
        /// </summary>
        private void control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var control = (TextBox)sender;
                var modifiers = e.KeyboardDevice.Modifiers;
                // Adds the Windows flag when the pressed key is itself a Windows key, including
                // when it arrives as a system key.
                if (e.Key == Key.LWin || e.Key == Key.RWin || e.SystemKey == Key.LWin || e.SystemKey == Key.RWin)
                {
                    modifiers |= ModifierKeys.Windows;
                }
                if (!_keyMaps.ContainsKey(control))
                    _keyMaps.Add(control, new KeyMapInfo());
                var keyMap = _keyMaps[control];
                if (keyMap.Completed)
                    keyMap.Clear();

                if (IsSysKeyAllowed(e.Key))
                {
                    // With Alt held, WPF reports Key.System and the real key in SystemKey, so the
                    // main key is taken from SystemKey unless that is a modifier too.
                    if (e.Key == Key.System)
                    {
                        if (IsSysKeyAllowed(e.SystemKey))
                            keyMap.Key = e.SystemKey;
                    }
                    else
                        keyMap.Key = e.Key;
                }
                keyMap.Modifiers |= KeyMapInfo.GetModifiers(modifiers);

                control.Text = keyMap.ToString();
                // The clash check uses the modifiers of this key press, not the flags built up in
                // keyMap; for example Ctrl+C, or Home with no modifier or with Ctrl, is rejected
                // and the box cleared.
                var cmd = new KeyValuePair<Key, ModifierKeys>(keyMap.Key, modifiers);
                if (ShortcutController.Instance.RegisteredShortcuts.ContainsKey(cmd) || IsNumkeyCombination(cmd.Key, cmd.Value) || IsCopyCombination(cmd.Key, cmd.Value))
                {
                    MessageBoxController.CreateHotKeyExistMessageBox(_control).ShowDialog();
                    control.Clear();
                    keyMap.Clear();
                }
                // Marked handled so the text box does not type the key; its text comes only from
                // keyMap.ToString().
                e.Handled = true;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private static bool IsCopyCombination(Key key, ModifierKeys modifiers)
        {
            return modifiers == ModifierKeys.Control && key == Key.C;
        }

        private static bool IsNumkeyCombination(Key key, ModifierKeys modifiers)
        {
            // True for a navigation key pressed alone or with Ctrl only; Shift+Home, for example,
            // is not caught here.
            return (modifiers == ModifierKeys.None || modifiers == ModifierKeys.Control) && NavigationKeys.Contains(key);
        }
        private static readonly HashSet<Key> NavigationKeys = new HashSet<Key>
            {
                Key.Up, Key.Down, Key.Left, Key.Right, Key.Prior, Key.Next, Key.Home,
                Key.End, Key.Delete, Key.Insert, Key.Clear, Key.Next
            };

        /// <summary>
        /// Keys allowed with no modifier when saving: the function keys, the screen-capture key,
        /// and Key.None, so an empty combination with no modifiers passes.
        /// </summary>
        private static readonly HashSet<Key> AllowedKeys = new HashSet<Key> { Key.F1, Key.F2, Key.F3, Key.F4, Key.F5, Key.F6, Key.F7, Key.F8, Key.F9, Key.F10, Key.F11, Key.F12, Key.PrintScreen, Key.Snapshot, Key.None };
        /// <summary>
        /// Modifier keys; on key down they add flags to the map but never become its main key.
        /// </summary>
        private static HashSet<Key> _sysKeys = new HashSet<Key> { Key.LeftCtrl, Key.RightCtrl, Key.LeftShift, Key.RightShift, Key.LeftAlt, Key.RightAlt, Key.LWin, Key.RWin };

        /// <summary>
        /// True for any key that is not in _sysKeys, meaning it may be the main key of a
        /// combination.
        /// </summary>
        private bool IsSysKeyAllowed(Key inputKey)
        {
            return !_sysKeys.Contains(inputKey);
        }


        /// <summary>
        /// When keys are released, a box that got only modifiers is reset to "None". It is also
        /// reset when another entry in _keyMaps equals its map under KeyMapInfo's == operator.
        /// </summary>
        private void control_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var control = (TextBox)sender;
            if (_keyMaps.ContainsKey(control))
            {
                var keyMap = _keyMaps[control];
                if (keyMap.Key == Key.None)
                {
                    control.Text = "None";
                    keyMap.Clear();
                }
                if (_keyMaps.Values.Count(val => val == keyMap) > 1)
                {
                    control.Text = "None";
                    keyMap.Clear();
                }
            }
            e.Handled = true;
        }

        private static void cmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region Sync
        private void InitSyncTab()
        {
            _context = ApplicationController.Instance.CurrentContext;
            // Falls back to the first period when no item tag matches; an item with tag "15" is
            // selected when AutoSyncInterval is 15.
            _control.ucSync.cmbPeriod.SelectedIndex = 0;
            foreach (ListBoxItem item in _control.ucSync.cmbPeriod.Items)
            {
                int result;
                if (item.Tag != null && int.TryParse(item.Tag as string, out result))
                {
                    if (result == _context.AutoSyncInterval)
                    {
                        _control.ucSync.cmbPeriod.SelectedItem = item;
                        break;
                    }
                }
            }
            _control.ucSync.cbAutoSync.IsChecked = _context.EnableAutoSync;
            _control.ucSync.lbLastSync.Content = _context.LastSyncTime;
            _control.ucSync.cbWarnMeSync.IsChecked = ApplicationContext.ShowWarnMeIfIQuitSyncing;
            _control.ucSync.cbAutoSync.Click += cbAutoSync_Click;

            _control.ucSync.cbEnableSync.IsChecked = ApplicationContext.EnableSyncNotification;

            // Auto sync can only be changed when a password is stored; the period combo also needs
            // auto sync to be checked.
            var enableSync = !string.IsNullOrEmpty(_context.Password);
            _control.ucSync.cbAutoSync.IsEnabled = enableSync;
            _control.ucSync.cmbPeriod.IsEnabled = enableSync && _control.ucSync.cbAutoSync.IsChecked == true;


        }

        /// <summary>
        /// Re-applies the same enable rule as InitSyncTab each time auto sync is clicked.
        /// </summary>
        private void cbAutoSync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var enableSync = !string.IsNullOrEmpty(_context.Password);
                _control.ucSync.cmbPeriod.IsEnabled = enableSync && _control.ucSync.cbAutoSync.IsChecked == true;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
        #endregion

        #region Buttons

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _control.Close();
        }

        /// <summary>
        /// General, sync and display options are saved first and stay saved even if the spelling or
        /// hot key check fails. Those failures keep the dialog open on the related tab; only when
        /// both pass does it close.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveGeneralTabOptions();
                SaveSyncTabOptions();
                SaveDisplayTabOption();
                if (!SaveSpellingTabOptions())
                {
                    if (_lastError != null)
                        MessageBoxController.CreateMessageBox(_control, _lastError, MessageBoxButton.OK).ShowDialog();
                    Control.tcAccountOptions.SelectedItem = Control.tiSpelling;
                    return;
                }

                if (!SaveHotkeysTabOptions())
                {
                    _control.tiHotKeys.Focus();
                    MessageBoxController.CreateWrongHotKeyMessageBox(_control).ShowDialog();
                    if (_keybardFocusedHotKey != null)
                        _keybardFocusedHotKey.Focus();
                    Control.tcAccountOptions.SelectedItem = Control.tiHotKeys;
                    return;
                }

                _control.Close();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
            finally
            {
                _lastError = null;
            }
        }

        private void SaveDisplayTabOption()
        {
            try
            {

                // Save application font.
                var fontName = _control.ucDsiplay.cmbFonts.SelectedValue as string;
                var fontSize = (FontSize)_control.ucDsiplay.cmbFontSizes.SelectedValue;
                // Because && binds tighter than ||, this saves when a size is picked with a new
                // Pt, or when the family name differs; a missing size falls back to the Initial
                // size.
                if (fontSize != null && fontSize.Pt != _control.ucDsiplay.InitialSize || fontName != _control.ucDsiplay.InitialFont)
                {
                    ApplicationContext.SetDefaultFont("DefaultFont", fontName, fontSize != null ? fontSize.Pt : _control.ucDsiplay.InitialSize);
                }

                // Save source list font.
                var newFont = _control.ucDsiplay.cmbSourceListFonts.SelectedValue as FontFamily;
                fontSize = (FontSize)_control.ucDsiplay.cmbSourceListFontSizes.SelectedValue;
                SaveFonts(newFont, fontSize, _control.ucDsiplay.InitialSourceListFont, _control.ucDsiplay.InitialSourceListSize,
                    "DefaultSourceListFont");
                // The Initial values become the saved choices, so control_Closing keeps them on
                // the main window instead of putting the old fonts back.
                _control.ucDsiplay.InitialSourceListFont = newFont;
                _control.ucDsiplay.InitialSourceListSize = fontSize;

                // Save note list font.
                newFont = _control.ucDsiplay.cmbNoteListFonts.SelectedValue as FontFamily;
                fontSize = (FontSize)_control.ucDsiplay.cmbNoteListFontSizes.SelectedValue;
                SaveFonts(newFont, fontSize, _control.ucDsiplay.InitialNoteListFont, _control.ucDsiplay.InitialNoteListSize,
                    "DefaultNoteListFont");
                _control.ucDsiplay.InitialNoteListFont = newFont;
                _control.ucDsiplay.InitialNoteListSize = fontSize;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Writes the font under key only when the size Pt or the family changed; a missing
        /// selection uses the default, so family unchanged with size 12 against default 10 saves
        /// the old family at size 12.
        /// </summary>
        private static void SaveFonts(FontFamily newFont, FontSize newFontSize, FontFamily defaultFont, FontSize defaultFontSize, string key)
        {
            try
            {
                if ((newFontSize != null && newFontSize.Pt != defaultFontSize.Pt)
                    || (newFont != null && newFont != defaultFont))
                {
                    ApplicationContext.SetDefaultFont(key, newFont != null ? newFont.Source : defaultFont.Source,
                        newFontSize != null ? newFontSize.Pt : defaultFontSize.Pt);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Runs on every close, OK or Cancel: the main window gets the Initial fonts and the
        /// two-way bindings are removed, so later main-window changes do not reach these combos.
        /// </summary>
        private void control_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                ((MainForm)GetMainWindow()).SourceListFont = _control.ucDsiplay.InitialSourceListFont;
                ((MainForm)GetMainWindow()).SourceListFontSize = _control.ucDsiplay.InitialSourceListSize;
                BindingOperations.ClearBinding(_control.ucDsiplay.cmbSourceListFonts, Selector.SelectedValueProperty);
                BindingOperations.ClearBinding(_control.ucDsiplay.cmbSourceListFontSizes, Selector.SelectedValueProperty);

                ((MainForm)GetMainWindow()).NoteListFont = _control.ucDsiplay.InitialNoteListFont;
                ((MainForm)GetMainWindow()).NoteListFontSize = _control.ucDsiplay.InitialNoteListSize;
                BindingOperations.ClearBinding(_control.ucDsiplay.cmbNoteListFonts, Selector.SelectedValueProperty);
                BindingOperations.ClearBinding(_control.ucDsiplay.cmbNoteListFontSizes, Selector.SelectedValueProperty);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

        }

        private void SaveGeneralTabOptions()
        {
            try
            {

                ApplicationContext.StartMinimized = _control.ucGeneral.cbStartMinimized.IsChecked == true;
                ApplicationContext.AutoUpdateCheck = _control.ucGeneral.cbCheckForUpdates.IsChecked == true;

                ApplicationContext.AutoStart = _control.ucGeneral.cbLaunchAtStart.IsChecked == true;
                // The pre-release checkbox picks the updater URL type: Preview when checked,
                // Production otherwise.
                ApplicationContext.SetUpdaterUrlType(_control.ucGeneral.cbUpdateToPreRelease.IsChecked == true ? UpdaterUrlType.Preview : UpdaterUrlType.Production);

                var controllersAds = ExistingControllers.Instance.GetController<AdsControlController>();
                if (controllersAds != null)
                {
                    // The ad setting is stored only when the checkbox is enabled, meaning
                    // PopulateUIWithAccountUsageData found a level above NORMAL and an ads
                    // controller.
                    if (_control.ucGeneral.cbShowAd.IsChecked != null && _control.ucGeneral.cbShowAd.IsEnabled)
                    {
                        controllersAds.ShowAd = _control.ucGeneral.cbShowAd.IsChecked.Value;
                        Facade.AppSettingsManager.ShowAds = controllersAds.ShowAd;
                    }
                }

                var newPath = _control.ucGeneral.tbFilePath.Text;

                var oldPath = ApplicationContext.DefaultEvernotePath.TrimEnd('\\', ' ').ToLower();
                // The same trimmed, case-insensitive comparison as ExactCopy; an unchanged folder
                // returns here, after every other general option has been stored.
                if (oldPath == newPath.TrimEnd('\\', ' ').ToLower())
                    return;

                var syncController = SyncController.Instance;
                // A running sync is cancelled first and the move waits for its worker to finish;
                // otherwise the files are moved right away.
                if (syncController.IsProcessing)
                {
                    _newPath = newPath;
                    syncController.SyncWorkerFinshed += Instance_SyncWorkerFinshed;
                    syncController.CancelSync();
                }
                else
                {
                    CopyDatabases(newPath);
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Returns false only when a box holds a combination that cannot be used; exceptions are
        /// logged and still count as success.
        /// </summary>
        private bool SaveHotkeysTabOptions()
        {
            try
            {
                // All global keys are unregistered first and then re-registered one by one from
                // settings. A rejected combination makes every key register again from settings.
                Facade.HotKeysManager.UnregisterKeys();
                foreach (var control in _controlActions.Keys)
                {
                    var action = _controlActions[control];
                    KeyMapInfo info = null;
                    if (_keyMaps.ContainsKey(control))
                        info = _keyMaps[control];
                    // With the default radio chosen, the screen-capture action saves the default
                    // key, whatever its box holds.
                    if (action == HotkeyActions.CaptureScreen && _control.ucHotKeys.rbPrintScreen.IsChecked.Value)
                    {
                        info = ApplicationContext.DefaultCaptureScreenHotKey;
                    }
                    else if (action == HotkeyActions.CaptureScreen && _control.ucHotKeys.rbPrintScreenOther.IsChecked.Value && string.IsNullOrEmpty(control.Text))
                    {
                        info.Key = Key.None;
                    }
                    // Rejected examples: modifiers with no main key, such as Ctrl alone, or a main
                    // key with no modifiers that is not in AllowedKeys, such as plain A; F5 alone
                    // passes.
                    if (info != null && ((info.Key == Key.None && info.ModifiersCount > 0) || (info.ModifiersCount == 0 && !AllowedKeys.Contains(info.Key))))
                    {
                        _keybardFocusedHotKey = control;
                        RegisterStoredKeys();
                        return false;
                    }
                    // Writes the setting only when the edited map differs from the stored one
                    // under KeyMapInfo's != operator, storing a fresh copy built from its KeyCode.
                    if (info != null && CheckHotKeyValue(ApplicationContext.GetHotkeyInfo(action), info))
                    {
                        ApplicationContext.SetHotkeyInfo(action, new KeyMapInfo(info.KeyCode));
                    }
                    if (ShouldRegisterKey(action))
                    {
                        // Registers what is now in settings, so a box left unchanged registers its
                        // stored combination.
                        var key = ApplicationContext.GetHotkeyInfo(action);
                        Facade.HotKeysManager.RegisterKey(key.Key, key.Modifiers);
                    }

                    ApplicationContext.EnableGlobalFindInEvernoteKey = _control.ucHotKeys.cbFindInEvernoteOther.IsChecked.Value;
                    ApplicationContext.EnableGlobalCopySelectionHotKey = _control.ucHotKeys.cbCopySelectionOther.IsChecked.Value;
                    ApplicationContext.EnableGlobalNewNoteHotKey = _control.ucHotKeys.cbNewNoteOther.IsChecked.Value;
                    ApplicationContext.EnableGlobalPasteClipboardHotKey = _control.ucHotKeys.cbPasteClipboardOther.IsChecked.Value;
                }
                // The tray menu is refreshed so it shows the new shortcuts.
                var mainController = ExistingControllers.Instance.GetController<MainFormController>();
                if (mainController != null)
                    mainController.UpdateTrayMenuShortcuts();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
            return true;
        }

        /// <summary>
        /// Drops all global keys and registers each action again from stored settings, ignoring
        /// unsaved edits; it uses the same enable rules as the save.
        /// </summary>
        private void RegisterStoredKeys()
        {
            Facade.HotKeysManager.UnregisterKeys();
            foreach (var action in _controlActions.Values)
            {
                if (ShouldRegisterKey(action))
                {
                    var key = ApplicationContext.GetHotkeyInfo(action);
                    Facade.HotKeysManager.RegisterKey(key.Key, key.Modifiers);
                }
            }
        }

        private bool SaveSpellingTabOptions()
        {
            try
            {
                IList<ActiveDictionary> dictionaies = null;

                // With preferred languages chosen and a list present, at least one dictionary must
                // be active; otherwise the error is kept in _lastError and the save stops.
                if (_control.ucSpelling.rbPreferredLanguages.IsChecked == true)
                {
                    dictionaies = (List<ActiveDictionary>)_control.ucSpelling.lvPreferredLanguages.ItemsSource;
                    if (dictionaies != null && dictionaies.Count > 0)
                    {
                        int activeCount = dictionaies.Count(d => d.IsActive);
                        if (activeCount == 0)
                        {
                            _lastError = Resources.Option_SpellingTab_ErrorNoSpellCheckLanguageSelected;
                            return false;
                        }
                    }
                }

                // Spell checking is reset only when the as-you-type option changes from on to off.
                if ((SpellCheckController.EnableCheckSpellingAsYouType != _control.ucSpelling.cbSpellAsYouType.IsChecked)
                    && (_control.ucSpelling.cbSpellAsYouType.IsChecked == false))
                    AppCommands.Instance.ResetSpelling();

                SpellCheckController.EnableCheckSpellingAsYouType = _control.ucSpelling.cbSpellAsYouType.IsChecked == true;
                // When the default language is chosen, dictionaies stays null and null is passed
                // as the active list.
                SpellCheckController.SetActiveDictionaries((List<ActiveDictionary>)dictionaies);

                // A different UI language is stored for the next run, and the user is told to
                // restart; the current UI does not change.
                if(ApplicationController.GetNextRunUiCulture().Name != _control.ucSpelling.cmbLanguages.SelectedValue.ToString())
                {                   
                    ApplicationController.SetNextRunUiCulture(((ActiveDictionary)_control.ucSpelling.cmbLanguages.SelectedItem).Culture);

                    MessageBoxController
                        .CreateMessageBox(_control, Evernote.UI.Properties.Resources.OptionDialog_RestartApplication, MessageBoxButton.OK)
                        .ShowDialog();
                }

            }

            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
            return true;
        }

        /// <summary>
        /// The four optional actions follow their checkboxes; screen capture is always registered,
        /// and any other action never is.
        /// </summary>
        private bool ShouldRegisterKey(HotkeyActions action)
        {
            switch (action)
            {
                case HotkeyActions.CopySelection:
                    return _control.ucHotKeys.cbCopySelectionOther.IsChecked.Value;
                case HotkeyActions.FindInEvernote:
                    return _control.ucHotKeys.cbFindInEvernoteOther.IsChecked.Value;
                case HotkeyActions.NewNote:
                    return _control.ucHotKeys.cbNewNoteOther.IsChecked.Value;
                case HotkeyActions.PasteClipboard:
                    return _control.ucHotKeys.cbPasteClipboardOther.IsChecked.Value;
            }
            return action == HotkeyActions.CaptureScreen;
        }

        private void SaveSyncTabOptions()
        {
            try
            {
                ApplicationContext.ShowWarnMeIfIQuitSyncing = _control.ucSync.cbWarnMeSync.IsChecked == true;
                ApplicationContext.EnableSyncNotification = _control.ucSync.cbEnableSync.IsChecked == true;
                // Auto sync settings are changed only when a password is stored; the warning and
                // notification options are saved regardless.
                if (!string.IsNullOrEmpty(_context.Password))
                {
                    _context.EnableAutoSync = _control.ucSync.cbAutoSync.IsChecked == true;
                    var item = _control.ucSync.cmbPeriod.SelectedItem as ComboBoxItem;
                    if (_context.EnableAutoSync && item != null && item.Tag != null)
                    {
                        string text = item.Tag as string;
                        int result;
                        // A tag that does not parse leaves result at 0, and 0 is stored as the
                        // interval.
                        int.TryParse(text, out result);
                        _context.AutoSyncInterval = result;
                    }
                }
                ApplicationController.Instance.UpdateContext(_context);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }
        #endregion

        /// <summary>
        /// True when the edited combination differs from the stored one under KeyMapInfo's !=
        /// operator.
        /// </summary>
        private bool CheckHotKeyValue(KeyMapInfo oldKeyInfo, KeyMapInfo newKeyInfo)
        {
            bool result = oldKeyInfo != newKeyInfo;
            return result;
        }

        /// <summary>
        /// Builds the dialog with the given owner and returns the controller it exposes through its
        /// Controller property.
        /// </summary>
        public static OptionsDialogController CreateDialog(Window owner)
        {
            var dialog = new OptionsDialog { Owner = owner };
            return dialog.Controller;
        }

        public bool? ShowDialog()
        {
            return _control.ShowCustomDialog();
        }
    }
}
