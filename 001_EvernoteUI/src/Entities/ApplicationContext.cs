/*
 * Stores the application's settings in the Windows registry and exposes them as typed properties.
 * Most values live under RegistryPath in the current user's hive, auto-start lives in the Run key,
 * and branding details come from a device-specific key under HKEY_CLASSES_ROOT. Static properties
 * read through GetEvernoteKeyValue and write through SetEvernoteKeyValue, and both go through
 * OpenRegistry, which stops handing out keys once the CanUseRegistry probe in the static
 * constructor has failed. Most getters reread the registry on each call and keep a static field
 * only as a fallback, while language, device-specific values, hotkeys and the spell-check flag are
 * cached after the first read. Two encodings coexist, "1"/"0" strings and DWORD integers, and each
 * getter expects the type its own setter writes. Instances add session state (user name, password,
 * sync schedule) and collect changed fields as flags that callers read through Modifications and
 * clear with ResetChanges.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using System.IO;
using System.Resources;
using System.Security.Permissions;

using Microsoft.Win32;

using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.Common.Constants;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using Evernote.Core.NativeObjects;
using System.Threading;
using System.Globalization;

namespace Evernote.UI.Entities
{
	public class ApplicationContext
	{
		/// <summary>
		/// Interval in minutes: NextSyncTime adds it with AddMinutes, and the AutoSyncInterval
		/// setter substitutes it for any zero or negative value.
		/// </summary>
		public const int DefaultAutoSyncInterval = 30;

		/// <summary>
		/// Kept in lower case because HasLanguage compares lang.ToLower() against it, so "EN-US"
		/// also matches. It is the last fallback for CurrentLanguage and GetDeviceSpecificValues.
		/// </summary>
		public const string DefaultLanguageCode = "en-us";

		/// <summary>
		/// HasLanguage treats a language as installed only when this file exists in a subfolder of
		/// the application directory named after the language code.
		/// </summary>
		public const string SatelliteResourceAssemblyName = "Evernote.resources.dll";
		/// <summary>
		/// Used both as the search pattern suffix in GetDatabaseFiles and as the suffix appended to
		/// a login in GetFullDatabaseFileName.
		/// </summary>
		public const string EvernoteDatabaseExt = ".exb";
		public const string EvernoteFileResource = "Evernote.resources";
		public const string DatabaseFolderName = "Databases";
		public const string UserDictionaryFolderName = "Dict";
		/// <summary>
		/// The Key* constants from here on are value names under RegistryPath in the current user's
		/// hive, except where a member reads them from another key.
		/// </summary>
		public const string KeyDefaultEvernotePath = "EvernotePath";
		public const string KeyLastLogin = "LastLogin";
		public const string KeyLanguage = "Language";
		public const string KeyMailRecipient = "MailRecipient";
		public const string KeyMailSubject = "MailSubject";
		public const string KeyAutoUpdateCheck = "AutoUpdateCheck";
		public const string KeySpellCheckAsYouType = "CheckSpelling";
		public const string KeySpellDictionaries = "SpellingDictionaries";

		public const string KeyWidth = "Width";
		public const string KeyHeight = "Height";
		public const string KeyLeft = "Left";
		public const string KeyTop = "Top";
		public const string KeySmartZoom = "SmartZoom";

		public const string KeyIsEnabledTrunk = "TrunkEnabled";
		public const string KeyZoomFactor = "ZoomFactor";
		public const string KeyQueryDefinition = "ShowQueryDefinition";
		public const string KeyHideUnusedTags = "HideUnusedTags";
		public const string KeyHintEnabled = "HintEnabled";
		public const string KeyIsCreatedFirstNote = "IsCreatedFirstNote";
		public const string KeyMainEditingToolbar = "ShowMainEditingToolbar";
		public const string KeyShowLeftPanel = "ShowLeftPanel";
		public const string KeyShowMiddlePanel = "ShowMiddlePanel";
		public const string KeyShowNotePanel = "ShowNotePanel";
		public const string KeyIsTreeView = "IsTreeView";
		public const string KeyHideAssignUnusedTags = "HideAssignUnusedTags";

		public const string KeySeparateEditingToolbar = "ShowSeparateEditingToolbar";

		public const string KeyNoteInfo = "ShowNoteInfo";

		public const string KeyWindowState = "WindowState";

		/// <summary>
		/// This value name belongs under the Run key, not under RegistryPath; AutoStart reads,
		/// writes and deletes it there.
		/// </summary>
		public const string KeyAutoStart = "Evernote";

		public const string KeyViewType = "ViewType";

		public const string KeyExitOnClose = "ExitOnClose";
		public const string KeyDefaultFont = "DefaultFont";
		public const string KeyDefaultSourceListFont = "DefaultSourceListFont";

		public const string KeyTagViewSort = "KeyTagViewSort";
		public const string KeyDefaultNoteListFont = "DefaultNoteListFont";

		public const string KeyPanelSidePanelWidth = "PanelSidePanelWidth";
		public const string KeyPanelNoteViewWidth = "PanelNoteViewWidth";
		public const string KeyPanelNoteContainerWidth = "PanelNoteContainerWidth";
		public const string KeyPanelNotesGridWidth = "PanelNotesGridWidth";
		public const string KeyPanelNoteViewHeight = "PanelNoteViewHeight";
		public const string KeyPanelNoteContainerHeight = "PanelNoteContainerHeight";

		public const string KeyViewSortOrder = "ViewSortOrder";

		public const string KeyCcEmailCheck = "CcEmailCheck";
		public const string KeyLastEmailAddress = "LastEmailAddress";

		public const string KeySelectedWebCam = "SelectedWebCam";

		public const string KeyViewSortFields = "ViewSortField";
		public const string KeyViewShowInGroups = "ViewShowInGroups";

		public const string KeyToolbarButtonsType = "ToolbarButtonsType";
		public const string KeyDialogToolbarButtonsType = "DialogToolbarButtonsType";
        public const string KeyShowMessageBox = "ShowConfirmMessageBox";
        public const string KeySettingsOfGridView = "GridViewHeaderSettings";
        public const string KeyTableValues = "TableValues";

	    public const string KeyShowWarnMeIfIQuitSyncing = "ShowWarnMeIfIQuitSyncing";
        public const string KeyEnableSyncNotification = "EnableSyncNotification";
        public const string KeyStartMinimized = "StartMinimized";
	    public const string KeyShowMessageBoxForSavedSearch = "ShowConfirmMessageBoxForSavedSearch";
	    public const string KeyShowMessageBoxForNote = "ShowConfirmMessageBoxForNote";
	    public const string KeyShowMessageBoxForTag = "ShowConfirmMessageBoxForTag";

	    public const string KeyUpdaterUrlType = "UpdaterType";

		public const string KeyNoteDialogWidth = "NoteDialogWidth";
		public const string KeyNoteDialogHeight = "NoteDialogHeight";
		public const string KeyNoteDialogTop = "NoteDialogTop";
		public const string KeyNoteDialogLeft = "NoteDialogLeft";
		public const string KeyRegUrl = "RegistrationURL";
	    

	    /// <summary>
	    /// Relative to HKEY_CURRENT_USER; AutoStart edits this key directly.
	    /// </summary>
	    private const string RegistryStartUpPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
		/// <summary>
		/// Relative to HKEY_CLASSES_ROOT, unlike RegistryPath; DeviceSpecific and
		/// GetDeviceSpecificValues read the brand, trademark and render mode here.
		/// </summary>
		private const string RegistryDeviceSpecificPath = @"Software\Evernote\Evernote";
		/// <summary>
		/// {0} is filled with a language code, which gives one localized subkey per language below
		/// the device-specific key.
		/// </summary>
		private const string RegistryDeviceSpecificPathLoc = "Software\\Evernote\\Evernote\\{0}";
		private const string KeyDeviceSpecific = "DeviceSpecific";
		private const string KeyDeviceSpecificTm = "TM";
		private const string KeyDeviceSpecificRenderMode = "RenderMode";
		private const string KeyDeviceSpecificLocWelcome = "WelcomeMessage";
		private const string KeyDeviceSpecificLocImage = "ImagePath";
		private const string KeyDeviceSpecificLocAppTitle = "LoginApplicationTitle";
		private const string KeyDeviceSpecificLocRegUrlText = "RegistrationURL";
		private const string KeyDeviceSpecificLocHomePageLink = "HomePageLink";

		public const string KeyGlobalCopySelectionHotKey = "GlobalCopySelectionHotKey";
		public const string KeyEnableGlobalCopySelectionHotKey = "EnableGlobalCopySelectionHotKey";
		
		public const string KeyGlobalCaptureScreenHotKey = "GlobalCaptureScreenHotKey";
		public const string KeyEnableGlobalCaptureScreenHotKey = "EnableGlobalCaptureScreenHotKey";

		public const string KeyGlobalNewNoteHotKey = "GlobalNewNoteHotKey";
		public const string KeyEnableGlobalNewNoteHotKey = "EnableGlobalNewNoteHotKey";

		public const string KeyGlobalPasteClipboardHotKey = "GlobalPasteClipboardHotKey";
		public const string KeyEnableGlobalPasteClipboardHotKey = "EnableGlobalPasteClipboardHotKey";

		public const string KeyGlobalFindInEvernoteKey = "GlobalFindInEvernoteKey";
		public const string KeyEnableGlobalFindInEvernoteKey = "EnableGlobalFindInEvernoteKey";

        public const string DefaultMailRecipient = "info@mailbox.example";
         public const string DefaultMailSubject = "Evernote rocks!";

		/// <summary>
		/// The Password setter sets this to false whenever the password is cleared to null; nothing
		/// in this class sets it to true.
		/// </summary>
		public bool StorePassword { get; set; }

		private string _password;
		private string _userName;

		/// <summary>
		/// Static, so one language applies to every instance; the Language property fills it
		/// lazily.
		/// </summary>
		private static string _language; 

		private string _exceptionRecipient;
		private string _exceptionSubject;
 
		private QueryToAttributeString _queryToAttributeString;

		/// <summary>
		/// Default key codes wrapped in KeyMapInfo; GetHotkeyDefaultAction hands these out when no
		/// code is stored for an action.
		/// </summary>
		public static readonly KeyMapInfo DefaultCopySelectionHotKey = new KeyMapInfo(2113);
		public static readonly KeyMapInfo DefaultCaptureScreenHotKey = new KeyMapInfo(44);
		public static readonly KeyMapInfo DefaultNewNoteHotKey = new KeyMapInfo(846);
		public static readonly KeyMapInfo DefaultPasteClipboardHotKey = new KeyMapInfo(854);
		public static readonly KeyMapInfo DefaultFindInEvernoteKey = new KeyMapInfo(3142);


		/// <summary>
		/// Process-wide cache, filled by the first GetHotkeyInfo call for each action and
		/// overwritten by SetHotkeyInfo. Once an action is cached, the registry is not read again
		/// for it.
		/// </summary>
		private static readonly Dictionary<HotkeyActions, KeyMapInfo> _hotkeysCache = new Dictionary<HotkeyActions, KeyMapInfo>();

		/// <summary>
		/// Last known auto-start state. The AutoStart getter only raises it to true from the
		/// registry, and the setter overwrites it.
		/// </summary>
		private static bool _autoStart;

		/// <summary>
		/// Runs before any static member is used, and after all static field initializers,
		/// including the window-size fields. Touching CanUseRegistry here performs the single
		/// registry probe, and a failure is logged.
		/// </summary>
		static ApplicationContext()
		{
			if (!CanUseRegistry)
			{
				Logger.Instance.Error("Evernote can't access registry");
			}
		}

		/// <summary>
		/// The registry-derived mail fields are filled only when the probe succeeded; without
		/// registry access, ExceptionRecipient and ExceptionSubject stay null.
		/// </summary>
		public ApplicationContext()
		{
			_queryToAttributeString = new QueryToAttributeString();

			if (CanUseRegistry)
			{
				InitRegistryValues();
			}
		}

		/// <summary>
		/// Cached brand name. It stays null when the key or value is missing, so the lookup is
		/// retried on the next call.
		/// </summary>
		private static string _deviceSpecific;
 
		/// <summary>
		/// Reads the brand name from the device-specific key under HKEY_CLASSES_ROOT, not from the
		/// per-user settings key. Errors are logged, and the getter then returns the cached value,
		/// which is null until a read has succeeded.
		/// </summary>
		public static string DeviceSpecific
		{
			get
			{
				try
				{
					if (_deviceSpecific == null)
					{
						RegistryKey evernoteKey = Registry.ClassesRoot.OpenSubKey(RegistryDeviceSpecificPath);
						if (evernoteKey != null)
						{
							_deviceSpecific = evernoteKey.GetValue(KeyDeviceSpecific) as string;
						}
					}
				}
				catch (Exception exception)
				{
					Logger.Instance.Error(exception);
				}
				return _deviceSpecific;
			}
		}

		/// <summary>
		/// True for any non-empty brand value; an empty string counts as not device-specific.
		/// </summary>
		public static bool IsDeviceSpecific
		{
			get
			{
				return !string.IsNullOrEmpty(DeviceSpecific);
			}
		}

        /// <summary>
        /// Computed once; later language changes do not refresh it.
        /// </summary>
        private static DeviceSpecific? _deviceSpecificValues;

		

		/// <summary>
		/// Builds branding details from the localized subkey for the current language, falls back
		/// to the en-us subkey, and caches the result. Example: with CurrentLanguage "de-DE" and no
		/// de-DE subkey, the en-us subkey is tried; if that is also missing, only RenderMode is
		/// filled. The result is null only when an exception occurred before anything was cached.
		/// </summary>
		public static DeviceSpecific? GetDeviceSpecificValues()
		{
			try
			{
				if (!_deviceSpecificValues.HasValue)
				{
					var language = CurrentLanguage;
					if (!HasLanguage(language))
					{
						language = DefaultLanguageCode;
					}

					RegistryKey evernoteLocKey = Registry.ClassesRoot.OpenSubKey(string.Format(RegistryDeviceSpecificPathLoc, language));
					// A language that has a satellite assembly may still lack a localized registry
					// subkey, so the en-us subkey is tried as a second choice.
					if (evernoteLocKey == null && language != DefaultLanguageCode)
					{
						evernoteLocKey = Registry.ClassesRoot.OpenSubKey(string.Format(RegistryDeviceSpecificPathLoc, DefaultLanguageCode));
					}

					// is there localized versions
					if (evernoteLocKey != null)
					{
                        // The localized strings come from the language subkey. Brand repeats
                        // DeviceSpecific, which reads the root key.
                        DeviceSpecific specific = new DeviceSpecific();
                        specific.WelcomeMessage = evernoteLocKey.GetValue(KeyDeviceSpecificLocWelcome) as string;
                        specific.ImageFilePath = evernoteLocKey.GetValue(KeyDeviceSpecificLocImage) as string;
                        specific.LoginApplicationTitle = evernoteLocKey.GetValue(KeyDeviceSpecificLocAppTitle) as string;
                        // KeyRegUrl and KeyDeviceSpecificLocRegUrlText hold the same value name,
                        // so either one reads the same registry value.
                        specific.RegistrationUrl = evernoteLocKey.GetValue(KeyRegUrl) as string;
                        specific.HomePageLink = evernoteLocKey.GetValue(KeyDeviceSpecificLocHomePageLink) as string;
                        specific.Brand = DeviceSpecific;

						// Trademark and render mode are not localized, so they are read from the
						// root device-specific key.
						RegistryKey rootKey = Registry.ClassesRoot.OpenSubKey(RegistryDeviceSpecificPath);
						if (rootKey != null)
						{
                            specific.TradeMark = rootKey.GetValue(KeyDeviceSpecificTm) as string;
                            specific.RenderMode = rootKey.GetValue(KeyDeviceSpecificRenderMode) as string;
						}

                        _deviceSpecificValues = specific;
					}
					else
					{
                        // Even without any localized subkey a value is cached, so the registry is
                        // not searched again; only RenderMode may be set in this case.
                        DeviceSpecific specific = new DeviceSpecific();
						RegistryKey evernoteRootKey = Registry.ClassesRoot.OpenSubKey(RegistryDeviceSpecificPath);
						if (evernoteRootKey != null)
						{
							specific.RenderMode = evernoteRootKey.GetValue(KeyDeviceSpecificRenderMode) as string;
						}

                        _deviceSpecificValues = specific;
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}

			return _deviceSpecificValues;
		}

		/// <summary>
		/// Loads the crash-mail recipient and subject. A missing or empty value is replaced by its
		/// default and written back, so later runs find it stored.
		/// </summary>
		private void InitRegistryValues()
		{
			RegistryKey evernoteKey = OpenRegistry();
			if (evernoteKey != null)
			{
				_exceptionRecipient = evernoteKey.GetValue(KeyMailRecipient) as string;
				if (string.IsNullOrEmpty(_exceptionRecipient))
				{
					_exceptionRecipient = DefaultMailRecipient;
					evernoteKey.SetValue(KeyMailRecipient, DefaultMailRecipient);
				}
				_exceptionSubject = evernoteKey.GetValue(KeyMailSubject) as string;
				if (string.IsNullOrEmpty(_exceptionSubject))
				{
					_exceptionSubject = DefaultMailSubject;
					evernoteKey.SetValue(KeyMailSubject, DefaultMailSubject);

				}

				// Closed here because OpenRegistry hands out a writable key that the caller owns.
				evernoteKey.Close();
			}
			else
			{
				// Reached only when OpenRegistry returns null, as happens once registry access has
				// been marked unavailable.
				_exceptionRecipient = DefaultMailRecipient;
				_exceptionSubject = DefaultMailSubject;
			}
		}

		private static string _registryPath;

		///<summary>Current registry path for storing setting</summary>
		/// <remarks>SOFTWARE\\Evernote\\Evernote\\{EBD0B81F-6B24-4E1B-B69D-B275DB33BAE0} or SOFTWARE\\Evernote\\Evernote</remarks>
		public static string RegistryPath
		{
			get
			{
				// Resolved once through GlobalWrapper; an empty result is fetched again on the
				// next read.
				if (string.IsNullOrEmpty(_registryPath))
				{
					_registryPath = GlobalWrapper.GetRegistryPath();
				}
				return _registryPath;
			}
		}

		/// <summary>
		/// Returns a writable key at RegistryPath under HKEY_CURRENT_USER and creates the key if it
		/// does not exist. It returns null once CanUseRegistry has recorded a failure; while that
		/// flag is still unknown it tries anyway, which CanUseRegistry relies on for its probe. The
		/// caller must close the key.
		/// </summary>
		private static RegistryKey OpenRegistry()
		{
			if (!_canUseRegistry.GetValueOrDefault(true))
			{
				return null;
			}

			RegistryKey evernoteKey =
				Registry.CurrentUser.OpenSubKey(RegistryPath, true) ??
				Registry.CurrentUser.CreateSubKey(RegistryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

			return evernoteKey;
		}

		/// <summary>
		/// true if registry can be accessed
		/// </summary>
		private static bool? _canUseRegistry = null;
		/// <summary>
		/// Probes access once per process by opening the settings key. A SecurityException or any
		/// other error marks the registry as unusable for the rest of the run. If OpenRegistry
		/// yields null, Close throws and the general catch records a failure as well.
		/// </summary>
		public static bool CanUseRegistry
		{
			get
			{
				if (_canUseRegistry == null)
				{
					// assume that working registry become with not cached proper value
					_canUseRegistry = true;
					try
					{
						RegistryKey _key = OpenRegistry();
						_key.Close();
					}
					catch (System.Security.SecurityException)
					{
						_canUseRegistry = false;
					}
					catch (Exception exc)
					{
						Logger.Instance.Error(exc);
						_canUseRegistry = false;
					}
				}
				return _canUseRegistry.Value;
			}
		}

		/// <summary>
		/// Reads a value and returns def when the registry is unusable or the value is absent. A
		/// value comes back in the type it was written with: an int written through
		/// SetEvernoteKeyValue is a DWORD and returns as a boxed int, while a double or string
		/// returns as a string. Errors are not caught here and reach the caller.
		/// </summary>
		private static object GetEvernoteKeyValue(string subkey, object def)
		{
			RegistryKey evernoteKey = OpenRegistry();
			if (evernoteKey == null)
			{
				return def;
			}

			return evernoteKey.GetValue(subkey, def);
		}

		/// <summary>
		/// Writes through RegistryKey.SetValue, which stores an int as a DWORD and any other object
		/// as a string via ToString, so 1.5 is stored as text. Failures are logged instead of
		/// thrown, so a setter does not fail because of the registry.
		/// </summary>
		private static void SetEvernoteKeyValue(string subkey, object value)
		{
			try
			{
                RegistryKey evernoteKey = OpenRegistry();
                if (evernoteKey == null)
                {
                    return;
                }

                // SetValue rejects null, so null is stored as an empty string. Getters that test
                // for an empty string then fall back to their defaults or cached values.
                if (value == null)
                {
                    value = "";
                }
				evernoteKey.SetValue(subkey, value);
				evernoteKey.Close();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		#region Language
		/// <summary>
		/// Stored language code, cached in the static field after the first read. When nothing is
		/// stored, the current UI culture name, such as "fr-FR", serves as the default. The setter
		/// writes through to the registry.
		/// </summary>
		private static string Language
		{
			get
			{
				
				// An empty cache is reread each time, so a stored empty string causes a registry
				// read on every access.
				if (string.IsNullOrEmpty(_language))
				{
					_language = GetEvernoteKeyValue(KeyLanguage,  Thread.CurrentThread.CurrentUICulture.ToString()) as string;
				}
				return _language;
			}
			set
			{
				_language = value;
				SetEvernoteKeyValue(KeyLanguage, value);
			}
		}

		/// <summary>
		/// Formatting culture of the current thread, which can differ from the UI language used for
		/// resources.
		/// </summary>
		public static CultureInfo Culture
		{
			get
			{
				 
				return Thread.CurrentThread.CurrentCulture;
			}
		}

		/// <summary>
		/// Resolves the language in order: the stored value, then the UI culture, then en-us when
		/// no satellite assembly exists. Example: a stored "ja-JP" with no
		/// ja-JP\Evernote.resources.dll in the application folder gives "en-us".
		/// </summary>
		public static string CurrentLanguage
		{
			get
			{ 
				string lang = Language;
				if (string.IsNullOrEmpty(lang))
					lang = Thread.CurrentThread.CurrentUICulture.ToString();

				if (!HasLanguage(lang))
				{ 
					lang = DefaultLanguageCode;
				}
				return lang;
			}
			set
			{
				// Writes the raw value without checking HasLanguage; the check happens on the next
				// read.
				Language = value;
			}
		}

        /// <summary>
        /// Returns the first two letters in lower case, so "en-us" gives "en". A code of two
        /// letters or fewer, such as "de", gives null because the length must exceed two.
        /// </summary>
        public static string TwoLettersLang
        {
            get
            {
                string str = CurrentLanguage;
                if (str != null && str.Length > 2)
                    return str.Substring(0, 2).ToLower();
                return null;
            }
        }

		/// <summary>
		/// Example: "EN-US" is accepted without touching the disk, and "pt-BR" is accepted only if
		/// &lt;application directory&gt;\pt-BR\Evernote.resources.dll exists. Null or empty gives
		/// false.
		/// </summary>
		public static bool HasLanguage(string lang)
		{
			if (string.IsNullOrEmpty(lang))
			{
				return false;
			}

			if (lang.ToLower() == DefaultLanguageCode)
				return true;

			string locPath = Path.Combine(ApplicationConstants.ApplicationDirectory, lang);

			return File.Exists(Path.Combine(locPath, SatelliteResourceAssemblyName));
		}

		#endregion

		#region User Name
		/// <summary>
		/// Last login name from the registry, reread as long as the cached name is empty.
		/// </summary>
		public string UserName
		{
			get
			{
				if (string.IsNullOrEmpty(_userName))
				{
					_userName = GetEvernoteKeyValue(KeyLastLogin, "") as string;
				}
				return _userName;
			}
			set
			{
				// Null becomes an empty string, so the registry never receives null and the
				// comparison below behaves predictably.
				string v = value ?? "";
				// The write and the UserNameChanged event happen only on a real change, so setting
				// the same name twice raises the event once.
				if (v != _userName)
				{
					_userName = v;
					SetEvernoteKeyValue(KeyLastLogin, v);
					if (UserNameChanged != null)
						UserNameChanged(v);
				}
			}
		}

		public bool HasUserName
		{
			get
			{
				return String.IsNullOrEmpty(UserName) == false;
			}
		}

		/// <summary>
		/// Raised with the new name after the name has been stored.
		/// </summary>
		public event Action<string> UserNameChanged;
		#endregion

		/// <summary>
		/// Auto-start is expressed by a value in the current user's Run key, not in the settings
		/// key.
		/// </summary>
		public static bool AutoStart
		{
			get
			{
				try
				{
					RegistryKey startUpKey = Registry.CurrentUser.OpenSubKey(RegistryStartUpPath, true);
					if (startUpKey != null)
					{
						string value = startUpKey.GetValue(KeyAutoStart) as string;
						startUpKey.Close();
						// Any string value counts as enabled, whatever it points to; a missing
						// value leaves the previously known state.
						if (value != null)
						{
							_autoStart = true;
						}
					}
				}
				catch (Exception exception)
				{
					Logger.Instance.Error(exception);
				}
				return _autoStart;
			}
			set
			{
                try
                {
                    // The cached value is set before the registry write, so it reflects the
                    // request even if the write fails and is logged.
                    _autoStart = value;
                    RegistryKey startUpKey = Registry.CurrentUser.OpenSubKey(RegistryStartUpPath, true);
                    if (startUpKey != null)
                    {
                        if (value)
                        {
                            // The executable path is quoted so that paths with spaces start
                            // correctly, for example "<path>\Evernote.exe" /minimized when
                            // StartMinimized is on.
                            string startCommand = @"""" + ApplicationConstants.ApplicationExecutable + @"""";
                            // StartMinimized is read at the moment of writing, so it must be set
                            // before AutoStart for the flag to appear in the command.
                            if (StartMinimized)
                            {
                                startCommand += " /minimized";
                            }

                            startUpKey.SetValue(KeyAutoStart, startCommand);
                        }
                        else if (startUpKey.GetValue(KeyAutoStart) != null)
                        {
                            startUpKey.DeleteValue(KeyAutoStart);
                        }
                        startUpKey.Close();
                    }
                }
                catch (Exception exception)
                {
                    Logger.Instance.Error(exception);
                }
			}
		}

		/// <summary>
		/// Nullable so that the registry is read only once; changes made to the registry outside
		/// this property are not seen afterwards.
		/// </summary>
		private static bool? _enableCheckSpellingAsYouType;
		public static bool EnableCheckSpellingAsYouType
		{
			get
			{
				if (_enableCheckSpellingAsYouType == null)
				{
					_enableCheckSpellingAsYouType = true;
					// Read as a string because the setter writes "1" or "0". A missing value
					// defaults to "1", which turns the check on.
					string auto = GetEvernoteKeyValue(KeySpellCheckAsYouType, "1") as string;
					if (!string.IsNullOrEmpty(auto))
					{
						// Only "1" after trimming means enabled, so " 1 " is true while "yes" and
						// "0" are false.
						_enableCheckSpellingAsYouType = (auto.Trim() == "1");
					}
				}
				return _enableCheckSpellingAsYouType.Value;
			}
			set
			{
				// Writes only when the value differs from the cache or when nothing has been read
				// yet.
				if (_enableCheckSpellingAsYouType == null || _enableCheckSpellingAsYouType.Value != value)
				{
					_enableCheckSpellingAsYouType = value;
					SetEvernoteKeyValue(KeySpellCheckAsYouType, value ? "1" : "0");
				}
			}
		}

		/// <summary>
		/// Not cached: every read and write goes to the registry. A stored value that is not a
		/// string reads as null.
		/// </summary>
		public static string SpellDictionaries
		{
			get
			{
				return GetEvernoteKeyValue(KeySpellDictionaries, "") as string;
			}
			set
			{
				SetEvernoteKeyValue(KeySpellDictionaries, value);
			}
		}


		/// <summary>
		/// Fallback used when no string can be read. Unlike the spell-check flag, this getter
		/// rereads the registry on every call.
		/// </summary>
		private static bool _autoUpdateCheck = true;
		public static bool AutoUpdateCheck
		{
			get
			{
				string auto = GetEvernoteKeyValue(KeyAutoUpdateCheck, "1") as string;
				// An empty stored string keeps the last known value instead of being parsed as
				// false.
				if (!string.IsNullOrEmpty(auto))
				{
					_autoUpdateCheck = (auto.Trim() == "1");
				}
				return _autoUpdateCheck;
			}
			set
			{
				if (_autoUpdateCheck != value)
				{
					_autoUpdateCheck = value;
					SetEvernoteKeyValue(KeyAutoUpdateCheck, value ? "1" : "0");
				}
			}
		}

		/// <summary>
		/// The false default applies only until a string is read. A missing value reads as "1", so
		/// the check starts enabled.
		/// </summary>
		private static bool _ccEmailCheck;
		public static bool CcEmailCheck
		{
			get
			{
				string auto = GetEvernoteKeyValue(KeyCcEmailCheck, "1") as string;
				if (!string.IsNullOrEmpty(auto))
				{
					_ccEmailCheck = (auto.Trim() == "1");
				}
				return _ccEmailCheck;
			}
			set
			{
				if (_ccEmailCheck != value)
				{
					_ccEmailCheck = value;
					SetEvernoteKeyValue(KeyCcEmailCheck, value ? "1" : "0");
				}
			}
		}

		/// <summary>
		/// Static initializers run in textual order, so these fields take the primary working area
		/// before any window exists; _noteWindowWidth and _noteWindowHeight further down copy them.
		/// </summary>
		private static double _widthWindow = GeometryUtils.GetWorkingScreenAreaOrDefault(null).Width;
		private static double _heightWindow = GeometryUtils.GetWorkingScreenAreaOrDefault(null).Height;

		/// <summary>
		/// Reads the stored height, with the working-area height as default, and caps it at the
		/// working-area height in WPF units. Example: a stored 1200 on a screen whose working area
		/// converts to 1040 gives 1040. A value that cannot be parsed returns the last known
		/// height.
		/// </summary>
		public static double HeightWindow
		{
			get
			{
				Rectangle workingArea = GeometryUtils.GetWorkingScreenAreaOrDefault(BaseController.GetMainWindow());
				string height = GetEvernoteKeyValue(KeyHeight, workingArea.Height.ToString()) as string;
				double h;
                if (!string.IsNullOrEmpty(height) && Double.TryParse(height, out h))
                {
                    double screenHeight = GeometryUtils.GetWPFPixels(workingArea.Height);
                    _heightWindow = Math.Min(h, screenHeight);
                }
				return _heightWindow;
			}
			set
			{
				Rectangle workingArea = GeometryUtils.GetWorkingScreenAreaOrDefault(BaseController.GetMainWindow());
				double screenHeight = GeometryUtils.GetWPFPixels(workingArea.Height);
                // Clamped before the comparison, so a request larger than the screen is stored as
                // the screen height.
                if (value > screenHeight)
                {
                    value = screenHeight;
                }
				// Skips the write when the cache already matches. The getter refreshes the cache,
				// so reading before setting keeps this comparison current.
				if (_heightWindow != value)
				{
					_heightWindow = value;
					SetEvernoteKeyValue(KeyHeight, value);
				}
			}
		}

		/// <summary>
		/// Shared with NoteDialogLeft, which reads and writes its own registry value through this
		/// same cache field.
		/// </summary>
		private static double _leftWindow = GeometryUtils.GetWorkingScreenAreaOrDefault(null).Left;

		public static double LeftWindow
		{
			get
			{
				// A missing value yields the default "0" and so gives 0; a value that cannot be
				// parsed keeps the last cached position.
				string left = GetEvernoteKeyValue(KeyLeft, "0") as string;
				double l;
				if (!string.IsNullOrEmpty(left) && double.TryParse(left, out l))
				{
					_leftWindow = l;
				}
				return _leftWindow;
			}
			set
			{
				if (_leftWindow != value)
				{
					_leftWindow = value;
					SetEvernoteKeyValue(KeyLeft, value);
				}
			}
		}

		/// <summary>
		/// Shared with NoteDialogTop in the same way that _leftWindow is shared with
		/// NoteDialogLeft.
		/// </summary>
		private static double _topWindow = GeometryUtils.GetWorkingScreenAreaOrDefault(null).Top;

		public static double TopWindow
		{
			get
			{
				string top = GetEvernoteKeyValue(KeyTop, "0") as string;
				double t;
				if (!string.IsNullOrEmpty(top) && double.TryParse(top, out t))
				{
					_topWindow = t;
				}
				return _topWindow;
			}
			set
			{
				if (_topWindow != value)
				{
					_topWindow = value;
					SetEvernoteKeyValue(KeyTop, value);
				}
			}
		}

		/// <summary>
		/// Fallback only; the getter replaces it on every read.
		/// </summary>
		private static WindowState _windowState = WindowState.Normal;

		public static WindowState WindowState
		{
			get
			{
				// A missing value defaults to Maximized, so a fresh profile opens maximized.
				String state = GetEvernoteKeyValue(KeyWindowState, WindowState.Maximized.ToString()) as String;
				if (string.IsNullOrEmpty(state))
				{
					_windowState = WindowState.Normal;
				}
                else
				{
					// The stored text is matched against the enum names case-insensitively before
					// parsing. So "maximized" works, while a numeric string such as "2" or an
					// unknown name falls back to Normal instead of reaching Enum.Parse.
					string[] states = Enum.GetNames(typeof(WindowState));
					string s = states.FirstOrDefault(v => v.ToLower() == state.ToLower());
					if (!string.IsNullOrEmpty(s))
					{
                        _windowState = (WindowState)Enum.Parse(typeof(WindowState), state, true);
					}
                    else
                    {
                        _windowState = WindowState.Normal;
                    }
				}

				return _windowState;
			}
			set
			{
				if (_windowState != value)
				{
					_windowState = value;
					// Stored by name, which is what the getter's name check expects.
					SetEvernoteKeyValue(KeyWindowState, value.ToString());
				}
			}
		}

		/// <summary>
		/// Applies the same rules as HeightWindow to the width.
		/// </summary>
		public static double WidthWindow
		{
			get
			{
				Rectangle workingArea = GeometryUtils.GetWorkingScreenAreaOrDefault(BaseController.GetMainWindow());
				string width = GetEvernoteKeyValue(KeyWidth, workingArea.Width.ToString()) as string;
				double w;
                if (!string.IsNullOrEmpty(width) && Double.TryParse(width, out w))
                {
                    double screenWidth = GeometryUtils.GetWPFPixels(workingArea.Width);
                    _widthWindow = Math.Min(w, screenWidth);              
                    
				}
				return _widthWindow;
			}
			set
			{
				Rectangle workingArea = GeometryUtils.GetWorkingScreenAreaOrDefault(BaseController.GetMainWindow());
				double screenWidth = GeometryUtils.GetWPFPixels(workingArea.Width);
                if (value > screenWidth)
                {
                    value = screenWidth;
                }
				if (_widthWindow != value)
				{
					_widthWindow = value;
					SetEvernoteKeyValue(KeyWidth, value);
				}
			}
		}

		/// <summary>
		/// The next four string settings share one pattern. The getter trims a non-empty stored
		/// value into the cache and otherwise returns the cached value, which starts as null. The
		/// setter writes only on change and stores null as an empty string.
		/// </summary>
		private static string _settingsOfGridView;
		public static string SettingsOfGridView
		{
			get
			{
                string unCorrectedSettings = GetEvernoteKeyValue(KeySettingsOfGridView, "") as string;
                if (!string.IsNullOrEmpty(unCorrectedSettings))
                {
                    _settingsOfGridView = unCorrectedSettings.Trim();
                }
				return _settingsOfGridView;
			}
			set
			{
                if (_settingsOfGridView != value)
                {
                    _settingsOfGridView = value;
                    SetEvernoteKeyValue(KeySettingsOfGridView, value);
                }
			}
		}

		private static string _tableValues;
		public static string TableValues
		{
			get
			{
                string unCorrectedValues = GetEvernoteKeyValue(KeyTableValues, "") as string;
                if (!string.IsNullOrEmpty(unCorrectedValues))
                {
                    _tableValues = unCorrectedValues.Trim();
                }
				return _tableValues;
			}
			set
			{
                if (_tableValues != value)
                {
                    _tableValues = value;
                    SetEvernoteKeyValue(KeyTableValues, value);
                }
			}
		}

		private static string _lastEmailAddress;
		public static string LastEmailAddress
		{
			get
			{
                string unCorrectedAddress = GetEvernoteKeyValue(KeyLastEmailAddress, "") as string;
                if (!string.IsNullOrEmpty(unCorrectedAddress))
                {
                    _lastEmailAddress = unCorrectedAddress.Trim();
                }
				return _lastEmailAddress;
			}
			set
			{
                if (_lastEmailAddress != value)
                {
                    _lastEmailAddress = value;
                    SetEvernoteKeyValue(KeyLastEmailAddress, value);
                }
			}
		}

		private static string _selectedWebCam;
		public static string SelectedWebCam
		{
			get
			{
                string unCorrectedWebCam = GetEvernoteKeyValue(KeySelectedWebCam, "") as string;
                if (!string.IsNullOrEmpty(unCorrectedWebCam))
                {
                    _selectedWebCam = unCorrectedWebCam.Trim();
                }
				return _selectedWebCam;
			}
			set
			{
                if (_selectedWebCam != value)
                {
                    _selectedWebCam = value;
                    SetEvernoteKeyValue(KeySelectedWebCam, value);
                }
			}
		}

        /// <summary>
        /// The default "1" shows the confirmation on a fresh profile. Unlike AutoUpdateCheck, only
        /// null is skipped, so a stored empty string reads as false.
        /// </summary>
        private static bool _showConfirmMessageBox;
        public static bool ShowConfirmMessageBox
        {
            get
            {
                string unCorrectedWebCam = GetEvernoteKeyValue(KeyShowMessageBox, "1") as string;
                if (unCorrectedWebCam != null)
                {
                    _showConfirmMessageBox = (unCorrectedWebCam.Trim() == "1");
                }
                return _showConfirmMessageBox;
            }
            set
            {
                if (_showConfirmMessageBox != value)
                {
                    _showConfirmMessageBox = value;
                    SetEvernoteKeyValue(KeyShowMessageBox, value ? "1" : "0");
                }
            }
        }

		/// <summary>
		/// This flag and the ones after it use the same "1"/"0" string encoding. The fallback field
		/// is used only when the stored value is not a string.
		/// </summary>
		private static bool _showWarnMeIfIQuitSyncing = true;

		public static bool ShowWarnMeIfIQuitSyncing
		{
			get
			{
				string value = GetEvernoteKeyValue(KeyShowWarnMeIfIQuitSyncing, "1") as string;
				if (value != null)
				{
					_showWarnMeIfIQuitSyncing = (value.Trim() == "1");
				}
                return _showWarnMeIfIQuitSyncing;
			}
			set
			{
				if (_showWarnMeIfIQuitSyncing != value)
				{
					_showWarnMeIfIQuitSyncing = value;
					SetEvernoteKeyValue(KeyShowWarnMeIfIQuitSyncing, value ? "1" : "0");
				}
			}
		}

	    public static bool _enableSyncNotification = true;
	    public static bool EnableSyncNotification
	    {
		    get
		    {
				string value = GetEvernoteKeyValue(KeyEnableSyncNotification, "1") as string;
				if (value != null)
				{
					_enableSyncNotification = (value.Trim() == "1");
				}
				return _enableSyncNotification;
		    }
		    set
		    {
				if (_enableSyncNotification != value)
				{
					_enableSyncNotification = value;
					SetEvernoteKeyValue(KeyEnableSyncNotification, value ? "1" : "0");
				}
		    }
	    }

	    /// <summary>
	    /// The AutoStart setter reads this when it builds the Run command.
	    /// </summary>
	    public static bool _startMinimized = false;
	    public static bool StartMinimized
	    {
		    get
		    {
				string value = GetEvernoteKeyValue(KeyStartMinimized, "0") as string;
				if (value != null)
				{
					_startMinimized = (value.Trim() == "1");
				}
				return _startMinimized;
		    }
		    set
		    {
				if (_startMinimized != value)
				{
					_startMinimized = value;
					SetEvernoteKeyValue(KeyStartMinimized, value ? "1" : "0");
				}
		    }
	    }

        /// <summary>
        /// This field backs ShowConfirmMessageBoxForSavedSearch further down; the note property
        /// below uses _showConfirmMessageBoxForNote, which is declared after it.
        /// </summary>
        private static bool _showConfirmMessageBoxForSavedSearch = true;
        public static bool ShowConfirmMessageBoxForNote
        {
            get
            {
                string value = GetEvernoteKeyValue(KeyShowMessageBoxForNote, "1") as string;
                if (value != null)
                {
                    _showConfirmMessageBoxForNote = (value.Trim() == "1");
                }
                return _showConfirmMessageBoxForNote;
            }
            set
            {
                if (_showConfirmMessageBoxForNote != value)
                {
                    _showConfirmMessageBoxForNote = value;
                    SetEvernoteKeyValue(KeyShowMessageBoxForNote, value ? "1" : "0");
                }
            }
        }

        private static bool _showConfirmMessageBoxForNote = true;
        public static bool ShowConfirmMessageBoxForSavedSearch
        {
            get
            {
                string value = GetEvernoteKeyValue(KeyShowMessageBoxForSavedSearch, "1") as string;
                if (value != null)
                {
                    _showConfirmMessageBoxForSavedSearch = (value.Trim() == "1");
                }
                return _showConfirmMessageBoxForSavedSearch;
            }
            set
            {
                if (_showConfirmMessageBoxForSavedSearch != value)
                {
                    _showConfirmMessageBoxForSavedSearch = value;
                    SetEvernoteKeyValue(KeyShowMessageBoxForSavedSearch, value ? "1" : "0");
                }
            }
        }

        private static bool _showConfirmMessageBoxForTag = true;
        public static bool ShowConfirmMessageBoxForTag
        {
            get
            {
                string value = GetEvernoteKeyValue(KeyShowMessageBoxForTag, "1") as string;
                if (value != null)
                {
                    _showConfirmMessageBoxForTag = (value.Trim() == "1");
                }
                return _showConfirmMessageBoxForTag;
            }
            set
            {
                if (_showConfirmMessageBoxForTag != value)
                {
                    _showConfirmMessageBoxForTag = value;
                    SetEvernoteKeyValue(KeyShowMessageBoxForTag, value ? "1" : "0");
                }
            }
        }

		#region Local Data
		/// <summary>
		/// Cached root data folder taken from GlobalWrapper; the updates, browser-download and
		/// user-dictionary folders are built under it.
		/// </summary>
		private static string _evernotePath;
 
		/// <summary>
		/// The getter asks GlobalWrapper and does not read KeyDefaultEvernotePath. The setter
		/// accepts only an existing directory and ignores anything else, including null.
		/// </summary>
		public static string DefaultEvernotePath
		{
			get
			{
				if (string.IsNullOrEmpty(_evernotePath))
				{
					_evernotePath = GlobalWrapper.GetEvernotePath();
				}
				return _evernotePath; 
			}
			set
			{
				if (_evernotePath != value && Directory.Exists(value))
				{
					_evernotePath = value;
					SetEvernoteKeyValue(KeyDefaultEvernotePath, value);
				}
			}
		}

		public static string UpdatesPath
		{
			get
			{
				// Example: with a data folder of "D:\Notes", this gives "D:\Notes\Updates".
				return Path.Combine(DefaultEvernotePath, "Updates");
			}
		}

		public static string NoteHistoryPath
		{
			get
			{
				return Path.Combine(DefaultEvernotePath, "BrowserDownload");
			}
		}

		public static string LogsPath
		{
			get
			{
				return GlobalWrapper.GetLogPath();
			}
		}

		public static string UserDictionaryPath
		{
			get
			{
				return Path.Combine(DefaultEvernotePath, UserDictionaryFolderName);
			}
		}

		#endregion

		/// <summary>
		/// Returns the key mapping for a global hotkey and caches it on first use. A missing or
		/// empty stored value yields the built-in default, and an action without a registry name
		/// gets an empty KeyMapInfo. Example: CaptureScreen with no stored value caches
		/// DefaultCaptureScreenHotKey.
		/// </summary>
		public static KeyMapInfo GetHotkeyInfo(HotkeyActions action)
		{
			if (!_hotkeysCache.ContainsKey(action))
			{
				var key = GetHotkeyKeyName(action);
				if (!string.IsNullOrEmpty(key))
				{
					// ToString accepts either the DWORD written by SetHotkeyInfo or a string; the
					// stored text must be a decimal key code.
					string value = GetEvernoteKeyValue(key, "").ToString();
					if (string.IsNullOrEmpty(value))
					{
						_hotkeysCache.Add(action, GetHotkeyDefaultAction(action));
					}
                    else
                    {
                        int keyCode;
                        if (int.TryParse(value, out keyCode))
                        {
                            _hotkeysCache.Add(action, new KeyMapInfo(keyCode));
                        }
                    }
				}
				else
				{
					_hotkeysCache.Add(action, new KeyMapInfo());
				}
			}
			return _hotkeysCache[action];
		}

		/// <summary>
		/// Stores the key code and replaces the cached mapping, so the next GetHotkeyInfo call
		/// returns keyInfo without rereading the registry. Actions without a registry name are
		/// cached but not persisted.
		/// </summary>
		public static void SetHotkeyInfo(HotkeyActions action, KeyMapInfo keyInfo)
		{
			var key = GetHotkeyKeyName(action);
			if (!string.IsNullOrEmpty(key))
			{
				// When the action has a registry name, keyInfo.KeyCode is read here, so keyInfo
				// must not be null.
				SetEvernoteKeyValue(key, keyInfo.KeyCode);
			}

			if (!_hotkeysCache.ContainsKey(action))
			{
				_hotkeysCache.Add(action, keyInfo);
			}
            else
                _hotkeysCache[action] = keyInfo;
		}

		/// <summary>
		/// Maps each action to its registry value name. Unknown actions give an empty string, which
		/// the callers treat as not persisted.
		/// </summary>
		private static string GetHotkeyKeyName(HotkeyActions action)
		{
			switch (action)
			{
				case HotkeyActions.CopySelection:
					return KeyGlobalCopySelectionHotKey;
				case HotkeyActions.CaptureScreen:
					return KeyGlobalCaptureScreenHotKey;
				case HotkeyActions.NewNote:
					return KeyGlobalNewNoteHotKey;
				case HotkeyActions.PasteClipboard:
					return KeyGlobalPasteClipboardHotKey;
				case HotkeyActions.FindInEvernote:
					return KeyGlobalFindInEvernoteKey;
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// Unknown actions give null, but GetHotkeyInfo calls this only for actions that have a
		/// registry name.
		/// </summary>
		private static KeyMapInfo GetHotkeyDefaultAction(HotkeyActions action)
		{
			switch (action)
			{
				case HotkeyActions.CopySelection:
					return DefaultCopySelectionHotKey;
				case HotkeyActions.CaptureScreen:
					return DefaultCaptureScreenHotKey;
				case HotkeyActions.NewNote:
					return DefaultNewNoteHotKey;
				case HotkeyActions.PasteClipboard:
					return DefaultPasteClipboardHotKey;
				case HotkeyActions.FindInEvernote:
					return DefaultFindInEvernoteKey;
                default:
                    return null;
			}
		}

		/// <summary>
		/// <returns>Full file paths of databse files</returns>
		/// </summary>
		public static string[] GetDatabaseFiles()
		{
			// The folder is created first so that GetFiles does not fail on a fresh installation;
			// a new folder gives an empty array. Only the top folder is searched, for names ending
			// in the database extension.
			string path = GetDatabasePath();
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return Directory.GetFiles(path, "*" + EvernoteDatabaseExt);
		}

		/// <returns>path only</returns>
		public static string GetDatabasePath()
		{
			return GlobalWrapper.GetDatabasePath();
		}

		/// <summary>
		/// login - database name
		/// </summary>
		/// <param name="login"></param>
		/// <returns>Full database file name including extention path</returns>
		public static string GetFullDatabaseFileName(string login)
		{
			return Path.Combine(GetDatabasePath(), (login ?? "") + EvernoteDatabaseExt);
		}

        /// <summary>
        /// old logn for support<br/>
        /// for version 3.1
        /// </summary>
        /// <returns></returns>
        public static string GetEvernote31DatabasePath(){
            return GlobalWrapper.GetEvernote31DatabasePath();	
        }

        /// <summary>
        /// Пусть к файлу database
        /// для версии 3.1
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        public static string GetFullEvernote31DatabaseFileName(string login)
        {
            // Uses the same naming rule as GetFullDatabaseFileName, but in the folder
            // GlobalWrapper reports for the 3.1 layout.
            return Path.Combine(GetEvernote31DatabasePath(), (login ?? "") + EvernoteDatabaseExt);
        }

		/// <summary>
		/// Bit flags for the instance settings changed since the last ResetChanges; the setters
		/// below OR their own flag in.
		/// </summary>
		internal ApplicationContextModidfications Modifications
		{
			get
			{
				return _modidfications;
			}
		}
		private ApplicationContextModidfications _modidfications = ApplicationContextModidfications.None;

		/// <summary>
		/// The Password flag is raised only when the value differs. Clearing to null also turns off
		/// StorePassword, even when the password was already null.
		/// </summary>
		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				// Clearing the password also turns off storing it. A non-null value does not turn
				// StorePassword back on.
				if (value == null)
				{
					StorePassword = false;
				}

				if (_password != value)
				{
					_modidfications |= ApplicationContextModidfications.Password;
					_password = value;
				}
			}
		}

		public string ExceptionRecipient
		{
			get
			{
				return _exceptionRecipient;
			}
		}

		public string ExceptionSubject
		{
			get
			{
				return _exceptionSubject;
			}
		}

		/// <summary>
		/// Starts as DateTime.MinValue, so with auto sync enabled NeedAutoSync is true until a
		/// first sync time is assigned.
		/// </summary>
		private DateTime _lastSyncTime;
		public DateTime LastSyncTime
		{
			get
			{
				return _lastSyncTime;
			}
			set
			{
				// The flag is raised only on a real change, but the value is assigned in either
				// case.
				if (value != _lastSyncTime)
				{
					_modidfications |= ApplicationContextModidfications.LastSyncTime;
				}
				_lastSyncTime = value;
			}
		}

		/// <summary>
		/// Null when auto sync is off; otherwise the last sync time plus the interval in minutes.
		/// Example: a last sync at 10:00 with an interval of 30 gives 10:30. The interval is 0
		/// until AutoSyncInterval is assigned, which makes the next time equal to the last sync
		/// time.
		/// </summary>
		public DateTime? NextSyncTime
		{
			get
			{
				var nextSyncTime = default(DateTime?);
				if (EnableAutoSync)
				{
					// generate next sync time
					nextSyncTime = LastSyncTime.AddMinutes(AutoSyncInterval);
				}
				return nextSyncTime;
			}
		}

		/// <summary>
		/// Becomes true once the next sync time is now or in the past, compared in local time
		/// through DateTime.Now.
		/// </summary>
		public bool NeedAutoSync
		{
			get
			{
				var nextSync = NextSyncTime;
				if (nextSync != null)
				{
					return nextSync <= DateTime.Now;
				}
				else
				{
					return false;
				}
			}
		}

		private bool _enableAutoSync;
		public bool EnableAutoSync
		{
			get
			{
				return _enableAutoSync;
			}
			set
			{
				if (_enableAutoSync != value)
				{
					_enableAutoSync = value;
					_modidfications |= ApplicationContextModidfications.AutoSync;
				}
			}
		}

		private int _autoSyncInterval;
		public int AutoSyncInterval
		{
			get
			{
				return _autoSyncInterval;
			}
			set
			{
				// Zero or negative requests become DefaultAutoSyncInterval. Setting -5 stores 30,
				// and if the stored interval was already 30, no flag is raised.
				if (value <= 0)
					value = DefaultAutoSyncInterval;

				if (_autoSyncInterval != value)
				{
					_autoSyncInterval = value; 
					_modidfications |= ApplicationContextModidfications.AutoSyncInterval;
				}
			}
		}
 
		/// <summary>
		/// Callers clear the flags after saving, so the next check sees only new edits.
		/// </summary>
		internal void ResetChanges()
		{
			_modidfications = ApplicationContextModidfications.None;
		}

		public QueryToAttributeString QueryToAttributeString
		{
			get
			{
				return _queryToAttributeString;
			}
			set
			{
				_queryToAttributeString = value;
			}
		}

		/// <summary>
		/// The DWORD-backed flags from here on unbox the stored object directly to int. They expect
		/// the value in the form their setters write, an int, and the int default covers a missing
		/// value.
		/// </summary>
		public static bool UseSmartZoom
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeySmartZoom, 1)) != 0; 
			}
            set
            {
                SetEvernoteKeyValue(KeySmartZoom, value ? 1 : 0);
            }
		}

		public static int ZoomFactor
		{
			get
			{
                int val;
                // Going through ToString lets both a DWORD and a numeric string parse; a missing
                // or unparsable value gives -1.
                if (int.TryParse(GetEvernoteKeyValue(KeyZoomFactor, -1).ToString(), out val))
                    return val;
				return -1;
			}
			set
			{
				SetEvernoteKeyValue(KeyZoomFactor, value);
			}
		}
 
		public static NotesViewType ViewType
		{
			get
			{
				// The stored int is cast without a range check, so any number becomes a
				// NotesViewType value as is.
				int type = (int)GetEvernoteKeyValue(KeyViewType, (int)NotesViewType.List);
				return (NotesViewType)type;
			}
            set
            {
                SetEvernoteKeyValue(KeyViewType, (int)value);
            }
		}

		/// <summary>
		/// Read-only here. Any non-zero number, stored as a DWORD or as text, gives true; a missing
		/// or non-numeric value gives false because TryParse leaves 0.
		/// </summary>
		public static bool ExitOnClose
		{
			get
			{
				int value;
				object o = GetEvernoteKeyValue(KeyExitOnClose, "0");
				string s = o.ToString();
                int.TryParse(s, out value);
				return value != 0;
			}
		}

		public static TagViewSort TagViewSort
		{
			get
			{
				int type = (int)GetEvernoteKeyValue(KeyTagViewSort, (int)TagViewSort.ByName);
				return (TagViewSort)type;
			}
			set
			{
				SetEvernoteKeyValue(KeyTagViewSort, (int)value);
			}
		}

		public static bool HideUnusedTags
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyHideUnusedTags, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyHideUnusedTags, value ? 1 : 0);
			}
		}

		public static bool HintEnabled
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyHintEnabled, 1)) != 0;
			}
            set
            {
                SetEvernoteKeyValue(KeyHintEnabled, value ? 1 : 0);
            }
		}

		public static bool IsCreatedFirstNote
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyIsCreatedFirstNote, 0)) != 0;
			}
            set
            {
                SetEvernoteKeyValue(KeyIsCreatedFirstNote, value ? 1 : 0);
            }
		}
 
		public static bool ShowQuery
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyQueryDefinition, 1)) != 0; 
			}
			set
			{
                SetEvernoteKeyValue(KeyQueryDefinition, value ? 1 : 0); 
			}
		}

		public static bool ShowMainEditingToolbar
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyMainEditingToolbar, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyMainEditingToolbar, value ? 1 : 0);
			}
		}

		public static bool ShowSeparateEditingToolbar
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeySeparateEditingToolbar, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeySeparateEditingToolbar, value ? 1 : 0);
			}
		}

		public static bool ShowLeftPanel
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyShowLeftPanel, 1)) != 0;
			}
            set
            {
                SetEvernoteKeyValue(KeyShowLeftPanel, value ? 1 : 0);
            }
		}

		public static bool ShowMiddlePanel
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyShowMiddlePanel, 1)) != 0;
			}
            set
            {
                SetEvernoteKeyValue(KeyShowMiddlePanel, value ? 1 : 0);
            }
		}

		public static bool ShowNotePanel
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyShowNotePanel, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyShowNotePanel, value ? 1 : 0);
			}
		}

		public static bool IsTreeView
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyIsTreeView, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyIsTreeView, value ? 1 : 0);
			}
		}

		/// <summary>
		/// Constant true; the KeyIsEnabledTrunk value is not consulted.
		/// </summary>
		public static bool IsEnabledTrunk
		{
			get
			{
				return true;
			}
		}

        /// <summary>
        /// Read-only switch under the literal value name "FullINetLog", off by default.
        /// </summary>
        public static bool EnableFullINetLogging
        {
            get
            {
                return ((int)GetEvernoteKeyValue("FullINetLog", 0)) != 0;
            }
        }

		public static bool HideAssignUnusedTags
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyHideAssignUnusedTags, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyHideAssignUnusedTags, value ? 1 : 0);
			}
		}

        /// <summary>
        /// Reads RegistrationURL from the per-user settings key, which is separate from the
        /// device-specific RegistrationUrl read from HKEY_CLASSES_ROOT.
        /// </summary>
        public static string OverridenRegistrationUrl
        {
            get
            {
                return GetEvernoteKeyValue(KeyRegUrl, "") as string;
            }
        }

		/// <summary>
		/// Off by default, like IsCreatedFirstNote and ViewShowInGroups.
		/// </summary>
		public static bool ShowNoteInfo
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyNoteInfo, 0)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyNoteInfo, value ? 1 : 0);
			}
		}

		public static bool EnableGlobalCopySelectionHotKey
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyEnableGlobalCopySelectionHotKey, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyEnableGlobalCopySelectionHotKey, value ? 1 : 0);
			}
		}

		public static bool EnableGlobalNewNoteHotKey
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyEnableGlobalNewNoteHotKey, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyEnableGlobalNewNoteHotKey, value ? 1 : 0);
			}
		}

		public static bool EnableGlobalPasteClipboardHotKey
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyEnableGlobalPasteClipboardHotKey, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyEnableGlobalPasteClipboardHotKey, value ? 1 : 0);
			}
		}

		public static bool EnableGlobalFindInEvernoteKey
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyEnableGlobalFindInEvernoteKey, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyEnableGlobalFindInEvernoteKey, value ? 1 : 0);
			}
		}

		public static bool ViewSortOrder
		{
			get
			{
				return ((int)GetEvernoteKeyValue(KeyViewSortOrder, 1)) != 0;
			}
			set
			{
                SetEvernoteKeyValue(KeyViewSortOrder, value ? 1 : 0);
			}
		}

		public static bool ViewShowInGroups
		{
			get
			{
				return ((int) GetEvernoteKeyValue(KeyViewShowInGroups, 0)) != 0;
			}
            set
            {
                SetEvernoteKeyValue(KeyViewShowInGroups, value ? 1 : 0);
            }
		}

		/// <summary>
		/// Returns font family and font family size
		/// 8 - 72 - font size bounds
		/// </summary>
		/// <param name="keyDefaultFont">key name</param>
		/// <param name="fontFamily"></param>
		/// <param name="fontSize"></param>
		public static void GetDefaultFont(string keyDefaultFont, out string fontFamily, out int fontSize)
		{
			// Parses "family;size" as written by SetDefaultFont and clamps the size to 8..72. The
			// note body font (KeyDefaultFont) defaults to Arial 14, and any other key defaults to
			// Tahoma 12. Examples: "Verdana;10" gives Verdana 10; "Verdana" alone gives Verdana 8
			// because the size stays 0 and is raised to the minimum; ";100" gives the default
			// family at 72.
			string defFontFamily = keyDefaultFont == KeyDefaultFont ? "Arial" : "Tahoma";
			int defFontSize = keyDefaultFont == KeyDefaultFont ? 14 : 12;

			fontFamily = null; 
			fontSize = 0; 
			// Passing null as the default means a missing value and a non-string value both reach
			// the early return with both defaults.
			string val = GetEvernoteKeyValue(keyDefaultFont, null) as String;
			if (string.IsNullOrEmpty(val))
			{
				fontFamily = defFontFamily;
				fontSize = defFontSize;
				return;
			}
			// Fields after the second one are ignored.
			String[] strings = val.Split(';');
			if (strings.Length > 0)
				fontFamily = strings[0];
            if (strings.Length > 1)
            {
                int.TryParse(strings[1], out fontSize);
            }
            if (string.IsNullOrEmpty(fontFamily))
            {
                fontFamily = defFontFamily;
            }
            if (fontSize < 8)
            {
                fontSize = 8;
            }
            if (fontSize > 72)
            {
                fontSize = 72;
            }
		}

        /// <summary>
        /// current font family of the notebody 
        /// </summary>
        /// <returns></returns>
         public static DefaultFont GetDefaultFontFamily()
        {
            // Returns only the family part of the note body font; the size is discarded.
            string fontFamily;
            int fontSize;
            ApplicationContext.GetDefaultFont(ApplicationContext.KeyDefaultFont, out fontFamily, out fontSize);    
            return new DefaultFont(fontFamily); 
        }

         /// <summary>
         /// current font size 
         /// </summary>
         /// <returns></returns>
        public static DefaultFontSize GetDefaultFontSize()
        {
            // Wraps the clamped note body font size as text, for example "14" on a fresh profile.
            string fontFamily;
            int fontSize;
            ApplicationContext.GetDefaultFont(ApplicationContext.KeyDefaultFont, out fontFamily, out fontSize);
            return new DefaultFontSize(fontSize.ToString()); 
        }

        /// <summary>
        /// Returns Default font family and font size in pt
        /// </summary>
        /// <param name="defaultFontFamily"></param>
        /// <param name="defaultFontSizeInPt"></param>
        public static void GetBaselineFont( out string defaultFontFamily, out int defaultFontSizeInPt )
        {
            // The family follows the stored note body font, but the size is fixed at 16 pt
            // whatever is stored.
            string fontFamily;
            int fontSize;
            ApplicationContext.GetDefaultFont(ApplicationContext.KeyDefaultFont, out fontFamily, out fontSize);
            defaultFontFamily = fontFamily;
            defaultFontSizeInPt =  16;
        }

		/// <summary>
		/// Raised by SetDefaultFont only for the note body font key, with the size truncated to
		/// int.
		/// </summary>
		public static event Action<string, int> DefaultNoteFontChanged;

		/// <summary>
		/// <see cref="ApplicationContext.GetDefaultFont"/>
		/// </summary>
		/// <param name="keyDefaultFont">key name</param>
		/// <param name="fontFamily"></param>
		/// <param name="fontSize"></param>
		public static void SetDefaultFont(string keyDefaultFont, string fontFamily, double fontSize)
		{
            // Written as "family;size" so GetDefaultFont can split it at the semicolon. The event
            // fires after the write was attempted, even if that write failed and was logged.
            SetEvernoteKeyValue(keyDefaultFont, string.Format("{0};{1}", fontFamily, fontSize));
			if (DefaultNoteFontChanged != null && keyDefaultFont == KeyDefaultFont)
				DefaultNoteFontChanged(fontFamily, (int)fontSize);
		}

		public static int ViewLastSortField 
		{
			get
			{
				// Returns -1 when no field has been stored, and expects the DWORD that the setter
				// writes.
				return (int)GetEvernoteKeyValue(KeyViewSortFields, -1);
			}
			set
			{
				SetEvernoteKeyValue(KeyViewSortFields, value);
			}
		}

		/// <summary>
		/// Panel sizes are read as either text or a number through CustomConverter, with the
		/// default number also passed as its fallback. Setters raise values that are too small to a
		/// minimum before writing, so 100 becomes 130 here.
		/// </summary>
		public static double PanelSidePanelWidth
		{
			get
			{
				object panelWidth = GetEvernoteKeyValue(KeyPanelSidePanelWidth, "200");
				return CustomConverter.ToDouble(panelWidth, 200);
			}
			set
			{
				if (value <= 130)
					value = 130;
				SetEvernoteKeyValue(KeyPanelSidePanelWidth, value);
			}
		}

		public static double PanelNotesViewWidth
		{
			get
			{
				object panelWidth = GetEvernoteKeyValue(KeyPanelNoteViewWidth, "400");
				return CustomConverter.ToDouble(panelWidth, 400);
			}
			set
			{
				// The minimum is 150, so a request of 120 is stored as 150.
				if (value <= 150)
					value = 150;
				SetEvernoteKeyValue(KeyPanelNoteViewWidth, value);
			}
		}

		public static double PanelNotesContainerWidth
		{
			get
			{
				object panelWidth = GetEvernoteKeyValue(KeyPanelNoteContainerWidth, "400");
				return CustomConverter.ToDouble(panelWidth, 400);
			}
			set
			{
				// The minimum is 240; any smaller request is stored as 240.
				if (value <= 240)
					value = 240;
				SetEvernoteKeyValue(KeyPanelNoteContainerWidth, value);
			}
		}

		public static double PanelNotesGridWidth
		{
			get
			{
				object panelWidth = GetEvernoteKeyValue(KeyPanelNotesGridWidth, "440");
				return CustomConverter.ToDouble(panelWidth, 440);
			}
			set
			{
				// The minimum equals the default of 440, so this panel never gets narrower than
				// its initial width.
				if (value <= 440)
					value = 440;
				SetEvernoteKeyValue(KeyPanelNotesGridWidth, value);
			}
		}

		public static double PanelNotesViewHeight
		{
			get
			{
				object panelHeight = GetEvernoteKeyValue(KeyPanelNoteViewHeight, "150");
				return CustomConverter.ToDouble(panelHeight, 150);
			}
			set
			{
				// Heights below 100 are raised to 100; exactly 100 is kept.
				if (value < 100)
					value = 100;
				SetEvernoteKeyValue(KeyPanelNoteViewHeight, value);
			}
		}

		public static double PanelNotesContainerHeight
		{
			get
			{
                object panelHeight = GetEvernoteKeyValue(KeyPanelNoteContainerHeight, "150");
				return CustomConverter.ToDouble(panelHeight, 150);
			}
			set
			{
				if (value < 100)
					value = 100;
				SetEvernoteKeyValue(KeyPanelNoteContainerHeight, value);
			}
		}

		/// <summary>
		/// Uses the main window's cache field _leftWindow, so reading this property overwrites the
		/// value LeftWindow falls back on, and the reverse. Negative positions are returned as 0
		/// but stay cached as read.
		/// </summary>
		public static double NoteDialogLeft
		{
			get
			{
				string left = ApplicationContext.GetEvernoteKeyValue(KeyNoteDialogLeft, "0") as string;
				double l;
				if (!string.IsNullOrEmpty(left) && double.TryParse(left, out l))
				{
					_leftWindow = l;
				}
				return _leftWindow < 0 ? 0 : _leftWindow;
			}
			set
			{ 
				if (_leftWindow != value)
				{
					_leftWindow = value;
					SetEvernoteKeyValue(KeyNoteDialogLeft, value);
				}
			}
		}

		/// <summary>
		/// Shares _topWindow with TopWindow in the same way, and also returns negative positions as
		/// 0.
		/// </summary>
		public static double NoteDialogTop
		{
			get
			{
				string top = ApplicationContext.GetEvernoteKeyValue(KeyNoteDialogTop, "0") as string;
				double t;
				if (!string.IsNullOrEmpty(top) && double.TryParse(top, out t))
				{
					_topWindow = t;
				}
				return _topWindow < 0 ? 0 : _topWindow;
			}
			set
			{
				if (_topWindow != value)
				{
					_topWindow = value;
					SetEvernoteKeyValue(KeyNoteDialogTop, value);
				}
			}
		}

		/// <summary>
		/// Declared after _widthWindow and _heightWindow, so the initializers copy their
		/// working-area values rather than zero.
		/// </summary>
		private static double _noteWindowWidth = _widthWindow;
		private static double _noteWindowHeight = _heightWindow;

		/// <summary>
		/// A stored width is capped at the primary monitor width in WPF units. Without a stored
		/// value, the cached width is halved on each read but not saved, so a cached 1600 gives
		/// 800.
		/// </summary>
		public static double NoteDialogWidth
		{
			get
			{
				object width = ApplicationContext.GetEvernoteKeyValue(KeyNoteDialogWidth, null);
				if (width != null)
				{
					var noteWindowWidth = CustomConverter.ToDouble(width, 400);
					double screenWidth = GeometryUtils.GetWPFPixels(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width);
					_noteWindowWidth = Math.Min(noteWindowWidth, screenWidth); 
					return _noteWindowWidth;
				}
				return _noteWindowWidth / 2;
			}
			set
			{
				// Clamped against the primary monitor size, not against the working area used for
				// the main window.
				double screenWidth = GeometryUtils.GetWPFPixels(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width);
				if (value > screenWidth)
				{
					value = screenWidth;
				}
				if (_noteWindowWidth != value)
				{
					_noteWindowWidth = value;
					SetEvernoteKeyValue(KeyNoteDialogWidth, value);
				}
			}
		}

		public static double NoteDialogHeight
		{
			get
			{
				object height = ApplicationContext.GetEvernoteKeyValue(KeyNoteDialogHeight, null);
				if (height != null)
				{
					var noteWindowHeight = CustomConverter.ToDouble(height, 400);
					double screenHeight = GeometryUtils.GetWPFPixels(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height);
					_noteWindowHeight = Math.Min(noteWindowHeight, screenHeight);
					return _noteWindowHeight;
				}
				// Example: with nothing stored, a cached height of 900 gives 600.
				return _noteWindowHeight * 2 / 3;
			}
			set
			{
				double screenHeight = GeometryUtils.GetWPFPixels(System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height);
				if (value > screenHeight)
				{
					value = screenHeight;
				}
				if (_noteWindowHeight != value)
				{
					_noteWindowHeight = value;
					SetEvernoteKeyValue(KeyNoteDialogHeight, value);
				}
			}
		}

		public static ButtonsTypeEnum ToolbarButtonsType
		{
			get
			{
				// Unboxed as int and cast, like ViewType; TextAndIcon is used on a fresh profile.
				int type = (int)GetEvernoteKeyValue(KeyToolbarButtonsType, (int)ButtonsTypeEnum.TextAndIcon);
				return (ButtonsTypeEnum)type;
			}
			set
			{
				SetEvernoteKeyValue(KeyToolbarButtonsType, (int)value);
			}
		}

		public static ButtonsTypeEnum DialogToolbarButtonsType
		{
			get
			{
				int type = (int)GetEvernoteKeyValue(KeyDialogToolbarButtonsType, (int)ButtonsTypeEnum.TextAndIcon);
				return (ButtonsTypeEnum)type;
			}
			set
			{
				SetEvernoteKeyValue(KeyDialogToolbarButtonsType, (int)value);
			}
		}

		/// <summary>
		/// The registry value name is the enum member name. Only exactly 1 counts as expanded: 0 or
		/// any other number, such as 2, reads as collapsed, and a missing value means expanded.
		/// </summary>
		public static bool GetExpandableState(ExpandableControlType controlType)
		{
			return ((int)GetEvernoteKeyValue(controlType.ToString(), 1)) == 1;
		}

		public static void SetExpandableState(ExpandableControlType controlType, bool value)
		{
			// Writes 1 or 0 under the member name, which matches the getter's check.
			SetEvernoteKeyValue(controlType.ToString(), value ? 1 : 0);
		}

		/// <summary>
		/// Stores the enum name as text so that GetUpdaterUrlType can match it by name.
		/// </summary>
		public static void SetUpdaterUrlType(Evernote.Common.Constants.UpdaterUrlType type)
		{
            try
            {
                SetEvernoteKeyValue(KeyUpdaterUrlType, type.ToString());
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
		}

		public static Evernote.Common.Constants.UpdaterUrlType GetUpdaterUrlType()
		{
			// The default is the boxed enum, not a string, so a missing value makes the as-string
			// cast give null and the method returns Hourly. The name check then guards Enum.Parse,
			// as in WindowState.
			string type = GetEvernoteKeyValue(KeyUpdaterUrlType, Evernote.Common.Constants.UpdaterUrlType.Hourly) as string;
			if (string.IsNullOrEmpty(type))
			{
				return UpdaterUrlType.Hourly;
			}
			else
			{
				string[] types = Enum.GetNames(typeof(Evernote.Common.Constants.UpdaterUrlType));
				string t = types.FirstOrDefault(v => v.ToLower() == type.ToLower());
				if (!string.IsNullOrEmpty(t))
				{
					return (Evernote.Common.Constants.UpdaterUrlType)Enum.Parse(typeof(Evernote.Common.Constants.UpdaterUrlType), type, true);
				}
				else
				{
					return UpdaterUrlType.Hourly;
				}
			}
		}

        /// <summary>
        /// Held in memory only for the lifetime of the process; nothing here writes them to the
        /// registry.
        /// </summary>
        public static System.Drawing.Printing.PrinterSettings PrinterSettings { get; set; }
        public static System.Drawing.Printing.PageSettings PageSettings{ get; set; }
    }
}
