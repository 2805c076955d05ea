/*
 * Pointer-based request callback; headers pointer is by ref, request type a plain int, and the
 * bool returns as one byte.
 */
using System;

namespace Evernote.UI.UIControllers
{
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public delegate bool InterseptRequest(IntPtr url, IntPtr method, ref IntPtr headers, int resourceRequestType);
}
