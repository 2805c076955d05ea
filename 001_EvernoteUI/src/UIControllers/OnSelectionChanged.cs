/*
 * Selection change callback carrying the selection style as a raw pointer.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public delegate void OnSelectionChanged(IntPtr selectionStyle);
}
