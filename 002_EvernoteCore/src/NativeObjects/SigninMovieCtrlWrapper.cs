/*
 * Wraps a native movie-player control that is created inside a given parent window and driven
 * through one native call per method. The constructor creates the control and immediately runs
 * RunMessageLoop on it. Every other member forwards its arguments, with the instance converted to
 * its native handle. Play state reaches managed code in two ways: it is polled through
 * GetPlayState, or native code pushes it as a string through the OnMovieStateChange delegate
 * registered with SetDelegates.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
using System.Windows.Threading;

namespace Evernote.Core.NativeObjects
{
    public class SigninMovieCtrlWrapper : NativeObject
    {
        /// <summary>
        /// Native code calls this with the new state as a wide string.
        /// </summary>
        public delegate void OnMovieStateChange([MarshalAs(UnmanagedType.LPWStr)] string state);

        private Dispatcher _dispatcher;

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr SigninMovieCtrl_Create(IntPtr hwndParent);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr SigninMovieCtrl_GetWindow(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll"), Destructor]
        private static extern void SigninMovieCtrl_Destroy(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        public static extern void SigninMovieCtrl_SetDelegates(IntPtr instance,
            OnMovieStateChange onMovieStateChange);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SigninMovieCtrl_RunMessageLoop(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SigninMovieCtrl_Resize(IntPtr instance, int width, int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SigninMovieCtrl_ResizeToParent(IntPtr instance);

        /// <summary>
        /// MarshalAs I1 reads a one-byte native bool; without it the return value would be
        /// marshalled as a four-byte BOOL.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_PlayOrPause(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_RePlay(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_Play(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_Stop(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_MuteOrUnmute(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_OpenURL(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_FullScreen(IntPtr instance, bool value);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_Enabled(IntPtr instance, bool value);


        /// <summary>
        /// width and height are passed by reference so native code can write the image size back
        /// into the caller's variables.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool SigninMovieCtrl_GetImageSize(IntPtr instance, ref int width, ref int height);


        /// <summary>
        /// The integer values must match what SigninMovieCtrl_GetPlayState returns, because that
        /// value is cast without any check.
        /// </summary>
        public enum WMPPlayState
        {
            wmppsUndefined = 0,
            wmppsStopped = 1,
            wmppsPaused = 2,
            wmppsPlaying = 3,
            wmppsScanForward = 4,
            wmppsScanReverse = 5,
            wmppsBuffering = 6,
            wmppsWaiting = 7,
            wmppsMediaEnded = 8,
            wmppsTransitioning = 9,
            wmppsReady = 10,
            wmppsReconnecting = 11,
            wmppsLast = 12,
        }


        [DllImport("Evernote.NativeCore.dll")]
        private static extern int SigninMovieCtrl_GetPlayState(IntPtr instance);


        public WMPPlayState GetPlayState
        {
            get
            {
                // The cast does not validate, so a native value outside 0 to 12 becomes an unnamed
                // WMPPlayState instead of an error.
                int state = SigninMovieCtrl_GetPlayState(this);
                return (WMPPlayState)state;
            }
        }

        public SigninMovieCtrlWrapper(IntPtr hwndParent, Dispatcher dispatcher)
        {
            // The pointer returned for hwndParent becomes the handle that every later call passes.
            _nativeInstance = SigninMovieCtrl_Create(hwndParent);
            _dispatcher = dispatcher;
            // Runs the native message loop right after creation, before any delegates are set.
            RunMessageLoop();
        }

        public IntPtr GetSigninMovieWindow()
        {
            return SigninMovieCtrl_GetWindow(this);
        }

        /// <summary>
        /// The wrapper keeps no reference to onMovieStateChange, so the caller must keep the
        /// delegate reachable while native code may call it; otherwise the garbage collector can
        /// collect it.
        /// </summary>
        public void SetDelegates(OnMovieStateChange onMovieStateChange)
        {
            SigninMovieCtrl_SetDelegates(this, onMovieStateChange);
        }

        /// <summary>
        /// Enabled and FullScreen discard the native bool result, while the play methods below
        /// return it to the caller.
        /// </summary>
        public void Enabled(bool value)
        {
            SigninMovieCtrl_Enabled(this, value);
        }

        public void FullScreen(bool value)
        {
            SigninMovieCtrl_FullScreen(this, value);
        }

        public void RunMessageLoop()
        {
            SigninMovieCtrl_RunMessageLoop(this);
        }
        public void Resize(int width, int height)
        {
            SigninMovieCtrl_Resize(this, width, height);
        }
        public void ResizeToParent()
        {
            SigninMovieCtrl_ResizeToParent(this);
        }
        public bool PlayOrPause()
        {
            return SigninMovieCtrl_PlayOrPause(this);
        }
        public bool RePlay()
        {
            return SigninMovieCtrl_RePlay(this);
        }
        public bool Play()
        {
            return SigninMovieCtrl_Play(this);
        }

        public bool Stop()
        {
            return SigninMovieCtrl_Stop(this);
        }

        public bool MuteOrUnmute()
        {
            return SigninMovieCtrl_MuteOrUnmute(this);
        }

        /// <summary>
        /// The url is marshalled as a wide string for the native control to open.
        /// </summary>
        public bool OpenUrl(string url)
        {
            return SigninMovieCtrl_OpenURL(this, url);
        }
        /// <summary>
        /// Passes the caller's width and height through by reference and returns the native success
        /// flag.
        /// </summary>
        public bool GetImageSize(ref int width, ref int height)
        {
            return SigninMovieCtrl_GetImageSize(this,ref width, ref height);
        }
    }
}
