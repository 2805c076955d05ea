/*
 * Wraps the native sync service, which is created with a URL, client name, customerKey,
 * customerSecret and client language and then used to authenticate, refresh, read or expire the
 * auth token and to set client properties. Error handling differs by method. Authenticate raises
 * an exception only when the result is UnknownError, and RefreshAuth raises on any native error.
 * GetAuthToken and ExpireAuthToken log exceptions and return normally, with GetAuthToken returning
 * null. SetClientProperty reports nothing.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Logging;
using Evernote.Core.Base;
using Evernote.Core.Exceptions;


namespace Evernote.Core.NativeObjects
{
    public class SyncService : NativeObject
    {
        #region dll native methods
        [DllImport("Evernote.NativeCore.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SyncServiceCreate(IntPtr enBase,
            [MarshalAs(UnmanagedType.LPWStr)] string url,
            [MarshalAs(UnmanagedType.LPWStr)] string clientName,
            [MarshalAs(UnmanagedType.LPWStr)] string customerKey,
            [MarshalAs(UnmanagedType.LPWStr)] string customerSecret,
            [MarshalAs(UnmanagedType.LPWStr)] string clientLanguage);

        [DllImport("Evernote.NativeCore.dll"), Destructor]
        private static extern void SyncServiceDelete(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", CharSet = CharSet.Unicode)]
        private static extern AuthResult SyncServiceAuthenticate(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string userName,
            [MarshalAs(UnmanagedType.LPWStr)] string password, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern bool SyncRefreshAuth(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SyncServiceGetAuthToken(IntPtr instance, out IntPtr authToken, out ENError error);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SyncServiceExpireAuthToken(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll", CharSet = CharSet.Unicode)]
        private static extern void SyncServiceSetClientProperty(IntPtr instance, 
            [MarshalAs(UnmanagedType.LPWStr)] string name, 
            [MarshalAs(UnmanagedType.LPWStr)] string value);
        #endregion

        #region ctr
        public SyncService(ENBase enBase, string url, string clientName, string customerKey, string customerSecret, string clientLanguage)
        {
            // All five strings are marshalled as wide strings, together with the ENBase handle.
            _nativeInstance = SyncServiceCreate(enBase, url, clientName, customerKey, customerSecret, clientLanguage);
        }
        #endregion

        #region methods

        public AuthResult Authenticate(string login, string password)
        {
            ENError error;
            AuthResult res = SyncServiceAuthenticate(this, login, password, out error);
            // Other AuthResult values are returned without a check, so callers must inspect the
            // result; the error is consulted only for UnknownError, and its message includes the
            // result code.
            if (res == AuthResult.UnknownError)
            {
                ExceptionManager.ThrowException(error, String.Format("Result Code: {0}", res));
            }
            return res;
        }

        public bool RefreshAuth()
        {
            ENError error;
            bool res = SyncRefreshAuth(this, out error);
            ExceptionManager.ThrowException(error, false);
            return res;
        }

        public String GetAuthToken()
        {
            try
            {
                IntPtr pAuthToken;
                ENError error;
                SyncServiceGetAuthToken(this, out pAuthToken, out error);
                ExceptionManager.ThrowException(error, false);
                // Converts the BSTR to a string and frees it, so pAuthToken must not be used after
                // this.
                return pAuthToken.ToStringUniFromBstr();
            }
            catch (Exception ex)
            {
                // Any exception, including one raised by the error check, is logged and turns into
                // a null return, so null means the token could not be read.
                Logger.Instance.Error(ex);
            }
            return null;
        }
        
        public void ExpireAuthToken()
        {
            try
            {
                ENError error;
                SyncServiceExpireAuthToken(this, out error);
                ExceptionManager.ThrowException(error);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers cannot tell whether the
                // token was expired.
                Logger.Instance.Error(ex);
            }
        }

        public void SetClientProperty(string name, string value)
        {
            // The native call returns nothing and has no error out parameter, so a failure is not
            // visible here.
            SyncServiceSetClientProperty(this, name, value);
        }

        #endregion
    }
}
