using System;
using System.Windows.Forms;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// A simple implementation of IWin32Window.  You can new it up, set the Handle property, and pass it to any
    /// calls that require an IWin32Window.  This is important for modal dialogs in a HwndSource world - this is how you get
    /// a dialog modal to your window.
    /// </summary>
    public class NativeHWndSource : IWin32Window
    {
        /// <summary>
        /// Handle to the relevant native HWND.
        /// </summary>
        public IntPtr Handle { get; set; }
    }
}
