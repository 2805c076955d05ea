/*
 * Registers system-wide hot keys with Windows against one application window and keeps a record of
 * each registration so it can be found again and undone. RegisterKey checks that a window handle
 * is set and reuses an existing record for the same key and modifier combination. Otherwise it
 * builds a new id, asks user32 RegisterHotKey to register it, and stores a HotKeyInfo only when
 * Windows accepts it. MainWndHandle must therefore be set before registering. Incoming hot-key ids
 * can be mapped back through GetHotKeyInfo(int), and Dispose unregisters everything still
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Evernote.Common.Logging;

namespace Evernote.Core.Managers
{
    public class HotKeysManager : BaseManager
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vkCode);

        /// <summary>
        /// Handle of the application window. All hot keys will be bind to it
        /// </summary>
        public IntPtr MainWndHandle { get; set; }

        /// <summary>
        /// Records of successful registrations; additions and removals go through _sync.
        /// </summary>
        private readonly List<HotKeyInfo> _keys;
        /// <summary>
        /// Bumped before every new registration attempt, including ones Windows rejects, so an id
        /// is not handed out twice by this instance.
        /// </summary>
        private int _count;
        /// <summary>
        /// Static, so one lock object is shared by every HotKeysManager instance.
        /// </summary>
        private static readonly object _sync = new object();

        public HotKeysManager(Facade facade)
            : base(facade)
        {
            _keys = new List<HotKeyInfo>();
        }

        public bool RegisterKey(Key keyCode, HotkeyModifiers modifiers)
        {
            // A zero handle means no window is attached yet; the method logs and fails without
            // calling Windows.
            if (MainWndHandle == IntPtr.Zero)
            {
                Logger.Instance.Info(string.Format("Can not register the hot key {0}/{1}: Invalid window handle", keyCode, modifiers));
                return false;
            }

            HotKeyInfo hotKeyInfo = FindKeyInfo(keyCode, modifiers);
            // An already recorded combination returns true without registering again, so repeated
            // calls for the same key are harmless.
            if (hotKeyInfo == null)
            {
                // The id is the running count plus the handle's hash code. Example: a hash of 1000
                // gives 1001 for the first new key and 1002 for the second.
                int hotKeyID = ++_count + MainWndHandle.GetHashCode();
                bool result = RegisterKey(MainWndHandle, hotKeyID, keyCode, modifiers);
                if (result)
                {
                    lock (_sync)
                    {
                        // The record keeps the handle used at registration, so unregistering later
                        // targets the same window even if MainWndHandle has changed since.
                        _keys.Add(new HotKeyInfo(MainWndHandle, keyCode, modifiers, hotKeyID));
                    }
                }
                return result;
            }
            return true;
        }

        private HotKeyInfo FindKeyInfo(Key keyCode, HotkeyModifiers modifiers)
        {
            foreach (HotKeyInfo info in _keys)
            {
                if ((info.Key == keyCode) && (info.Modifiers == modifiers))
                    return info;
            }
            return null;
        }

        /// <summary>
        /// Converts the WPF Key to a virtual-key code with KeyInterop and passes the modifier flags
        /// as their integer value. On refusal it logs the Win32 last error, which SetLastError on
        /// the import makes available. Any exception is logged and reported as false.
        /// </summary>
        private static bool RegisterKey(IntPtr handle, int hotkeyID, Key keyCode, HotkeyModifiers modifiers)
        {
            try
            {
                if (!RegisterHotKey(handle, hotkeyID, (int) modifiers, KeyInterop.VirtualKeyFromKey(keyCode)))
                {
                    Logger.Instance.Info(string.Format("Can not register the hot key {0}/{1}: {2}", keyCode, modifiers, Marshal.GetLastWin32Error()));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ex.ToString());
                return false;
            }
            return true;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public void UnregisterKeys()
        {
            // Works from the front of the list; the private UnregisterKey removes each entry it is
            // given after the Win32 call, whatever that call returns.
            while (_keys.Count > 0)
            {
                UnregisterKey(_keys[0]);
            }
        }

        public bool UnregisterKey(Key key, HotkeyModifiers modifiers)
        {
            HotKeyInfo keyInfo = GetHotKeyInfo(key, modifiers);

            // An unknown combination gives false without calling Windows.
            return keyInfo != null && UnregisterKey(keyInfo);
        }

        private bool UnregisterKey(HotKeyInfo keyInfo)
        {
            try
            {
                // The record is dropped from the list whether or not Windows reports success; the
                // Win32 result is returned.
                var result = UnregisterHotKey(keyInfo.Handle, keyInfo.HotKeyID);
                lock (_sync)
                {
                    _keys.Remove(keyInfo);
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Instance.Info(ex.ToString());
                return false;
            }
        }

        private HotKeyInfo GetHotKeyInfo(Key key, HotkeyModifiers modifiers)
        {
            foreach (HotKeyInfo info in _keys)
            {
                if (key == info.Key && (modifiers == info.Modifiers))
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps an id received from Windows back to its record, or null when no recorded key has
        /// that id.
        /// </summary>
        public HotKeyInfo GetHotKeyInfo(int hotKeyID)
        {
            foreach (HotKeyInfo info in _keys)
            {
                if (hotKeyID == info.HotKeyID)
                {
                    return info;
                }
            }
            return null;
        }

        public override void Dispose()
        {
            // The base class's _disposed flag guards against a second run; keys are released
            // before the base dispose.
            if (!_disposed)
            {
                UnregisterKeys();
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Immutable description of one accepted registration: window handle, key, modifiers and the id
    /// given to Windows.
    /// </summary>
    public class HotKeyInfo
    {
        private readonly Key _key;
        private readonly HotkeyModifiers _modifiers;
        private readonly IntPtr _handle;
        private readonly int _hotKeyID;

        public Key Key
        {
            get { return _key; }
        }

        public HotkeyModifiers Modifiers
        {
            get { return _modifiers; }
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }

        public int HotKeyID
        {
            get { return _hotKeyID; }
        }

        public HotKeyInfo(IntPtr handle, Key key, HotkeyModifiers modifiers, int hotKeyID)
        {
            _key = key;
            _handle = handle;
            _hotKeyID = hotKeyID;
            _modifiers = modifiers;
        }
    }
}
