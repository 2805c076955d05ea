/*
 * Navigation callback with pointer strings, click position and element size; url can be replaced
 * by reference.
 */
using System;

namespace Evernote.UI.UIControllers
{
    public delegate void NavigationEventHandler(IntPtr nodeName, ref IntPtr url, int clickCount, int mouseX, int mouseY, int elementWidth, int elementHeight, IntPtr element);
}
