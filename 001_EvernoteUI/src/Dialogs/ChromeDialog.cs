/*
 * Variant of CustomDialog whose only change keeps its window off the taskbar.
 */
using System.Windows;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
    public class ChromeDialog : CustomDialog
    {
        public ChromeDialog()
        {
            ShowInTaskbar = false;
        }
    }
}
