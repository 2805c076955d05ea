/*
 * Controls the dialog where latitude, longitude and altitude are entered. The constructor makes an
 * empty Location the DataContext and wires the buttons, the resize and the three text boxes.
 * Commas typed in a box become dots. OK closes only when none of the boxes has a validation error;
 * otherwise it focuses the first bad one. Clear empties the boxes and pushes the empty values to
 * the bindings. When the window closes, the handler unsubscribes itself and raises Closed. Callers
 * use CreateDialog, then ShowDialog, then read Location.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Dialogs;

namespace Evernote.UI.UIControllers
{
    public class LocationDialogController : CloseOnNoteDeletedController<LocationDialog>
    {
        #region public properties
        public Location Location { get; set; }

        #endregion

        /// <summary>
        /// Explicit accessors store handlers in OnClose, and MethodImpl.Synchronized serializes
        /// adding and removing.
        /// </summary>
        public event EventHandler Closed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnClose += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnClose -= value;
            }
        }
        /// <summary>
        /// Backing delegate for Closed, invoked once by _control_Closed.
        /// </summary>
        private EventHandler OnClose;

        #region constructors

        public LocationDialogController(LocationDialog control)
            : base(control)
        {
            Location = new Location();
            // Bindings in the dialog read from and write to this Location.
            _control.DataContext = Location;

            AddClickHandler(_control.btnClear, btnClear_Click);
            AddClickHandler(_control.btnOk, btnOkCancel_Click);
            AddClickHandler(_control.btnCancel, btnOkCancel_Click);

            AddHandler(_control, FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(_control_SizeChanged));

            AddHandler(_control.txtLongitude, TextBoxBase.TextChangedEvent, new RoutedEventHandler(txtBox_TextChanged));
            AddHandler(_control.txtLatitude, TextBoxBase.TextChangedEvent, new RoutedEventHandler(txtBox_TextChanged));
            AddHandler(_control.txtAltitude, TextBoxBase.TextChangedEvent, new RoutedEventHandler(txtBox_TextChanged));

            _control.Closed += _control_Closed;
        }

        #endregion

        #region Handlers

        private void _control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                _control.UpdateLayout();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Replaces commas with dots, so "12,5" becomes "12.5", and restores caret and selection
        /// because replacing Text moves them. The replacement raises TextChanged again, but the new
        /// text has no comma, so it stops after one pass.
        /// </summary>
        private static void txtBox_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    TextBox textBox = (TextBox) sender;
                    if (textBox.Text.Contains(","))
                    {
                        int oldCaretIndex = textBox.CaretIndex;
                        int oldSelectionLength = textBox.SelectionLength;
                        int oldSelectionStart = textBox.SelectionStart;

                        textBox.Text = textBox.Text.Replace(',', '.');
                        textBox.CaretIndex = oldCaretIndex;
                        textBox.SelectionStart = oldSelectionStart;
                        textBox.SelectionLength = oldSelectionLength;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Detaches itself first so subscribers are notified only once per dialog.
        /// </summary>
        private void _control_Closed(object sender, EventArgs e)
        {
            try
            {
                _control.Closed -= _control_Closed;

                if (OnClose != null)
                {
                    OnClose(sender, e);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// TextBox.Text bindings update their source on lost focus by default, so focusing the
        /// button first commits typed text before HasError is read.
        /// </summary>
        private void btnOkCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((UIElement) sender).Focus();
                // Any button other than OK reports false.
                if (sender != _control.btnOk)
                    _control.DialogResult = false;
                if (sender == _control.btnOk)
                {
                    bool xOk = !(bool) _control.txtLongitude.GetValue(Validation.HasErrorProperty);
                    bool yOk = !(bool) _control.txtLatitude.GetValue(Validation.HasErrorProperty);
                    bool heightOk = !(bool) _control.txtAltitude.GetValue(Validation.HasErrorProperty);
                    if (xOk && yOk && heightOk)
                    {
                        _control.DialogResult = true;
                        _control.Close();
                    }
                    else
                    {
                        // Focus goes to the first invalid box in the order latitude, longitude,
                        // altitude.
                        TextBox focused = !yOk ? _control.txtLatitude : !xOk ? _control.txtLongitude : _control.txtAltitude;
                        if (focused != null)
                        {
                            focused.SelectAll();
                            focused.Focus();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Clear all fields or amend focus to invalid field
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // HasError is read before UpdateSource, so the box chosen for focus is the first,
                // in latitude, longitude, altitude order, that had an error before the empty
                // values were pushed.
                _control.txtAltitude.Text = _control.txtLatitude.Text = _control.txtLongitude.Text = string.Empty;
                var latitudeBinding = _control.txtLatitude.GetBindingExpression(TextBox.TextProperty);
                TextBox focusTextBox= null;
                if (latitudeBinding != null)
                {
                    focusTextBox = latitudeBinding.HasError ? _control.txtLatitude : focusTextBox;
                    latitudeBinding.UpdateSource();
                }
                var longitudeBinding = _control.txtLongitude.GetBindingExpression(TextBox.TextProperty);
                if (longitudeBinding != null)
                {
                    focusTextBox = longitudeBinding.HasError && focusTextBox == null ? _control.txtLongitude : focusTextBox;
                    longitudeBinding.UpdateSource();
                }
                var altitudeBinding = _control.txtAltitude.GetBindingExpression(TextBox.TextProperty);
                if (altitudeBinding != null)
                {
                    focusTextBox = altitudeBinding.HasError && focusTextBox == null ? _control.txtAltitude : focusTextBox;
                    altitudeBinding.UpdateSource();
                }

                if (focusTextBox != null)
                    focusTextBox.Focus();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        #endregion

        /// <summary>
        /// The dialog builds its own controller; this sets the owner and returns it.
        /// </summary>
        public static LocationDialogController CreateDialog(Window owner)
        {
            LocationDialog dialog = new LocationDialog { Owner = owner};

            return dialog.Controller;
        }

        /// <summary>
        /// Returns the custom dialog result: true only after a valid OK, false for other buttons.
        /// </summary>
        public bool? ShowDialog()
        {
            return _control.ShowCustomDialog();
        }
    }
}
