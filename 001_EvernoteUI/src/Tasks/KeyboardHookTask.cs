/*
 * Handles a pressed hotkey by comparing its key and modifiers with the configured binding of every
 * hotkey action, and runs each action that matches. Capture actions go straight to the facade's
 * screen or clipboard capture managers. Note and search actions first show the main form and then
 * issue an app command. The task always returns null; its whole effect is the triggered action.
 */
using Evernote.Common.Logging;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;
using System;
using System.Windows.Input;

namespace Evernote.UI.Tasks
{
    /// <summary>
    /// The KeyboardHookTask is used for default keyboard shortcuts (these are usually
    /// global shortcuts - can be used when Evernote is not the active application:
    /// Print to Evernote, Capture the screen, create a note, find in evernote).
    /// </summary>
    public class KeyboardHookTask : Task
    {
        private readonly Key _key;
        private readonly HotkeyModifiers _modifiers;

        public KeyboardHookTask(Key key, HotkeyModifiers modifiers)
        {
            _key = key;
            _modifiers = modifiers;
        }

        protected override object ExecuteInternal()
        {
            // The loop checks every action instead of stopping at the first match, so if two
            // actions share one binding, both run.
            foreach (HotkeyActions action in Enum.GetValues(typeof(HotkeyActions)))
            {
                var actionInfo = ApplicationContext.GetHotkeyInfo(action);
                // Key and modifiers must both be equal; for example, the same key with an extra
                // modifier matches nothing. Actions without a case in the switch below match but
                // do nothing.
                if (_key == actionInfo.Key && _modifiers == actionInfo.Modifiers)
                {
                    // Exec action
                    switch (action)
                    {
                        case HotkeyActions.CopySelection:
                            CaptureClipboard();
                            break;
                        case HotkeyActions.CaptureScreen:
                            StartScreenCapture();
                            break;
                        case HotkeyActions.NewNote:
                            OpenAppAndCreateNewNote();
                            break;
                        case HotkeyActions.PasteClipboard:
                            OpenAppAndPasteClipboard();
                            break;
                        case HotkeyActions.FindInEvernote:
                            FindInEvernote();
                            break;
                    }
                }
            }

            // No result is produced; callers get null whether or not any action ran.
            return null;
        }

        /// <summary>
        /// Shows the main form first, then logs and creates the note.
        /// </summary>
        private static void OpenAppAndCreateNewNote()
        {
            ApplicationController.Instance.ShowForm();
            Logger.Instance.Info("<---CREATING NEW NOTE Creator - KeyboardHookTask;");
            AppCommands.Instance.CreateNewNote();
        }

        /// <summary>
        /// Clears the current search before focusing the search box, so the box does not start with
        /// the previous query.
        /// </summary>
        private static void FindInEvernote()
        {
            ApplicationController.Instance.ShowForm();
            AppCommands.Instance.ResetSearch();
            AppCommands.Instance.SelectSearchBox();
        }

        /// <summary>
        /// Shows the main form, then pastes the clipboard as a new note.
        /// </summary>
        private static void OpenAppAndPasteClipboard()
        {
            ApplicationController.Instance.ShowForm();
            AppCommands.Instance.PasteClipboardAsNote();
        }

        /// <summary>
        /// Unlike the note and search commands, the capture actions do not show the main form
        /// first.
        /// </summary>
        private static void StartScreenCapture()
        {
            Facade facade = ApplicationController.Instance.Facade;
            facade.ScreenCaptureManager.StartScreenCapture();
        }

        private static void CaptureClipboard()
        {
            Logger.Instance.Info("call clipboard capture");
            Facade facade = ApplicationController.Instance.Facade;
            facade.ClipboardCaptureManager.CaptureClipboard();
        }
    }
}
