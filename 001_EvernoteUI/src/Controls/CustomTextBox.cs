/*
 * Extends TextBox with drag-and-drop filtering, a whitespace-aware HasText flag, a focus flag that
 * ignores moves into the box's own context menu, triple-click select-all, and Escape restoring the
 * text held when focus arrived. Every drag override goes through InvokeDragAction, which calls the
 * TextBox handler only when the dragged data lacks the AllowDropType format and
 * UseParentDragDropAction is set. OnGotKeyboardFocus records the text that Escape restores in
 * OnPreviewKeyDown. The focus handlers share one context-menu check, so opening the menu neither
 * resets that snapshot nor clears IsKeyboardFocusedWithin.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Automation.Peers;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls
{
    public class CustomTextBox : TextBox
    {
        #region IsEnableBaseAllowDrop

        /// <summary>
        /// Decides whether InvokeDragAction forwards the original drag arguments to the base
        /// handler.
        /// </summary>
        public static DependencyProperty IsEnableBaseAllowDropProperty =
            DependencyProperty.Register("IsEnableBaseAllowDrop", typeof(bool), typeof(CustomTextBox), new PropertyMetadata(true));

        public bool IsEnableBaseAllowDrop
        {
            get { return (bool)GetValue(IsEnableBaseAllowDropProperty); }
            set { SetValue(IsEnableBaseAllowDropProperty, value); }
        }

        #endregion

        #region UseParentDragDropAction

        /// <summary>
        /// When false, all eight drag overrides consume their events without calling the TextBox
        /// handlers.
        /// </summary>
        public static DependencyProperty UseParentDragDropActionProperty =
        DependencyProperty.Register("UseParentDragDropAction", typeof(bool), typeof(CustomTextBox), new PropertyMetadata(true));

        public bool UseParentDragDropAction
        {
            get { return (bool)GetValue(UseParentDragDropActionProperty); }
            set { SetValue(UseParentDragDropActionProperty, value); }
        }

        #endregion

        #region AllowDrop

        /// <summary>
        /// Hides the inherited AllowDrop, so the rule below applies only when it is set through a
        /// CustomTextBox reference; setting the dependency property directly, or through a TextBox
        /// reference, bypasses it.
        /// </summary>
        public new bool AllowDrop
        {
            get { return (bool)GetValue(AllowDropProperty); }
            set
            {
                //if it's false and AllowDropType is exist, set it to true and return 
                //to enable drop event for checking DataFormat
                if (!value && AllowDropType != null)
                {
                    SetValue(AllowDropProperty, true);
                    return;
                }

                SetValue(AllowDropProperty, value);
            }
        }

        #endregion

        #region AllowDropType

        /// <summary>
        /// Holds a data format, read through ToString, whose data this box keeps away from
        /// TextBox's own drag handling.
        /// </summary>
        public static DependencyProperty AllowDropTypeProperty =
            DependencyProperty.Register("AllowDropType", typeof(object), typeof(CustomTextBox), new PropertyMetadata(AllowDropTypeChanged));

        public object AllowDropType
        {
            get { return this.GetValue(AllowDropTypeProperty); }
            set { SetValue(AllowDropTypeProperty, value); }
        }

        /// <summary>
        /// Turns drop on as soon as a non-null format is assigned, because the format check in
        /// InvokeDragAction only runs when drag events reach the box.
        /// </summary>
        private static void AllowDropTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (CustomTextBox)d;
            if (!textBox.AllowDrop && e.NewValue != null)
            {
                textBox.AllowDrop = true;
            }
        }

        #endregion

        #region IsEnableOutFocusByEnterForJPCulture

        public static DependencyProperty IsEnableOutFocusByEnterForJPCultureProperty =
            DependencyProperty.Register("IsEnableOutFocusByEnterForJPCulture", typeof(bool), typeof(CustomTextBox), new PropertyMetadata(true));

        /// <summary>
        /// If you use DefaultButtonHelper class for Default button(Save button). 
        /// you should you this flag for out focus for Enter key in JP culture
        /// </summary>
        public bool IsEnableOutFocusByEnterForJPCulture
        {
            get { return (bool)GetValue(IsEnableOutFocusByEnterForJPCultureProperty); }
            set { SetValue(IsEnableOutFocusByEnterForJPCultureProperty, value); }
        }

        #endregion

        #region HasText

        /// <summary>
        /// Read-only to callers; only OnTextChanged writes it, through the key.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "HasText",
                typeof(bool),
                typeof(CustomTextBox),
                new PropertyMetadata(false)
            );

        public static DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            private set { SetValue(HasTextPropertyKey, value); }
        }

        #endregion

        #region IsKeyboardFocusedWithin

        /// <summary>
        /// Mirrors IsKeyboardFocusWithin, but keeps its previous value while focus sits in this
        /// box's own context menu.
        /// </summary>
        [Evernote.UI.Helper.DependensyPropertyRaisePropertyChanged]
        public static DependencyPropertyKey IsKeyboardFocusedWithinPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsKeyboardFocusedWithin",
                typeof(bool),
                typeof(CustomTextBox),
                new PropertyMetadata(false)
            );

        public static DependencyProperty IsKeyboardFocusedWithinProperty = IsKeyboardFocusedWithinPropertyKey.DependencyProperty;

        public bool IsKeyboardFocusedWithin
        {
            get { return (bool)GetValue(IsKeyboardFocusedWithinProperty); }
            private set { SetValue(IsKeyboardFocusedWithinPropertyKey, value); }
        }

        #endregion

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            try
            {
                // Whitespace-only text counts as empty: "  " gives false, while " a " gives true.
                HasText = !string.IsNullOrEmpty(this.Text) && this.Text.Trim().Length != 0;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                base.OnTextChanged(e);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A third click within the double-click interval selects all the text; base still
                // runs afterwards.
                if (e.ClickCount == 3)
                {
                    this.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                base.OnPreviewMouseLeftButtonDown(e);
            }
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                //Scroll to view start point
                this.ScrollToHome();

                // Moving focus to this box's own context menu returns early, so
                // IsKeyboardFocusedWithin stays true while the menu is open; the finally block
                // still calls base.
                if (e != null && e.NewFocus != null && e.NewFocus is ContextMenu && ((ContextMenu)e.NewFocus).PlacementTarget == this)
                {
                    // Focus is still in a control nested by this class.
                    return;
                }

                this.IsKeyboardFocusedWithin = this.IsKeyboardFocusWithin;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                base.OnLostKeyboardFocus(e);
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Same context-menu exemption as OnLostKeyboardFocus, checked against the element
                // now holding focus, because these arguments carry no focus target.
                if (System.Windows.Input.Keyboard.FocusedElement != null
                    && System.Windows.Input.Keyboard.FocusedElement is ContextMenu
                    && ((ContextMenu)System.Windows.Input.Keyboard.FocusedElement).PlacementTarget == this)
                {
                    // Focus is still in a control nested by this class.
                    return;
                }

                this.IsKeyboardFocusedWithin = this.IsKeyboardFocusWithin;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                base.OnIsKeyboardFocusWithinChanged(e);
            }
        }

        protected override void OnPreviewMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A non-focusable box marks right-button up as handled, so later handlers on the route
            // skip it; base is still called.
            if (!this.Focusable)
            {
                e.Handled = true;
            }
            base.OnPreviewMouseRightButtonUp(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // With IsEnableOutFocusByEnterForJPCulture off and a Japanese input language, Enter
            // and Escape return without calling base, so Escape does not restore the text either.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Escape)
            {
                if (!this.IsEnableOutFocusByEnterForJPCulture && System.Windows.Input.InputLanguageManager.Current.CurrentInputLanguage.Name.ToLower() == "ja-jp")
                {
                    return;
                }
            }

            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                if (!this.IsEnableOutFocusByEnterForJPCulture && System.Windows.Input.InputLanguageManager.Current.CurrentInputLanguage.Name.ToLower() == "ja-jp")
                {
                    return;
                }

            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape reverts to the text recorded when focus arrived: focus with "abc", type
                // "abcd", press Escape and "abc" returns. Base still handles the key afterwards.
                this.Text = _lastText;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Snapshot that Escape restores; null until the box first gets keyboard focus.
        /// </summary>
        string _lastText;
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (this._lastText != this.Text)
                {
                    // When focus comes back from this box's own context menu, the earlier snapshot
                    // is kept, so edits made before opening the menu can still be undone with
                    // Escape.
                    if (e != null && e.OldFocus != null && e.OldFocus is ContextMenu && ((ContextMenu)e.OldFocus).PlacementTarget == this)
                    {
                        // Another component in this window is still nested in this class.
                    }
                    else
                    {
                        this._lastText = this.Text;
                    }
                }
            }
            finally
            {
                base.OnGotKeyboardFocus(e);
            }
        }

        /// <summary>
        /// Shared gate for every drag override; dragEvent is the matching TextBox handler.
        /// </summary>
        private void InvokeDragAction(Action<DragEventArgs> dragEvent, DragEventArgs e)
        {
            bool checkDataFormat = true;

            if (AllowDropType != null)
            {
                //OnDrop will be called only when allowType is not exist
                checkDataFormat = !e.Data.GetDataPresent(AllowDropType.ToString());
            }

            // The base handler runs only when both the format check and UseParentDragDropAction
            // pass; otherwise TextBox's own drag logic never sees the event.
            if (checkDataFormat && UseParentDragDropAction)
            {
                var baseArguments = IsEnableBaseAllowDrop ? e : new RoutedEventArgs(e.RoutedEvent, e.OriginalSource) as DragEventArgs;
                if (baseArguments != null)
                {
                    dragEvent(baseArguments);
                }
            }
        }

        /// <summary>
        /// Each override below hands its base handler to InvokeDragAction instead of calling it
        /// directly.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            InvokeDragAction(base.OnPreviewDrop, e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            InvokeDragAction(base.OnDrop, e);
        }

        protected override void OnPreviewDragLeave(DragEventArgs e)
        {
            InvokeDragAction(base.OnPreviewDragLeave, e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            InvokeDragAction(base.OnDragLeave, e);
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            InvokeDragAction(base.OnPreviewDragEnter, e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            InvokeDragAction(base.OnDragEnter, e);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            InvokeDragAction(base.OnPreviewDragOver, e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            InvokeDragAction(base.OnDragOver, e);
        }
    }
}
