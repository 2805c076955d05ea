/*
 * Connects the formatting toolbar of StylableChromeControl to the embedded editor behind
 * chromium.Controller, in both directions. Toolbar clicks, combo changes and key presses become
 * ExecuteCommand calls or AppCommands actions, and focus is then handed back to the editor. When
 * the editor reports a new selection through ChromeWrapper.SelectionChanged, the toggles,
 * alignment buttons and the font, size and colour pickers are set to match, with their own change
 * handlers detached so that the update is not sent back as a command. Setup is staged: the
 * control's Loaded event subscribes to ChromeControlLoaded, which fills the pickers and only then
 * subscribes to selection and data events. The _previous* fields cache the last value shown so
 * that repeated selection reports can return early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Evernote.UI.Controls;
using System.Windows.Input;
using Evernote.Common.Logging;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Drawing.Text;
using Evernote.Core.Entities;
using System.Collections;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
    public class StylableChromeController : BaseController<StylableChromeControl>
    {
        /// <summary>
        /// Matches colour strings of the form "rgb(r, g, b)", with exactly one space after each
        /// comma, and captures the three decimal parts as named groups r, g and b; SetFontColor
        /// reads them.
        /// </summary>
        private const string _colorRegexPattern = @"rgb\((?<r>\d+), (?<g>\d+), (?<b>\d+)\)";
        /// <summary>
        /// Returned by GetCommonFontFamily for the generic "sans-serif" and "helvetica" names.
        /// </summary>
        private const string _defaultFont = "Arial";
        /// <summary>
        /// Holds the four alignment radio buttons so AlignButtonClick can uncheck every button
        /// except the one clicked.
        /// </summary>
        private readonly List<RadioButton> _alignButtons;
        private readonly Regex _colorRegex;
        /// <summary>
        /// Set on the first chromium Loaded event so that ChromeControlLoaded is subscribed only
        /// once, even if Loaded fires again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// The family or size last applied or shown; the SetFontFamily and SetFontSize overloads
        /// return early when the selection reports the same value again.
        /// </summary>
        private string _previousFontFamily;
        private string _previousFontSize;
        /// <summary>
        /// The font family in effect before the first font change since the font combo last lost
        /// focus; Escape in the combo re-applies it. It is null when nothing is recorded.
        /// </summary>
        private string _lastFontFamily;
        /// <summary>
        /// The last ForeColor string shown or the colour key last applied; SetFontColor skips its
        /// work when the same string arrives again.
        /// </summary>
        private string _previousFontColor;

        public StylableChromeController(StylableChromeControl control) : base(control)
        {
            #region Initializing handlers
            // The four text toggles and undo/redo share CommandButtonClick, which reads the
            // command from the element itself, so they need no handlers of their own.
            RoutedEventHandler onClick = CommandButtonClick;

            AddClickHandler(control.chkBold, onClick);
            AddClickHandler(control.chkItalic, onClick);
            AddClickHandler(control.chkUnderlined, onClick);
            AddClickHandler(control.chkLinethrough, onClick);
            AddClickHandler(control.btnUndo, onClick);
            AddClickHandler(control.btnRedo, onClick);

            AddClickHandler(control.btnBulletedList, BulletedListClick);
            AddClickHandler(control.btnNumberedList, NumberedListClick);
            AddClickHandler(control.btnIndent, IndentClick);
            AddClickHandler(control.btnOutdent, OutdentClick);
            AddClickHandler(control.btnToDo, ToDoClick);
            AddClickHandler(control.btnTable, TableClick);
            AddClickHandler(control.btnRuler, RulerClick);

            AddClickHandler(control.chkAlignLeft, AlignButtonClick);
            AddClickHandler(control.chkAlignRight, AlignButtonClick);
            AddClickHandler(control.chkAlignCenter, AlignButtonClick);
            
            AddClickHandler(control.chkJustify, AlignButtonClick);

            // Font selection changes go through CommandButtonClick as a FontName command. The
            // SetFontFamily overloads temporarily remove this handler and later re-add it with an
            // equal delegate.
            AddHandler(control.cmbFonts, Selector.SelectionChangedEvent, new RoutedEventHandler(CommandButtonClick));
            AddHandler(control.cmbFontColors, Selector.SelectionChangedEvent, new RoutedEventHandler(ColorComboChanged));

            // Keyboard handling and focus loss on the font combo drive the _lastFontFamily restore
            // logic.
            AddHandler(control.cmbFonts, UIElement.PreviewKeyDownEvent, new KeyEventHandler(cmbFonts_PreviewKeyDown));
            AddHandler(control.cmbFonts, UIElement.LostFocusEvent, new RoutedEventHandler(cmbFonts_LostFocus));

            // The size box raises its own FontSizeChanged event rather than a routed one; the
            // SetFontSizeByIndex and SetFontSize overloads detach this same handler while they set
            // the box.
            control.txtFontSize.FontSizeChanged += onClick;

            #endregion
            _alignButtons = new List<RadioButton>();
            _alignButtons.Add(control.chkAlignLeft);
            _alignButtons.Add(control.chkAlignCenter);
            _alignButtons.Add(control.chkAlignRight);
            _alignButtons.Add(control.chkJustify);

            // Compiled once per controller and case-insensitive, so "RGB(...)" also matches.
            _colorRegex = new Regex(_colorRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Editor setup is deferred until the chromium element is loaded; see chromium_Loaded
            // and Controller_ChromeControlLoaded.
            AddLoadedHandler(control.chromium, chromium_Loaded);

            // All three drop-downs share one close handler; it tells them apart by sender.
            _control.txtFontSize.DropDownClosed += txtFontSize_DropDownClosed;
            _control.cmbFonts.DropDownClosed += txtFontSize_DropDownClosed;
            _control.cmbFontColors.DropDownClosed += txtFontSize_DropDownClosed;
            _control.txtFontSize.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(txtFontSize_LostKeyboardFocus);
        }

        void cmbFonts_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the combo ends the edit session, so the next FontName change records a fresh
            // family to restore.
            _lastFontFamily = null;
        }

        void cmbFonts_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape and Return both send focus back to the editor. Only Escape with a recorded
            // family also undoes the font change, re-applying it as a style string when it is the
            // default-font entry and as a plain name otherwise.
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                if (e.Key == Key.Escape && _lastFontFamily != null)
                {
                    DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
                    if (defaultFont.IsDefaultFont(_lastFontFamily))
                    {
                        _control.chromium.Controller.ExecuteCommand("FontName", defaultFont.GetStyle(_lastFontFamily));
                    }
                    else
                    {
                        _control.chromium.Controller.ExecuteCommand("FontName", _lastFontFamily);
                    }

                    // Puts the combo back on the restored family so it matches what was just sent
                    // to the editor.
                    _control.cmbFonts.SelectedValue = _lastFontFamily;
                }

                _control.chromium.Controller.Focus();
            }
            else if (e.Key == Key.Space && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
                _control.chromium.Controller.ExecuteCommand("FontName", defaultFont.Name);
                _control.cmbFonts.SelectedValue = defaultFont.Name;
            }
        }

        void txtFontSize_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Passes a null event argument. CommandButtonClick reads only the sender, so leaving
            // the size box sends its current value as a FontSize command.
            CommandButtonClick(sender, null);
        }

        void txtFontSize_DropDownClosed(object sender, EventArgs e)
        {
            // With && taking precedence over ||, the size box always returns focus on close, while
            // the font and colour combos return it only if Return is held as they close.
            if (_control.txtFontSize != sender && Keyboard.IsKeyDown(Key.Return) || _control.txtFontSize == sender)
            {
                _control.chromium.Controller.Focus();
            }
        }

        /// <summary>
        /// Shared handler that turns a toolbar element into an editor command. The command and
        /// value come from IChromeCommandElement when the sender implements it, or else from a
        /// button's CommandParameter with an empty value. FontName and FontSize get special
        /// handling and every other command is passed through as is. Exceptions are logged, not
        /// raised.
        /// </summary>
        public void CommandButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus is returned at once for everything except the font combo. The size box
                // returns it only when MayMoveFocus allows, and the font combo decides further
                // down, after the font is applied.
                if (sender == _control.txtFontSize)
                {
                    if (_control.txtFontSize.MayMoveFocus)
                    {
                        _control.chromium.Controller.Focus();
                    }
                }
                else if (sender != _control.cmbFonts)
                {
                    _control.chromium.Controller.Focus();
                }

                string command = string.Empty;
                string value = string.Empty;
                if (sender is IChromeCommandElement)
                {
                    IChromeCommandElement cmdElement = (IChromeCommandElement)sender;
                    command = cmdElement.ChromeCoreCommand;
                    if (command == "FontSize")
                    {
                        // A size typed into the box has no SelectedValue, so the raw text is used
                        // instead; for example, typing 13 sends "13pt" below.
                        ComboBox comboFontSize = sender as ComboBox;
                        if (comboFontSize != null && comboFontSize.SelectedValue == null)
                            value = comboFontSize.Text;
                        else
                            value = cmdElement.ChromeCoreValue;
                    }
                    else
                    {
                        value = cmdElement.ChromeCoreValue;
                    }

                    if (command == "FontName")
                    {
                        // Captures the family in effect before the first change only; later
                        // changes in the same combo session leave it alone, so Escape goes back to
                        // the starting font.
                        if (_lastFontFamily == null)
                        {
                            _lastFontFamily = _previousFontFamily;
                        }
                        _previousFontFamily = value;
                    }
                    else if (command == "FontSize")
                    {
                        _previousFontSize = value;
                    }
                }
                else if (sender is ButtonBase)
                {
                    ButtonBase button = (ButtonBase)sender;
                    if (button.CommandParameter != null)
                    {
                        command = button.CommandParameter.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(command))
                {
                    if (command == "FontName")
                    {
                        if (_lastFontFamily == null)
                            _lastFontFamily = _previousFontFamily;

                        DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
                        // The default-font entry is a descriptor rather than a real family name,
                        // so the editor is sent GetStyle's result for it instead of the entry
                        // text.
                        if (defaultFont.IsDefaultFont(value))
                        {
                            _control.chromium.Controller.ExecuteCommand(command, defaultFont.GetStyle(value));
                        }
                        else
                        {
                            _control.chromium.Controller.ExecuteCommand(command, value);
                        }

                        // The font combo returns focus to the editor only after a mouse pick or
                        // when Return is held, so arrowing through the list keeps focus in the
                        // combo.
                        CustomComboBox customCb = (CustomComboBox)sender;
                        if (customCb.IsSelectedByMouseClick || Keyboard.IsKeyDown(Key.Return))
                        {
                            _control.chromium.Controller.Focus();
                        }
                    }
                    else if (command == "FontSize")
                    {
                        DefaultFontSize dfs = ApplicationContext.GetDefaultFontSize();
                        // Sizes are sent in points: the default-size entry becomes dfs.GetStyle()
                        // plus "pt", and any other value gets "pt" appended, so "13" becomes
                        // "13pt".
                        if (dfs.IsDefaultFont(value))
                        {
                            _control.chromium.Controller.ExecuteCommand(command, dfs.GetStyle() + "pt");
                        }
                        else
                        {
                            _control.chromium.Controller.ExecuteCommand(command, value + "pt");
                        }
                    }
                    else
                    {
                        _control.chromium.Controller.ExecuteCommand(command, value);
                    }
                }

            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void ColorComboChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.chromium.Controller.Focus();
                // A null selection, for example while ItemsSource is being reset, sends nothing.
                if (_control.cmbFontColors.SelectedItem == null)
                {
                    return;
                }
                // Items come from the name-to-Color dictionary set in InitSystemColors, so each
                // item is a KeyValuePair; the key is sent as the command value.
                var color = (KeyValuePair<string, System.Windows.Media.Color>)_control.cmbFontColors.SelectedItem;
                _control.chromium.Controller.ExecuteCommand(_control.cmbFontColors.ChromeCoreCommand, color.Key);

                this._previousFontColor = color.Key;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public void AlignButtonClick(object sender, RoutedEventArgs e)
        {
            // The sender is cast to RadioButton, so this handler is for the alignment buttons
            // only.
            var button = (RadioButton)sender;
            foreach (RadioButton button2 in _alignButtons)
            {
                // Unchecks every other alignment button so that only one alignment shows as
                // active.
                if (button2 != sender)
                {
                    button2.IsChecked = false;
                }
                else
                {
                    button = button2;
                }
            }
            CommandButtonClick(sender, e);
            // Set after the command has run, so the clicked button ends up checked.
            button.IsChecked = true;
        }

        /// <summary>
        /// Like the list, indent, to-do and table handlers, this moves focus to the editor first
        /// and then calls the matching AppCommands action; any exception is logged.
        /// </summary>
        private void RulerClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.InsertHorizontalRule();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void TableClick(object sender, RoutedEventArgs e)
        {

            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.InsertTable();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void ToDoClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.InsertTodo();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void NumberedListClick(object sender, RoutedEventArgs e)
        {

            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.OrderedList();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void IndentClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.IncreaseIndent();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void OutdentClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.DecreaseIndent();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void BulletedListClick(object sender, RoutedEventArgs e)
        {

            try
            {
                _control.chromium.Controller.Focus();
                AppCommands.Instance.BulletedList();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

        }

        void Controller_DataLoaded()
        {
            // After data loads, the size box is set to item 2 without sending a command. Item 0 is
            // the default-size entry that InitFontSizes inserts, so this is the second real size
            // in the list.
            SetFontSizeByIndex(2, true);
        }

        public override void Dispose()
        {
            // Undoes the subscriptions made in chromium_Loaded and the constructor before the base
            // class disposes.
            _control.chromium.Controller.ChromeControlLoaded -= Controller_ChromeControlLoaded;
            _control.chromium.Loaded -= chromium_Loaded;
            base.Dispose();
        }

        void chromium_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;
            // Only subscribes here; the pickers are filled later, when the editor reports that it
            // has loaded.
            _control.chromium.Controller.ChromeControlLoaded += Controller_ChromeControlLoaded;
            _loaded = true;
        }

        void Controller_ChromeControlLoaded()
        {
            try
            {               
                // we can detach from ChromeControlLoaded event
                _control.chromium.Controller.ChromeControlLoaded -= Controller_ChromeControlLoaded;

                // initializing selectors
                InitFontSelector();
                // The pickers are filled before SelectionChanged and DataLoaded are subscribed, so
                // those handlers always find populated lists.
                InitSystemColors();
                InitFontSizes();

                // subscribing to selection events
                _control.chromium.Controller.ChromeWrapper.SelectionChanged += ChangePanelStyle;
                // DataLoaded fires after InitFontSizes has run, so index 2 passed to
                // SetFontSizeByIndex refers to a filled list.
                _control.chromium.Controller.DataLoaded += Controller_DataLoaded;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

        }

        /// <summary>
        /// Lets other code overwrite the cached family so that the next selection report is
        /// compared against the new value.
        /// </summary>
        public string PreviousFontFamily
        {
            set { this._previousFontFamily = value; }
        }

        public string PreviousFontSize
        {
            set { this._previousFontSize = value; }
        }

        // Callback function call by Controller.ChromeWrapper
        public void ChangePanelStyle(SelectionStyle style, bool insideEncrypted, bool mixedContext)
        {
            // The selection callback does not set controls itself; it passes the style through the
            // controller's Invoke to SetStyleCallBack.
            Action<SelectionStyle, bool, bool> d = SetStyleCallBack;
            this.Invoke(d, style, insideEncrypted, mixedContext);
        }

        private void SetStyleCallBack(SelectionStyle style, bool insideEncrypted, bool mixedContext)
        {

            // Mirrors the selection into the toggles. Each alignment button is checked only when
            // AlignMode equals its own value.
            _control.chkBold.IsChecked = style.HasBold;
            _control.chkItalic.IsChecked = style.HasItalic;
            _control.chkUnderlined.IsChecked = style.HasUnderline;
            _control.chkLinethrough.IsChecked = style.HasStrikeout;

            _control.chkAlignLeft.IsChecked = style.AlignMode == AlignMode.Left;
            _control.chkAlignCenter.IsChecked = style.AlignMode == AlignMode.Center;
            _control.chkAlignRight.IsChecked = style.AlignMode == AlignMode.Right;
            _control.chkJustify.IsChecked = style.AlignMode == AlignMode.Justify;

            SetFontFamily(style);
            SetFontSize(style);
            SetFontColor(style);

            // To-do and indent buttons are disabled inside encrypted content, and list buttons are
            // disabled when the selection spans mixed contexts.
            _control.btnToDo.IsEnabled = !insideEncrypted;

            _control.btnNumberedList.IsEnabled = !mixedContext;
            _control.btnBulletedList.IsEnabled = !mixedContext;
            _control.btnIndent.IsEnabled = !insideEncrypted;
            _control.btnOutdent.IsEnabled = !insideEncrypted;

        }

        /// <summary>
        /// Shows the selection's font in the combo. A null or unknown family clears the selection
        /// (index -1). With internalSet true, CommandButtonClick is detached during the change so
        /// that showing the font does not send a FontName command back to the editor.
        /// </summary>
        private void SetFontFamily(SelectionStyle style, bool internalSet)
        {
            try
            {
                int fontIndex = -1;
                string fontFamily = GetFontFamily(_control.cmbFonts.Items, style.FontFamily, style.DefaultFontFamily);
                if (!string.IsNullOrEmpty(fontFamily))
                {
                    // Don't waste our time if execution proceeds to same font family
                    if (_previousFontFamily == fontFamily) return;

                    fontIndex = _control.cmbFonts.Items.IndexOf(fontFamily);
                }

                try
                {
                    if (internalSet)
                    {
                        RemoveHandler(_control.cmbFonts, Selector.SelectionChangedEvent, new RoutedEventHandler(CommandButtonClick));
                    }
                    // Setting the index and recording the family both happen inside the try, so
                    // the finally re-attaches the handler even if the selection change throws.
                    _control.cmbFonts.SelectedIndex = fontIndex;
                    _previousFontFamily = fontFamily;
                }
                finally
                {
                    if (internalSet)
                    {
                        AddHandler(_control.cmbFonts, Selector.SelectionChangedEvent, new RoutedEventHandler(CommandButtonClick));
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Maps a CSS font-family list to a combo entry. Every path inside the loop returns, so
        /// only the first listed family decides the result. For example, "'Courier New',monospace"
        /// returns "Courier New" when that font is installed; "helvetica" that is not installed
        /// maps to _defaultFont; an unknown name falls back to the default font's Name.
        /// </summary>
        private static string GetFontFamily(ICollection fontFamilies, string styleFontFamily, bool defaultFontFamily)
        {
            if (string.IsNullOrEmpty(styleFontFamily)) return null;
            string[] fonts = styleFontFamily.Split(',');
            foreach (string font in fonts)
            {
                // Strips only single quotes at the ends and lowercases, so the comparison with
                // installed names is case-insensitive.
                string f = font.Trim('\'').ToLower();
                foreach (string sysFont in fontFamilies)
                {
                    if (f == sysFont.ToLower())
                    {
                        // When the selection uses the default font and this family is the
                        // configured default, the descriptor entry is returned instead, so the
                        // combo shows the default-font entry rather than the plain name.
                        if (defaultFontFamily && ApplicationContext.GetDefaultFontFamily().Descr == DefaultFont.MakeDescr(sysFont))
                        {
                            return DefaultFont.MakeDescr(sysFont);
                        }
                        return sysFont;
                    }
                }

                string cf = GetCommonFontFamily(f);
                if (cf != null)
                {
                    return cf;
                }
                else
                {
                    DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
                    return defaultFont.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes an already lowercased name; generic CSS families and a few common aliases map to
        /// fonts by name, and anything else gives null.
        /// </summary>
        private static string GetCommonFontFamily(string styleFontFamily)
        {
            switch (styleFontFamily)
            {
                case "serif":
                case "times":
                    return "Times New Roman";
                case "sans-serif":
                case "helvetica":
                    return _defaultFont;
                case "cursive":
                    return "Comic Sans MS";
                case "fantasy":
                    return "Impact";
                case "monospace":
                case "courier":
                    return "Courier New";
            }
            return null;
        }

        private void SetFontFamily(SelectionStyle style)
        {
            SetFontFamily(style, true);
        }


        /// <summary>
        /// Selects a size by position without firing FontSizeChanged when internalSet is true; the
        /// handler is re-attached in finally even if the assignment throws.
        /// </summary>
        private void SetFontSizeByIndex(int index, bool internalSet)
        {
            try
            {
                try
                {
                    if (internalSet)
                    {
                        _control.txtFontSize.FontSizeChanged -= CommandButtonClick;
                    }
                    _control.txtFontSize.SelectedIndex = index;
                }
                finally
                {
                    if (internalSet)
                    {
                        _control.txtFontSize.FontSizeChanged += CommandButtonClick;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Maps the selection's size string to a list entry through FontSizes. When the size is the
        /// configured default, the descriptor of that default entry is returned so it matches the
        /// list's first item. A null or empty size, or one that FontSizes cannot resolve, gives
        /// null.
        /// </summary>
        private static string GetFontSize(FontSizes fontSizes, string styleFontSize, bool defaultFontSize)
        {
            if (string.IsNullOrEmpty(styleFontSize)) return null;

            FontSize fontSize = fontSizes.GetFontSize(styleFontSize, FontSizes.RetValue.Both);
            if (fontSize != null)
            {
                if (defaultFontSize && ApplicationContext.GetDefaultFontSize().Descr == DefaultFontSize.MakeDescr(fontSize.Descr))
                {
                    return DefaultFontSize.MakeDescr(fontSize.Descr);
                }
                return fontSize.Descr;
            }
            return null;
        }

        private void SetFontSize(SelectionStyle style, bool internalSet)
        {
            try
            {
                int sizeIndex = -1;
                string fontSize = GetFontSize(AppCommands.Instance.FontSizes, style.FontSize, style.DefaultFontSize);
                if (!string.IsNullOrEmpty(fontSize))
                {
                    // Don't waste our time if execution proceeds to same font size
                    if (_previousFontSize == fontSize) return;

                    // A size that resolves but is not among the listed items leaves index -1; it
                    // is then written as text below.
                    sizeIndex = _control.txtFontSize.Items.IndexOf(fontSize);
                }

                try
                {
                    if (internalSet)
                    {
                        _control.txtFontSize.FontSizeChanged -= CommandButtonClick;
                    }
                    _control.txtFontSize.SelectedIndex = sizeIndex;
                    if (fontSize == null)
                    {
                        // do not eliminate second branch cause when fontSize = "13" not index required but value
                        //   will remain in control. Value should be replaced with "13pt"
                        _control.txtFontSize.Text = string.Empty;
                    }
                    else if (sizeIndex == -1)
                    {
                        // Shows a resolved size that has no list entry as text, so the box still
                        // shows the selection's size.
                        _control.txtFontSize.Text = fontSize;
                    }
                    _previousFontSize = fontSize;
                }
                finally
                {
                    if (internalSet)
                    {
                        _control.txtFontSize.FontSizeChanged += CommandButtonClick;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void SetFontSize(SelectionStyle style)
        {
            SetFontSize(style, true);
        }

        private void SetFontColor(SelectionStyle style, bool internalSet)
        {
            try
            {
                // Starts at -1, so a selection without a ForeColor clears the colour picker.
                int colorIndex = -1;
                if (!string.IsNullOrEmpty(style.ForeColor))
                {
                    if (this._previousFontColor == style.ForeColor) return;

                    Match match = _colorRegex.Match(style.ForeColor);
                    if (match.Success)
                    {
                        // Each captured part is parsed as a byte. A value over 255 throws there;
                        // the outer catch logs it and the picker is left unchanged.
                        byte r = byte.Parse(match.Groups["r"].Value);
                        byte g = byte.Parse(match.Groups["g"].Value);
                        byte b = byte.Parse(match.Groups["b"].Value);

                        foreach (KeyValuePair<string, System.Windows.Media.Color> pair in _control.cmbFontColors.Items)
                        {
                            // Only R, G and B are compared, so a listed colour with the same
                            // channels matches regardless of alpha.
                            if (pair.Value.R == r && pair.Value.G == g && pair.Value.B == b)
                            {
                                colorIndex = _control.cmbFontColors.Items.IndexOf(pair);
                                break;
                            }
                        }

                        if (colorIndex == -1)
                        {
                            // A colour not yet in the picker is added under its rgb(...) string as
                            // the key and then selected at the last position.
                            Dictionary<string, System.Windows.Media.Color> cmbItems = (Dictionary<string, System.Windows.Media.Color>)_control.cmbFontColors.ItemsSource;
                            cmbItems.Add(style.ForeColor, System.Windows.Media.Color.FromRgb(r, g, b));
                            colorIndex = cmbItems.Count - 1;
                            // A Dictionary raises no change notification, so ItemsSource is reset
                            // to make the picker list the added colour.
                            _control.cmbFontColors.ItemsSource = null;
                            _control.cmbFontColors.ItemsSource = cmbItems;
                        }
                    }
                }

                try
                {
                    if (internalSet)
                    {
                        RemoveHandler(_control.cmbFontColors, Selector.SelectionChangedEvent, new RoutedEventHandler(ColorComboChanged));
                    }
                    // InvalidateVisual forces a redraw so the picker shows the new selection.
                    _control.cmbFontColors.SelectedIndex = colorIndex;
                    _control.cmbFontColors.InvalidateVisual();

                    this._previousFontColor = style.ForeColor;
                }
                finally
                {
                    if (internalSet)
                    {
                        AddHandler(_control.cmbFontColors, Selector.SelectionChangedEvent, new RoutedEventHandler(ColorComboChanged));
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void SetFontColor(SelectionStyle style)
        {
            SetFontColor(style, true);
        }

        /// <summary>
        /// Finds the list index to step from. A selected real size is used directly. Otherwise the
        /// default-size text maps to the default size's Name, and typed text is parsed as a float
        /// and resolved through FontSizes in the requested direction. The result is then matched as
        /// a string against the non-default items. Empty or non-numeric text, or a size FontSizes
        /// cannot resolve, gives -1.
        /// </summary>
        private int GetNearestIndex(FontSizes.RetValue retValue)
        {
            ChromeFontSizeCommandBox txtFontSize = _control.txtFontSize;
            if (txtFontSize.SelectedIndex != -1 && !DefaultFontSize.IsMatch(txtFontSize.Text))
            {
                return txtFontSize.SelectedIndex;
            }

            string approximateFontSize;
            if (DefaultFontSize.IsMatch(txtFontSize.Text))
            {
                approximateFontSize = ApplicationContext.GetDefaultFontSize().Name;
            }
            else
            {
                float fontSizeSelected;
                if (string.IsNullOrEmpty(txtFontSize.Text)
                    || !float.TryParse(txtFontSize.Text, out fontSizeSelected))
                {
                    return -1;
                }

                FontSize found = AppCommands.Instance.FontSizes.GetFontSize(fontSizeSelected, retValue);
                if (found == null) return -1;

                // Compared as text with the list items, so a match needs Pt's ToString form to
                // equal an item string exactly.
                approximateFontSize = found.Pt.ToString();
            }

            for (int i = 0; i < txtFontSize.Items.Count; i++)
            {
                string fontSize = txtFontSize.Items[i].ToString();
                if (!DefaultFontSize.IsMatch(fontSize) && fontSize == approximateFontSize)
                {
                    return i;
                }
            }
            return -1;
        }

        public void IncreaseFontSize(AppCommands.ChangeFontSizeAction mode)
        {
            // EnabledByUI steps the size box, and the new index reaches the editor through the
            // box's own change event; any other mode sends ChangeFontSize straight to the editor
            // with "0", which DecreaseFontSize replaces with "1".
            if (mode == AppCommands.ChangeFontSizeAction.EnabledByUI)
            {
                int index = GetNearestIndex(FontSizes.RetValue.Bigger);
                if (index == -1) return;

                // index + 1 is valid
                if (index < _control.txtFontSize.Items.Count - 1)
                {
                    _control.txtFontSize.SelectedIndex = index + 1;
                }
            }
            else
            {
                _control.chromium.Controller.ExecuteCommand(EditorCommands.ChangeFontSize, "0");
            }
        }

        public void DecreaseFontSize(AppCommands.ChangeFontSizeAction mode)
        {
            if (mode == AppCommands.ChangeFontSizeAction.EnabledByUI)
            {
                int index = GetNearestIndex(FontSizes.RetValue.Less);
                if (index == -1) return;

                // index - 1 is valid
                if (index > 1)
                {
                    _control.txtFontSize.SelectedIndex = index - 1;
                }
            }
            else
            {
                _control.chromium.Controller.ExecuteCommand(EditorCommands.ChangeFontSize, "1");
            }
        }

        private void InitSystemColors()
        {
            var colors = new Dictionary<string, System.Windows.Media.Color>();
            // Reads every public static property of the WPF Colors class by reflection, so the
            // picker lists each named colour keyed by its property name.
            PropertyInfo[] props = typeof(Colors).GetProperties();
            foreach (PropertyInfo propertyInfo in props)
            {
                colors.Add(propertyInfo.Name, (System.Windows.Media.Color)propertyInfo.GetValue(null, null));
            }
            // The colour handler is removed while the list is set and item 0 is selected, so
            // filling the picker sends no colour command.
            RemoveHandler(_control.cmbFontColors, Selector.SelectionChangedEvent, new RoutedEventHandler(ColorComboChanged));
            try
            {
                _control.cmbFontColors.ItemsSource = colors;
                _control.cmbFontColors.SelectedIndex = 0;
            }
            finally
            {
                AddHandler(_control.cmbFontColors, Selector.SelectionChangedEvent, new RoutedEventHandler(ColorComboChanged));
            }
        }


        private void InitFontSizes()
        {
            // The list is built as strings from each FontSize's Descr, with the default-size
            // descriptor inserted first; GetNearestIndex, DecreaseFontSize and
            // Controller_DataLoaded rely on that first slot.
            List<string> systemSizes = new List<string>(from fontSize in AppCommands.Instance.FontSizes select fontSize.Descr);
            DefaultFontSize dfs = ApplicationContext.GetDefaultFontSize();
            systemSizes.Insert(0, dfs.Descr);
            _control.txtFontSize.ItemsSource = systemSizes;
        }

        private void InitFontSelector()
        {
            // Lists the fonts installed on the machine through System.Drawing, with the
            // default-font descriptor inserted first and selected.
            var installedFonts = new InstalledFontCollection();
            List<string> systemFonts = new List<string>(from family in installedFonts.Families select family.Name);
            DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
            systemFonts.Insert(0, defaultFont.Descr);
            _control.cmbFonts.ItemsSource = systemFonts;
            _control.cmbFonts.SelectedIndex = _control.cmbFonts.Items.IndexOf(defaultFont.Descr);
        }

        /// <summary>
        /// Refreshes after the default font or size setting changes. The descriptor entry in each
        /// list is found by IsMatch and replaced in place, and the editor's baseline font and
        /// default style are updated.
        /// </summary>
        public void UpdateDefaultFont()
        {
            // UPDATE in cmbFonts
            for (int i = 0; i < _control.cmbFonts.Items.Count; i++)
            {
                object obj = _control.cmbFonts.Items[i];
                if (DefaultFont.IsMatch(obj.ToString()))
                {
                    DefaultFont df = ApplicationContext.GetDefaultFontFamily();
                    List<string> fonts = (List<string>)_control.cmbFonts.ItemsSource;
                    fonts[i] = df.Descr;
                    // A List<string> raises no change notification, so ItemsSource is cleared and
                    // reassigned to make the combo show the replaced entry.
                    _control.cmbFonts.ItemsSource = null;
                    _control.cmbFonts.ItemsSource = fonts;
                    break;
                }
            }


            // UPDATE in txtFontSize
            DefaultFontSize dfs = ApplicationContext.GetDefaultFontSize();
            for (int i = 0; i < _control.txtFontSize.Items.Count; i++)
            {
                object obj = _control.txtFontSize.Items[i];
                if (DefaultFontSize.IsMatch(obj.ToString()))
                {
                    List<string> fontSizes = (List<string>)_control.txtFontSize.ItemsSource;
                    fontSizes[i] = dfs.Descr;
                    _control.txtFontSize.ItemsSource = null;
                    _control.txtFontSize.ItemsSource = fontSizes;
                    break;
                }
            }


            // UPDATE in host
            string baselineFontFamily;
            int baselinePointSize;
            // The baseline family and point size are sent to the editor before the default style
            // is set or removed.
            ApplicationContext.GetBaselineFont(out baselineFontFamily, out baselinePointSize);
            _control.chromium.Controller.ChromeWrapper.SetDefaultFont(baselineFontFamily, baselinePointSize);
            // A default size named "12" removes the editor's default style; any other name is
            // applied as the default style.
            if (dfs.Name != "12")
            {
                _control.chromium.Controller.ChromeWrapper.SetDefaultStyle(dfs.Name);
            }
            else
            {
                _control.chromium.Controller.ChromeWrapper.RemoveDefaultStyle();
            }

        }

    }
}
