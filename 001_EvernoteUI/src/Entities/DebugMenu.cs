/*
 * Reads debug settings from a DEBUG subkey under the application's registry path in
 * HKEY_CURRENT_USER. The static constructor first probes registry access and caches the outcome,
 * then sets Enabled only when the Enabled value is the string "1". When access was found denied,
 * OpenRegistry returns null and every lookup falls back to its default.
 */
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using System;
using System.Security;

namespace Evernote.UI.Entities
{
    public class DebugMenu
    {
        public const string DebugMenuName = "[DEBUG]";

        public const string TestEmbeddedBrowserMenuName = "Embedded browser";

        public const string EnabledKey = "Enabled";
        public const string EmbeddedBrowserUrlKey = "EmbeddedBrowserUrl";


        static DebugMenu()
        {
            VerifyCanUseRegistry();
            Enabled = (string)GetKeyValue(EnabledKey, "0") == "1";
        }

        private static bool? _canUseRegistry;
        /// <summary>
        /// The first call sets the cache to true before trying to open the key. Only a
        /// SecurityException turns it false; other errors are logged and leave it true. Later calls
        /// return the cached result.
        /// </summary>
        public static bool VerifyCanUseRegistry()
        {
            if (_canUseRegistry == null)
            {
                _canUseRegistry = true;
                try
                {
                    OpenRegistry();
                }
                catch (SecurityException)
                {
                    _canUseRegistry = false;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error(ex);
                }
            }
            return _canUseRegistry.Value;
        }

        public static bool Enabled { get; set; }

        public static string GetEmbeddedBrowserUrl
        {
            get { return (GetKeyValue(EmbeddedBrowserUrlKey, null) as string); }
        }

        private static object GetKeyValue(string subkey, object def)
        {
            var s = OpenRegistry();
            if (s == null)
            {
                return def;
            }
            return s.GetValue(subkey, def);
        }

        private static Microsoft.Win32.RegistryKey OpenRegistry()
        {
            if ((_canUseRegistry ?? true) == false)
            {
                return null;
            }
            var r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ApplicationContext.RegistryPath);
            // Null when either the application key or its DEBUG subkey is missing. The subkey is
            // opened read-only.
            return (r == null) ? null : r.OpenSubKey("DEBUG", false);
        }
    }
}
