/*
 * Key-down callback giving a key code and modifier flags, each bool marshaled as a single byte.
 */
namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// value is the only by-ref flag, so it is the one result the handler can change for the
    /// caller.
    /// </summary>
    public delegate void OnKeydownHandler(int keyCode, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool ctrlKey,
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool shiftKey,
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool altKey,
      [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] ref bool value);
}
