/*
 * Pointer-and-length variant of OnGetNewFontSize; newValue comes back marshaled as an LPWStr
 * string.
 */
using System;
using System.Runtime.InteropServices;

namespace Evernote.UI.UIControllers
{
    public delegate void OnGetNewFontSizeInternal(IntPtr oldValue, int oldValueLength, [MarshalAs(UnmanagedType.LPWStr)]out string newValue, int dir);
}
