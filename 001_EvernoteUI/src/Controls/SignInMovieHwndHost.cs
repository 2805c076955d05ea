/*
 * Hosts a native sign-in movie control in WPF. When the host window is built, a
 * SigninMovieCtrlWrapper is created under the parent handle, and the window it reports becomes the
 * hosted window. When the host window is destroyed, that wrapper is disposed.
 */
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
namespace Evernote.UI.Controls
{
    public class SignInMovieHwndHost : HwndHost
    {
        public SigninMovieCtrlWrapper SignInMovie { get; protected set; }
        public SignInMovieHwndHost()
        {
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            Logger.Instance.Info(string.Format("Creating SigninMovieCtrlWrapper parent:{0}", hwndParent.Handle));
            // The wrapper is given the parent handle and the dispatcher; its movie window handle,
            // not a window created here, is returned to HwndHost.
            SignInMovie = new SigninMovieCtrlWrapper(hwndParent.Handle, Dispatcher);
            Logger.Instance.Info("SigninMovieCtrlWrapper Created");
            return new HandleRef(null, SignInMovie.GetSigninMovieWindow());
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            Logger.Instance.Info("Destroying SigninMovieCtrlWrapper");
            // SignInMovie is set only in BuildWindowCore, so destruction relies on that method
            // having run.
            SignInMovie.Dispose();
            Logger.Instance.Info("SigninMovieCtrlWrapper Destroyed");
        }
    }
}
