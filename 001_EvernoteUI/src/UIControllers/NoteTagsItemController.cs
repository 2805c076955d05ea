/*
 * Drives an inline tag editor for a note: a text box with an autocomplete popup listing existing
 * tag names, plus a remove button. When the text box loads, NoteTagsItemController fills the popup
 * list with every known tag name except the note's own, then hands the list to TextSearchFilter.
 * TextSearchFilter narrows the list by prefix while the user types and completes the text in
 * place. Enter, Escape, a click on a list item, losing focus and the remove button all end up in
 * PreviewKeyDown. Clicks, focus loss and the remove button get there through a synthesized key
 * press, and PreviewKeyDown validates the text and raises TagAction.
 */
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Evernote.UI.UIControllers
{
    public class NoteTagsItemController : BaseController<NoteTagsItem>
    {
        /// <summary>
        /// Lower-cased names of the tags already on the note, filled once on load, so that Enter
        /// rejects a duplicate whatever its case.
        /// </summary>
        private readonly HashSet<string> _tagNames;

        /// <summary>
        /// Static, so a single lock is shared by every instance of this controller.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Raised with the bound tag, the action chosen from the key, and the final text.
        /// </summary>
        public event Action<Tag, TagAction, string> TagAction;

        /// <summary>
        /// Where the mouse was when a list selection was made with the left button held; a matching
        /// button-up position marks a click without a drag.
        /// </summary>
        private Point _lButtonClickPosition;

        public NoteTagsItemController(NoteTagsItem control) : base(control)
        {
            _tagNames = new HashSet<string>();
            AddHandler(control, UIElement.LostFocusEvent, new RoutedEventHandler(control_LostFocus));
            control.txtItem.Loaded += txtItem_Loaded;
            AddHandler(control.txtItem, UIElement.PreviewKeyDownEvent, new KeyEventHandler(PreviewKeyDown));
            AddHandler(control.txtItem, UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(txtItem_PreviewTextInput));
            AddHandler(control.listView, UIElement.PreviewKeyDownEvent, new KeyEventHandler(PreviewKeyDown));
            AddHandler(control.listView, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(listView_SelectionChanged));
            AddHandler(control.listView, UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(listView_MouseLeftButtonUp));
            AddHandler(control.btnRemoveTag, UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(btnRemoveTag_PreviewMouseLeftButtonDown));
        }

        /// <summary>
        /// Runs once: the handler detaches itself on the first Loaded.
        /// </summary>
        private void txtItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var textBox = (TextBox)sender;
                textBox.Loaded -= txtItem_Loaded;
                if (textBox.Focusable)
                {
                    var bindingExpr = textBox.GetBindingExpression(TextBox.TextProperty);
                    // A binding with no data item yet means nothing to edit, so focus and the list
                    // are left alone.
                    if (bindingExpr != null && bindingExpr.DataItem == null)
                        return;

                    textBox.Focus(); 
                    if (_control.Tag != null)
                    {
                        // Names of the note's own tags are removed from the list returned here, so
                        // only other tags are offered.
                        var list = (List<string>)TagController.Instance.AllTagsName;
                        if (list != null)
                        {
                            foreach (Tag tag in (IEnumerable)_control.Tag)
                            {
                                var tagName = tag.Name;
                                if (!string.IsNullOrEmpty(tagName))
                                {
                                    list.Remove(tagName);
                                    _tagNames.Add(tagName.ToLower());
                                }
                            }
                            var view = CollectionViewSource.GetDefaultView(list);
                            _control.listView.ItemsSource = list;
                            // The filter instance stays alive through its subscription to the text
                            // box's PreviewKeyUp.
                            new TextSearchFilter(view, _control.txtItem, _control.AutocompletePopup, _control.listView);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                lock (_lock)
                {
                    if (TagAction != null && (e.Key == Key.Return || e.Key == Key.Escape))
                    {
                        // True when the popup is open or the text box holds keyboard focus. It
                        // decides both whether Escape clears the text and whether Enter reports
                        // Change or Update.
                        var popupIsOpen = _control.AutocompletePopup.IsOpen || _control.txtItem.IsKeyboardFocusedWithin;

                        _control.AutocompletePopup.IsOpen = false;
                        // Escape while editing empties the text; Enter, or Escape when not
                        // editing, keeps the trimmed text.
                        _control.txtItem.Text = e.Key == Key.Return || !popupIsOpen ? _control.txtItem.Text.Trim() : string.Empty;

                        if (e.Key == Key.Return && !string.IsNullOrEmpty(_control.txtItem.Text))
                        {
                            // A name is 1 to 100 characters: no comma or control character
                            // anywhere, no separator of any kind at either end, inner spaces
                            // allowed. For example "my tag" passes and " tag" fails. An invalid or
                            // duplicate name is cleared and no event is raised; an empty text
                            // still raises the event.
                            if (!Regex.IsMatch(_control.txtItem.Text, @"^[^,\p{Cc}\p{Z}]([^,\p{Cc}\p{Zl}\p{Zp}]{0,98}[^,\p{Cc}\p{Z}])?$")
                                || _tagNames.Contains(_control.txtItem.Text.ToLower()))
                            {
                                _control.txtItem.Text = string.Empty;
                                return;
                            }
                        }
                        
                        // Escape gives Cancel, Enter while editing gives Change, otherwise Update.
                        TagAction.Invoke((Tag)_control.DataContext, e.Key == Key.Escape ? Evernote.UI.UIControllers.TagAction.Cancel : (popupIsOpen ? Evernote.UI.UIControllers.TagAction.Change : Evernote.UI.UIControllers.TagAction.Update), _control.txtItem.Text);
                    }

                    // Down arrow from the text box moves focus into the suggestion list.
                    if (e.Key == Key.Down && (sender is CustomTextBox))
                        _control.listView.Focus();
                    else if (e.Key == Key.Delete || e.Key == Key.Tab)
                    {
                        if (sender is CustomTextBox)
                            _control.AutocompletePopup.IsOpen = false;
                    }   
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void listView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Commits only when the button goes up where the selection was made, so a drag
                // across items does not commit.
                if (_lButtonClickPosition == e.GetPosition(_control))
                    RaiseTextBoxKeyDown(Key.Return);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                // Resets the stored position so a later button-up matches only after a new
                // selection records one.
                _lButtonClickPosition = new Point(-32000, -32000);
            }
        }

        private void control_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // When Enter or Escape is still held, that key press already caused this focus
                // change and has been handled, so no second commit is raised.
                if (!_control.listView.IsKeyboardFocusWithin
                    && !_control.txtItem.IsKeyboardFocusedWithin
                    && !Keyboard.IsKeyDown(Key.Escape)
                    && !Keyboard.IsKeyDown(Key.Return))
                {
                    RaiseTextBoxKeyDown(Key.Return);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }         
        }

        private void RaiseTextBoxKeyDown(Key key)
        {
            try
            {
                // Without a presentation source, meaning the text box is not shown, no key event
                // can be built and nothing is raised.
                var source = PresentationSource.FromVisual(_control.txtItem);
                // The text box's Tag holds the source during the raise and keeps a nested call
                // from raising again.
                if (source != null && _control.txtItem.Tag == null)
                {
                    _control.txtItem.Tag = source;
                    
                    KeyEventArgs keyEventArg = new KeyEventArgs(InputManager.Current.PrimaryKeyboardDevice, source, Environment.ProcessorCount, key);
                    keyEventArg.RoutedEvent = Keyboard.PreviewKeyDownEvent;
                    
                    // Routed as PreviewKeyDown on the text box, so it reaches the PreviewKeyDown
                    // handler above as if the key had been pressed.
                    _control.txtItem.RaiseEvent(keyEventArg);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                _control.txtItem.Tag = null;
            }
        }

        private static void txtItem_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Each typed chunk may hold only characters allowed in a name, so a comma, a
                // control character or a line or paragraph separator is blocked at input time.
                if(!Regex.IsMatch(e.Text, @"^[^,\p{Cc}\p{Zl}\p{Zp}]+$"))
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // While the text box has focus the selection comes from typing, which moves it to
                // the first match, so the text is not overwritten then.
                if (_control.listView.SelectedItem != null && !_control.txtItem.IsFocused)
                {
                    _control.txtItem.Text = _control.listView.SelectedItem.ToString();
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                        _lButtonClickPosition = Mouse.GetPosition(_control);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void btnRemoveTag_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Removing goes through the Escape path, so the handler reports Cancel.
                RaiseTextBoxKeyDown(Key.Escape);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }

    /// <summary>
    /// Filters a collection view of tag names by the text box's prefix and auto-completes the text
    /// from the first match.
    /// </summary>
    internal class TextSearchFilter
    {
        private readonly TextBox _textBox;
        private readonly Popup _popup;
        private readonly ICollectionView _filteredView;
        private readonly Selector _listView;
        private string _filterText = string.Empty;
        /// <summary>
        /// Text after the previous key-up; an unchanged text does not refilter.
        /// </summary>
        private string _oldText = string.Empty;
        public TextSearchFilter(ICollectionView filteredView, TextBox  textBox, Popup  popup, Selector listView)
        {
            _filteredView = filteredView;
            _textBox = textBox;
            _popup = popup;
            _oldText = string.Empty;
            _listView = listView;
            textBox.PreviewKeyUp += textBox_KeyUp;
            // Keeps non-empty strings that start with the filter text, ignoring case; a null item
            // throws.
            _filteredView.Filter = obj =>
                {
                    if(null == obj)
                        throw new ArgumentNullException("obj");

                    var tagName = obj as string;
                    return !string.IsNullOrEmpty(tagName) 
                        && tagName.StartsWith(_filterText, StringComparison.OrdinalIgnoreCase);
                };
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (_textBox.IsFocused
                && _textBox.Text != _oldText
                && e.Key != Key.Back
                && e.Key != Key.Delete)
            {
                _filterText = _textBox.Text;
                _filteredView.Refresh();
                _listView.SelectedIndex = 0;
                // The cast relies on the default view of a List being a ListCollectionView. The
                // popup opens only when there are matches and the filter is not empty.
                _popup.IsOpen = ((ListCollectionView)_filteredView).Count > 0
                    && !string.IsNullOrEmpty(_filterText);

                if (_popup.IsOpen
                    && _listView.SelectedItem != null)
                {
                    // Example: typed "ev" with first match "Evernote": the text becomes "ev" +
                    // "ernote" and "ernote" is selected, so further typing replaces it.
                    var pos = _textBox.Text.Length;
                    _textBox.Text = _textBox.Text.Substring(0, pos)
                                    + _listView.SelectedItem.ToString().Substring(pos);
                    _textBox.Select(pos, _textBox.Text.Length);
                }
            }
            else if (String.IsNullOrEmpty(_textBox.Text)
                || (!_listView.IsFocused && !_textBox.IsFocused)
                || e.Key == Key.Back)
            {
                _popup.IsOpen = false;
            }
                
            // Recorded on every key-up, including those that closed the popup.
            _oldText = _textBox.Text;
        }
    }
}
