/*
 * Reacts to a focus event from a window's chrome by recording, on the focused note's editor,
 * whether focus last came from a chrome toolbar. Menu focus and focus from the editor's hosted
 * Chromium and ink controls return early. Toolbar focus sets IsPreviousFocusedChrome true, and
 * other focus in the given window sets it false. The event source, when it implements
 * IInOutFocusControl, is then marked active, and any exception is logged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.UI.Controls;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
namespace Evernote.UI.Utils
{
    class ChromeFocusHelper
    {
        public void ChromeGotFocus(object sender, RoutedEventArgs e, Window _control)
        {
            try
            {
                ChromeController controller = AppCommands.Instance.GetChromeController();
                
                // don't send the menu's focusing down to the editor
                if (e.OriginalSource is MenuItem && controller != null)
                    return;

                DependencyObject parentContainer = e.OriginalSource as DependencyObject;
                // A MenuItem ancestor stops handling even when no chrome controller exists, unlike
                // the direct MenuItem check above.
                MenuItem menuItem = VisualTreeUtils.GetParent<MenuItem>(parentContainer, false, true);
                // don't send the menu's focusing down to the editor
                if (menuItem != null)
                    return;

                // don't send gotfocus events for our editor WinForms hosts
                if (e.OriginalSource is ChromiumHwndHost || e.OriginalSource is InkHwndHost)
                    return;

                // The flag is set true only for a toolbar inside a StylableChromeControl; a
                // toolbar outside one changes nothing.
                ToolBar toolbar = VisualTreeUtils.GetParent<ToolBar>(parentContainer, false, true);

                if (toolbar != null)
                {
                    StylableChromeControl chromeParent = VisualTreeUtils.GetParent<StylableChromeControl>(toolbar);
                    if (chromeParent != null && controller != null)
                    {
                        NoteViewController noteController = NoteViewController.GetFocusedNoteController();
                        if (noteController != null)
                            noteController.CurrentNoteEditor.IsPreviousFocusedChrome = true;
                    }
                }
                else if (Window.GetWindow(e.OriginalSource as DependencyObject) == _control && controller != null)
                {
                    // Only focus within _control clears the flag, so focus in another window keeps
                    // the last value.
                    NoteViewController noteController = NoteViewController.GetFocusedNoteController();
                    if (noteController != null)
                        noteController.CurrentNoteEditor.IsPreviousFocusedChrome = false;
                }
                if (_control != null)
                {
                    // This reads e.Source, which can differ from the OriginalSource used by the
                    // checks above.
                    IInOutFocusControl ctl = e.Source as IInOutFocusControl;
                    if (ctl != null)
                        ctl.IsActive = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
