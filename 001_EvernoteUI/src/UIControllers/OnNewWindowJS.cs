/*
 * New-window callback taking url and cookie pointers, returning a one-byte bool.
 */
using System;

namespace Evernote.UI.UIControllers
{
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public delegate bool OnNewWindowJS(IntPtr url, IntPtr cookie);
}
