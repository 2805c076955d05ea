/*
 * Deletion callback passing node name and tag data as pointers with lengths.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public delegate void OnElementDeleted(IntPtr nodeName, int length, IntPtr tagData, int tagDataLength);
}
