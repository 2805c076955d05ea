/*
 * Maps keyboard shortcuts to actions from AppCommands, where each shortcut is a key plus an exact
 * modifier set. There are two ways a key reaches an action. The constructor fills a shared table
 * with editor shortcuts. InitMainFormInputBindings later registers app-wide shortcuts as
 * main-window input and command bindings, and also adds each one to that table if its combination
 * is still free. Editor keys are resolved through ChromeInkKeydown and HasChromeInkCommand, which
 * look up the table and gate on SupportInk and SupportChrome. Main-window bindings gate on
 * SupportApp and on an active exit message, and since editor entries go in first, they win any
 * combination both lists define.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Every caller goes through Instance, so the editor path and the main-window registration
    /// share one shortcut table.
    /// </summary>
    public class ShortcutController 
    {

        #region variables & properties
        /// <summary>
        /// Created on the first read of Instance. The constructor therefore runs at that moment,
        /// which calls AppCommands.Instance and fills the editor table.
        /// </summary>
        private static ShortcutController _instance;
        /// <summary>
        /// Supplies every action delegate. Method groups are bound when the table is filled, so
        /// each entry keeps pointing at this one AppCommands object.
        /// </summary>
        private readonly AppCommands _commands;
        /// <summary>
        /// The lookup table for the editor path. Keys compare on the key and the whole modifier
        /// set, so Ctrl+B and Ctrl+Shift+B are separate entries. It holds the editor shortcuts from
        /// construction plus any app-wide shortcut whose combination was still free.
        /// </summary>
        private readonly Dictionary<KeyValuePair<Key, ModifierKeys>, ShortCutAction> _noteEditorShortcutHandlers;
        /// <summary>
        /// Owner type for each RoutedCommand built in CreateInputCommand. It is set from the main
        /// window's runtime type at the start of InitMainFormInputBindings and stays null until
        /// then.
        /// </summary>
        private Type _ownerType;

        private ShortcutController()
        {
            _commands = AppCommands.Instance;
            _noteEditorShortcutHandlers = new Dictionary<KeyValuePair<Key, ModifierKeys>, ShortCutAction>();
            // The table is complete before Instance returns. A repeated key pair in
            // InitNoteEditorShortcuts would make Dictionary.Add throw and the constructor fail.
            InitNoteEditorShortcuts();
        }

        #region public properties
        public Dictionary<KeyValuePair<Key, ModifierKeys>, ShortCutAction> RegisteredShortcuts
        {
            // Returns the live table, not a copy. Entries a caller adds or removes change what
            // ChromeInkKeydown and HasChromeInkCommand find.
            get { return _noteEditorShortcutHandlers; }
        }

        public static ShortcutController Instance
        {
            get
            {
                // The first read builds the instance, and every later read returns that same
                // object.
                if (_instance == null)
                {
                    _instance = new ShortcutController();
                }
                return _instance;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Registers the editor shortcuts. Flags that are left unset keep the ShortCutAction
        /// default of true. Entries with SupportInk = false run on the editor path only when
        /// ChromeInkKeydown is called with chrome set to true. Every key and modifier pair here is
        /// distinct; repeating one would throw ArgumentException.
        /// </summary>
        private void InitNoteEditorShortcuts()
        {
            // No flags are set, so Escape runs ResetEditorFocus whether chrome is true or false.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Escape, ModifierKeys.None),
                new ShortCutAction
                    {
                        Action = _commands.ResetEditorFocus,
                    });

            // Ctrl+T belongs to the editor, while Ctrl+Shift+T and Ctrl+Alt+T are app-wide. The
            // lookup matches the whole modifier set, so these three do not collide.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.T, ModifierKeys.Control),
                 new ShortCutAction
                 {
                     Action = _commands.MakeStrikeThrough,
                     SupportInk = false
                 });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.B, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.MakeBold,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.I, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.MakeItalic,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.U, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.MakeUnderlined,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.D, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.ShowFontDialog,
                                                SupportInk = false
                                            });

            // Ctrl+Shift+B is a different key from Ctrl+B above, so bold and bulleted list
            // coexist.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.B, ModifierKeys.Control | ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.BulletedList,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.O, ModifierKeys.Control | ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.OrderedList,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.L, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.AlignLeft,
                                                SupportInk = false,
                                                SupportApp = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.R, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.AlignRight,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.E, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.Center,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.J, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.Justify,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.K, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.ShowEditHyperlinkDialog,
                                                SupportInk = false
                                            });

            // Only the Ctrl+Shift form of F9 lives here. Plain F9 is registered app-wide for sync,
            // and the two are separate table keys.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.F9, ModifierKeys.Control | ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.RemoveHyperlink,
                                                SupportInk = false
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.C, ModifierKeys.Control | ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.ShowTodoDialog,
                                                SupportInk = false
                                            });

            // Save keeps all defaults, so it runs in both the ink and the chrome case.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.S, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.SaveNote
                                            });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.M, ModifierKeys.Control),
                                            new ShortCutAction
                                            {
                                                Action = _commands.IncreaseIndent,
                                                SupportInk = false
                                            });

            // Ctrl+Shift+M is a separate key from Ctrl+M, so both indent directions have their own
            // entry.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.M, ModifierKeys.Control | ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.DecreaseIndent,
                                                SupportInk = false
                                            });


            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Oem1, ModifierKeys.Control),
                    new ShortCutAction
                    {
                        Action = _commands.InsertCurrentDateTime,
                        SupportInk = false
                    });


            // Both Ctrl+Oem1 and Alt+Shift+D map to InsertCurrentDateTime. The table maps keys, so
            // one action may appear under several pairs.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.D, ModifierKeys.Alt | ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.InsertCurrentDateTime,
                                                SupportInk = false
                                            });

            // Shift+Tab is also bound app-wide to OnFocusNoteTextBox. This entry is added first,
            // so CreateAppWideKeyCommand leaves it in place and the editor path keeps running
            // RemoveTabIndentOrFocus.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Tab, ModifierKeys.Shift),
                                            new ShortCutAction
                                            {
                                                Action = _commands.RemoveTabIndentOrFocus,
                                                SupportApp = false
                                            });

            // Ctrl+Return is also an app-wide shortcut for OpenNotes. This entry stays in the
            // table, so the editor path runs OpenLinkOrEncryption, while the main-window binding
            // runs OpenNotes.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Return, ModifierKeys.Control),
                                                new ShortCutAction
                                                {
                                                    Action = _commands.OpenLinkOrEncryption,
                                                    SupportInk = false
                                                });
            // Ctrl+Space, like most formatting entries, runs only when ChromeInkKeydown is called
            // with chrome true.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Space, ModifierKeys.Control),
                                                new ShortCutAction
                                                {
                                                    Action = _commands.ResetTextStyle,
                                                    SupportInk = false
                                                });

            // Ctrl+Backspace and Ctrl+Delete are separate from plain Backspace below because the
            // modifier sets differ.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Back, ModifierKeys.Control),
                                                new ShortCutAction
                                                {
                                                    Action = _commands.DeleteWordLeft,
                                                    SupportInk = false
                                                });
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Delete, ModifierKeys.Control),
                                                new ShortCutAction
                                                {
                                                    Action = _commands.DeleteWordRight,
                                                    SupportInk = false
                                                });


            // Plain Tab and Backspace are captured as well. With chrome false, ChromeInkKeydown
            // still returns true for them even though SupportInk false means no action runs.
            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Tab, ModifierKeys.None),
                                                new ShortCutAction
                                                {
                                                    Action = _commands.InsertTab,
                                                    SupportInk = false
                                                });

            _noteEditorShortcutHandlers.Add(new KeyValuePair<Key, ModifierKeys>(Key.Back, ModifierKeys.None),
                                                new ShortCutAction
                                                {
                                                    Action = _commands.BackwardDelete,
                                                    SupportInk = false
                                                });
        }



        /// <summary>
        /// Registers one app-wide shortcut in two places. The main-window binding always gets this
        /// handler, but the editor table gets it only when the pair is not already there. Example:
        /// Ctrl+Return already maps to OpenLinkOrEncryption, so the window binding runs OpenNotes
        /// while the table keeps OpenLinkOrEncryption.
        /// </summary>
        private void CreateAppWideKeyCommand(string name, Key key, ModifierKeys mods, ShortCutAction handler)
        {
            // Depends on InitMainFormInputBindings having set _ownerType and on
            // Application.Current.MainWindow being available.
            CreateInputCommand(name, key, mods, handler);
            var kmp = new KeyValuePair<Key, ModifierKeys>(key, mods);

            // Keeps the first registration. Without this check, Add would throw on a pair like
            // Shift+Tab, and the catch in InitMainFormInputBindings would skip every later
            // registration.
            if (!_noteEditorShortcutHandlers.ContainsKey(kmp))
            {
                _noteEditorShortcutHandlers.Add(kmp, handler);
            }
        }

        /// <summary>
        /// Call this after Application.Current.MainWindow exists. If the window is null, the first
        /// line throws, the error is logged and nothing is registered. Each call adds new input and
        /// command bindings, so a second call binds every gesture twice, while the table is
        /// unchanged because of the ContainsKey check.
        /// </summary>
        public void InitMainFormInputBindings()
        {
            try
            {
                // Must be set before the first CreateAppWideKeyCommand call, because each
                // RoutedCommand takes it as its owner type.
                _ownerType = Application.Current.MainWindow.GetType();

                // Ctrl+Shift+E is not in the editor list (only Ctrl+E is), so this entry is also
                // added to the table with all flags at their defaults.
                CreateAppWideKeyCommand("EmailNotes", Key.E, ModifierKeys.Control | ModifierKeys.Shift,
                                            new ShortCutAction()
                                            {
                                                Action = _commands.EmailNotes,
                                            });

                // Because Ctrl+Return is already in the editor table, these cleared flags are
                // never stored there. The main-window delegate reads only SupportApp, which stays
                // true, so OpenNotes runs from the window binding.
                CreateAppWideKeyCommand("OpenNotes", Key.Return, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.OpenNotes,
                                            SupportChrome = false,
                                            SupportInk = false
                                        });

                // Alt+Shift+Return is a different pair from Ctrl+Return, so it enters the table
                // too and runs on the editor path in both cases.
                CreateAppWideKeyCommand("OpenNotesMaximized", Key.Return, ModifierKeys.Alt | ModifierKeys.Shift,
                                        new ShortCutAction
                                        {
                                            Action = _commands.OpenNotesMaximized,
                                        });

                CreateAppWideKeyCommand("Help", Key.F1, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.Help,
                                        });

                // Ctrl+G and Ctrl+Shift+G become two separate bindings and two table keys, one for
                // each search direction.
                CreateAppWideKeyCommand("FindNextBySearch", Key.G, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.FindNextBySearch
                                        });

                CreateAppWideKeyCommand("FindPrevBySearch", Key.G, ModifierKeys.Control | ModifierKeys.Shift,
                                        new ShortCutAction
                                        {
                                            Action = _commands.FindPrevBySearch
                                        });

                CreateAppWideKeyCommand("EditNoteTitle", Key.F2, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.EditNoteTitle
                                        });

                CreateAppWideKeyCommand("AddNewTag", Key.F3, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.AddNewTag
                                        });

                // Alt+F4 goes through ToTray in this class rather than directly to AppCommands.
                // That way a focused note in its own window can be closed instead of the app going
                // to tray.
                CreateAppWideKeyCommand("ToTray", Key.F4, ModifierKeys.Alt,
                                        new ShortCutAction
                                        {
                                            Action = ToTray
                                        });

                CreateAppWideKeyCommand("Exit", Key.F4, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = AppExit
                                        });

                CreateAppWideKeyCommand("SelectSearchField", Key.F6, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.SelectSearchBox
                                        });

                // Ctrl+Q repeats the command name used for Ctrl+F4. Names need not be unique
                // because each call builds its own RoutedCommand and bindings.
                CreateAppWideKeyCommand("Exit", Key.Q, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = AppExit
                                        });

                CreateAppWideKeyCommand("SelectSearchBox", Key.F, ModifierKeys.Alt | ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.SelectSearchBox
                                        });

                CreateAppWideKeyCommand("StartSpellChecking", Key.F7, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.StartSpellCheck
                                        });

                CreateAppWideKeyCommand("ToggleNoteHeaders", Key.F8, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.ToggleNoteHeaders
                                        });

                CreateAppWideKeyCommand("StartSync", Key.F9, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.Sync
                                        });

                CreateAppWideKeyCommand("ToggleLeftPanel", Key.F10, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.ToggleNoteList
                                        });

                // The name repeats the F10 entry, but this gesture gets its own command and runs
                // ToggleNoteView, not ToggleNoteList.
                CreateAppWideKeyCommand("ToggleLeftPanel", Key.F10, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.ToggleNoteView
                                        });


                CreateAppWideKeyCommand("ToggleSidePanel", Key.F11, ModifierKeys.None,
                                        new ShortCutAction
                                        {
                                            Action = _commands.ToggleSidePanel,
                                        });

                // Shift+Tab is already in the editor table, so this handler runs only through the
                // main-window binding.
                CreateAppWideKeyCommand("FocusNoteTitle", Key.Tab, ModifierKeys.Shift,
                                        new ShortCutAction
                                        {
                                            Action = _commands.OnFocusNoteTextBox
                                        });

                CreateAppWideKeyCommand("CreateNote", Key.N, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.CreateNewNote
                                        });

                CreateAppWideKeyCommand("ResetSearch", Key.A, ModifierKeys.Control | ModifierKeys.Shift,
                                        new ShortCutAction
                                        {
                                            Action = _commands.ResetSearch
                                        });

                CreateAppWideKeyCommand("CreateTag", Key.T, ModifierKeys.Control | ModifierKeys.Shift,
                                        new ShortCutAction
                                        {
                                            Action = _commands.CreateNewTag
                                        });


                CreateAppWideKeyCommand("AssignTags", Key.T, ModifierKeys.Alt | ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.AssignTags
                                        });

                // Ctrl+F is new to the table, so with SupportInk false the editor path runs
                // FindWithinNote only when chrome is true.
                CreateAppWideKeyCommand("FindWithinNote", Key.F, ModifierKeys.Control,
                                        new ShortCutAction
                                        {
                                            Action = _commands.FindWithinNote,
                                            SupportInk = false
                                        });

                // Ctrl+Shift+X is likewise added to the table, and it runs on the editor path only
                // in the chrome case.
                CreateAppWideKeyCommand("EncryptSelectedText", Key.X, ModifierKeys.Control | ModifierKeys.Shift,
                                     new ShortCutAction
                                     {
                                         Action = _commands.EncryptSelection,
                                         SupportInk = false
                                     });

                // Ctrl+A and Ctrl+V are not in the editor list, so these entries enter the table.
                // All their flags are true (Paste sets SupportInk to its default value), so they
                // run in both editor cases.
                CreateAppWideKeyCommand("SelectAll", Key.A, ModifierKeys.Control,
                                     new ShortCutAction
                                     {
                                         Action = _commands.SelectAll
                                     });

                CreateAppWideKeyCommand("PasteAsPlainText", Key.V, ModifierKeys.Control | ModifierKeys.Shift,
                                    new ShortCutAction
                                    {
                                        Action = _commands.PasteAsPlainText,
                                        SupportInk = false
                                    });

                CreateAppWideKeyCommand("Paste", Key.V, ModifierKeys.Control,
                                    new ShortCutAction
                                    {
                                        Action = _commands.Paste,
                                        SupportInk = true
                                    });

                // Each font-size change gets two gestures: Ctrl with Oem4 or Oem6, and Ctrl+Shift
                // with comma or period. All four pairs are new to the table.
                CreateAppWideKeyCommand("DecreaseFontSize", Key.Oem4, ModifierKeys.Control,
                                    new ShortCutAction
                                    {
                                        Action = _commands.DecreaseFontSize,
                                        SupportInk = false
                                    });

                CreateAppWideKeyCommand("IncreaseFontSize", Key.Oem6, ModifierKeys.Control,
                                    new ShortCutAction
                                    {
                                        Action = _commands.IncreaseFontSize,
                                        SupportInk = false
                                    });

                CreateAppWideKeyCommand("DecreaseFontSize", Key.OemComma, ModifierKeys.Control | ModifierKeys.Shift,
                                     new ShortCutAction
                                     {
                                         Action = _commands.DecreaseFontSize,
                                         SupportInk = false
                                     });

                CreateAppWideKeyCommand("IncreaseFontSize", Key.OemPeriod, ModifierKeys.Control | ModifierKeys.Shift,
                                    new ShortCutAction
                                    {
                                        Action = _commands.IncreaseFontSize,
                                        SupportInk = false
                                    });

                // WPF's built-in command texts serve only as RoutedCommand names here. The work is
                // done by the AppCommands actions.
                CreateAppWideKeyCommand(ApplicationCommands.Print.Text, Key.P, ModifierKeys.Control,
                                    new ShortCutAction
                                    {
                                        Action = _commands.PrintSelectedNotes
                                    });

                CreateAppWideKeyCommand(ApplicationCommands.PrintPreview.Text, Key.F2, ModifierKeys.Control,
                                    new ShortCutAction
                                    {
                                        Action = _commands.ShowPrintPreviewDialog
                                    });

                // Undo and Redo clear SupportApp, so the main-window binding runs no action for
                // Ctrl+Z or Ctrl+Y. Their table copies keep SupportInk and SupportChrome true, so
                // the editor path runs them in both cases.
                CreateAppWideKeyCommand(ApplicationCommands.PrintPreview.Text, Key.Z, ModifierKeys.Control,
                                new ShortCutAction
                                {
                                    Action = _commands.Undo,
                                    SupportApp = false
                                });

                CreateAppWideKeyCommand(ApplicationCommands.PrintPreview.Text, Key.Y, ModifierKeys.Control,
                                new ShortCutAction
                                {
                                    Action = _commands.Redo,
                                    SupportApp = false
                                });
            }
            catch (Exception e)
            {
                // A failure stops the remaining registrations. Bindings and table entries added
                // before it stay in place, and nothing is retried.
                Evernote.Common.Logging.Logger.Instance.Error(e);
            }
        }


        #region private command handlers

        /// <summary>
        /// Alt+F4 handler. If there is no focused note controller, or it uses the integrated
        /// editor, the whole app goes to tray. Otherwise only that note's parent window is closed,
        /// and nothing happens when that window is null.
        /// </summary>
        private void ToTray()
        {
            try
            {
                NoteViewController noteController = NoteViewController.GetFocusedNoteController();

                if (noteController == null || noteController.IntegratedEditor)
                {
                    _commands.ToTray();
                }
                else
                {
                    Window wpfWindow = noteController.GetParentWindow();
                    if (wpfWindow != null)
                    {
                        wpfWindow.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the controller lookup or from closing the window are logged rather
                // than thrown back into command routing.
                Evernote.Common.Logging.Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Ctrl+Q and Ctrl+F4 exit wherever the focus is.
        /// </summary>
        private void AppExit()
        {
            // An exception from Exit is logged here instead of propagating out of the command's
            // Executed handler.
            try
            {
                _commands.Exit();
            }
            catch (Exception e)
            {
                Evernote.Common.Logging.Logger.Instance.Error(e);
            }
        }


        #endregion


        #region utils

        /// <summary>
        /// Builds a RoutedCommand owned by _ownerType with a single key gesture. It adds both an
        /// InputBinding and a CommandBinding to the main window, so the gesture acts when the key
        /// event reaches that window unhandled.
        /// </summary>
        private void CreateInputCommand(string name, Key key, ModifierKeys mods, ShortCutAction handler)
        {
            var sc = new RoutedCommand(name, _ownerType);
            // The KeyGesture constructor throws NotSupportedException for combinations it rejects.
            // That exception ends the registration run through the catch in
            // InitMainFormInputBindings.
            var sg = new KeyGesture(key, mods);
            sc.InputGestures.Add(sg);
            Application.Current.MainWindow.InputBindings.Add(new InputBinding(sc, sg));
            // The delegate captures handler, so its flags are read each time the key is pressed,
            // not when the binding is made.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(sc, delegate
            {
                // While the exit message is active, every bound shortcut reactivates that message
                // instead of running its own action, whatever SupportApp says.
                if (!ApplicationController.Instance.IsExitMessageActive)
                {
                    // With SupportApp false the command is still bound and routed, but no action
                    // runs. Undo and Redo rely on this.
                    if (handler.SupportApp)
                        handler.Action();
                }
                else
                {
                    AppCommands.Instance.ActivateExitMessage();
                }
            }));
        }


        /// <summary>
        /// Editor-path dispatch. It returns true whenever the pair is in the table, whether or not
        /// an action ran, and false for unknown pairs or after a logged exception. The action runs
        /// if SupportInk is set and chrome is false, or if SupportChrome is set and chrome is true.
        /// Example: Ctrl+B has SupportInk false, so with chrome false nothing runs but the result
        /// is true; with chrome true, MakeBold runs.
        /// </summary>
        public bool ChromeInkKeydown(Key resultKey, ModifierKeys modifierKeys, bool chrome)
        {
            try
            {
                var kmp = new KeyValuePair<Key, ModifierKeys>(resultKey, modifierKeys);

                ShortCutAction scac;
                if (_noteEditorShortcutHandlers.TryGetValue(kmp, out scac))
                {
                    if (scac.Action != null)
                    {
                        // When SupportInk is true and chrome is also true, control falls to the
                        // else-if. An entry with both flags set therefore runs exactly once in
                        // either case.
                        if (scac.SupportInk && !chrome)
                        {
                            scac.Action();
                        }

                        else if (scac.SupportChrome)
                        {
                            if (chrome)
                            {
                                scac.Action();
                            }
                        }
                    }
                    // Also reached when Action is null, so a registered pair without an action
                    // still counts as handled.
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Evernote.Common.Logging.Logger.Instance.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Query counterpart of ChromeInkKeydown using the same conditions. It returns true only
        /// when that method would actually run an action. Example: Ctrl+B with chrome false gives
        /// false here, though ChromeInkKeydown returns true for it; Ctrl+S gives true for either
        /// chrome value.
        /// </summary>
        public bool HasChromeInkCommand(Key resultKey, ModifierKeys modifierKeys, bool chrome)
        {
            try
            {
                var kmp = new KeyValuePair<Key, ModifierKeys>(resultKey, modifierKeys);

                ShortCutAction ch;
                if (_noteEditorShortcutHandlers.TryGetValue(kmp, out ch))
                {
                    if (ch.Action != null)
                    {
                        if (ch.SupportInk && !chrome)
                        {
                            return true;
                        }

                        // Reached only when the ink branch did not return, which matches the
                        // else-if order in ChromeInkKeydown.
                        if (ch.SupportChrome)
                        {
                            if (chrome)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Evernote.Common.Logging.Logger.Instance.Error(e);
                return false;
            }
        }
        #endregion 
    }

    /// <summary>
    /// Settings for one shortcut. SupportInk and SupportChrome decide which value of the chrome
    /// argument lets the editor path run Action, and SupportApp gates the main-window binding.
    /// </summary>
    public class ShortCutAction
    {
        public Action Action { get; set; }
        public bool SupportInk { get; set; }
        public bool SupportChrome { get; set; }
        public bool SupportApp { get; set; }

        public ShortCutAction()
        {
            // All flags start true, so each object initializer only names the contexts it switches
            // off.
            SupportApp = true;
            SupportChrome = true;
            SupportInk = true;
        }
    }

}
