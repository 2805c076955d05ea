using System;
using System.Runtime.InteropServices;

namespace Evernote.UI.Entities
{
    /// <summary>
    /// The browser's own record of a drop, as the native engine hands it to the drop callback
    /// (ChromeDropDelegate): a pointer, valid only during that call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WebDropDataAdapter
    {
        private readonly IntPtr _handle;
    }
}
