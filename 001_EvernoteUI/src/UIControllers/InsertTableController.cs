/*
 * Runs the insert-table dialog, which asks for a row count, a column count and a width in percent
 * or pixels. Every edit of the three text boxes reruns validation: it colours the box border and
 * stores pass or fail as a bool in the box's Tag. The OK-enabled state and the button handler both
 * read those Tags. Start values come from ApplicationContext.TableValues, a
 * "rows;columns;width;unit" string, and OK writes the current values back in the same form so the
 * next dialog opens with them. Callers read ColumnsCount, RowsCount, TableWidth and
 * IsWidthInPixels after the dialog closes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Application=System.Windows.Application;
using Panel=System.Windows.Controls.Panel;

namespace Evernote.UI.UIControllers
{
    public class InsertTableController : CloseOnNoteDeletedController<InsertTableDialog>
    {
        /// <summary>
        /// Upper limits for rows and columns, enforced in txt_TextChanged; both are 30.
        /// </summary>
        public const int MaxTableRows = 30;
        public const int MaxTableColumns = 30;

        /// <summary>
        /// Matches digits only, including the empty string. Signs, spaces and decimal points fail,
        /// and empty input is rejected later by the range checks.
        /// </summary>
        private readonly Regex _textBoxRegex;
        private readonly SolidColorBrush _inactiveTextBoxBrush;

        public InsertTableController(InsertTableDialog dialog) : base(dialog)
        {
            _textBoxRegex = new Regex(@"^\d*$", RegexOptions.Compiled);
            // Border colour given back to a box once its value becomes valid again.
            _inactiveTextBoxBrush = new SolidColorBrush(Color.FromRgb(127, 157, 185));
            dialog.btnOK.Click += btn_Click;
            dialog.btnCancel.Click += btn_Click;

            // Makes Enter trigger OK.
            dialog.btnOK.IsDefault = true;
            dialog.btnCancel.IsDefault = false;
            dialog.btnOK.IsEnabled = true;
            dialog.tableSizeError.Visibility = Visibility.Collapsed;

            dialog.txtRowsCount.TextChanged += txt_TextChanged;
            dialog.txtColumnsCount.TextChanged += txt_TextChanged;

            dialog.txtTableWidth.TextChanged += txt_TextChanged;
            dialog.cmbWidthType.SelectionChanged += cmbWidthType_SelectionChanged;

            dialog.Icon = Application.Current.MainWindow.Icon;

            // Sizes the label column to the widest of the three localized labels.
            dialog.valuesLabels.Width = new GridLength(GetMaxLabelWidth());

            // Initialize tags
            dialog.txtColumnsCount.Tag = true;
            // Tags start true so SetBtnOkState can cast them before every box has been checked.
            // Setting the text in SetTableValues then raises TextChanged, which overwrites them
            // with real results.
            dialog.txtRowsCount.Tag = true;
            dialog.txtTableWidth.Tag = true;

            SetTableValues();
        }

        /// <summary>
        /// Measures the three label texts and returns the largest width. If measuring fails, it
        /// falls back to the column's current ActualWidth.
        /// </summary>
        private double GetMaxLabelWidth()
        {
            try
            {
                double width1 = Math.Max(AppCommands.Instance.GetLabelWidth(Resources.InsertTableDialog_Rows, _control.labelRows),
                                         AppCommands.Instance.GetLabelWidth(Resources.InsertTableDialog_Columns, _control.labelColumns));

                double width2 = Math.Max(width1, AppCommands.Instance.GetLabelWidth(Resources.InsertTableDialog_Width, _control.labelWidth));
                return width2;
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
            return _control.valuesLabels.ActualWidth;
        }

        #region HANDLERS

        /// <summary>
        /// Runs the digit-only test first, then a range test that overrides it for the box that
        /// changed. For example, rows "31" passes the regex but gets a red border because 31 &gt;
        /// 30. Width allows 1–100 in percent and 1–32767 in pixels.
        /// </summary>
        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox testedTextBox = (TextBox) sender;
                bool valid = _textBoxRegex.Match(testedTextBox.Text).Success;
                SetErrorState(testedTextBox, valid);

                if (testedTextBox == _control.txtColumnsCount)
                {
                    bool checkValidColCount = ColumnsCount != 0 && ColumnsCount <= MaxTableColumns;
                    SetErrorState(testedTextBox, checkValidColCount && valid);
                }

                if (testedTextBox == _control.txtRowsCount)
                {
                    bool checkValidRowCount = RowsCount != 0 && RowsCount <= MaxTableRows;
                    SetErrorState(testedTextBox, checkValidRowCount && valid);
                }

               
                if (testedTextBox == _control.txtTableWidth && _control.cmiPercents.IsSelected)
                {
                    SetErrorState(testedTextBox, TableWidth <= 100 && TableWidth > 0 && valid);
                }

                if (testedTextBox == _control.txtTableWidth && _control.cmiPixels.IsSelected)
                {
                    SetErrorState(testedTextBox, TableWidth > 0 && TableWidth <= 32767 && valid);
                }

                // The size warning shows when either count is above 30, separately from the box
                // borders.
                ShowError(ColumnsCount > MaxTableRows || RowsCount > MaxTableColumns);

                // Receives only the digit-only result; the range results reach SetBtnOkState
                // through the Tags.
                SetBtnOkState(valid);
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }

        }

        /// <summary>
        /// Rechecks the width whenever the unit changes, since "150" is valid in pixels but not in
        /// percent.
        /// </summary>
        private void cmbWidthType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txt_TextChanged(_control.txtTableWidth, null);
        }

        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// These read the live text, so empty, non-numeric or overflowing input gives 0. For
        /// example, "99999999999" fails to parse and gives 0.
        /// </summary>
        public int ColumnsCount
        {
            get { return ParseStringField(_control.txtColumnsCount.Text); }
        }

        public int RowsCount
        {
            get { return ParseStringField(_control.txtRowsCount.Text); }
        }

        public int TableWidth
        {
            get { return ParseStringField(_control.txtTableWidth.Text); }
        }

        public bool IsWidthInPixels { get { return _control.cmiPixels.IsSelected; } }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// OK is enabled only when every Tag equals valid, no box is empty, and valid is true.
        /// Together that means all three Tags are true. For example, after a valid row edit, a
        /// width Tag still false keeps OK disabled.
        /// </summary>
        private void SetBtnOkState(bool valid)
        {
            try
            {
                _control.btnOK.IsEnabled =
                    ((Boolean) _control.txtColumnsCount.Tag != valid ||
                     (Boolean) _control.txtRowsCount.Tag != valid ||
                     (Boolean) _control.txtTableWidth.Tag != valid ||
                     _control.txtColumnsCount.Text.Length <= 0 ||
                     _control.txtRowsCount.Text.Length <= 0 ||
                     _control.txtTableWidth.Text.Length <= 0)
                        ? false
                        : valid;

                
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }


        /// <summary>
        /// Grows the warning row from 10 to 29 and the window from 190 to 209 to make room for the
        /// message, and reverses this when it hides.
        /// </summary>
        private void ShowError(bool show)
        {
            try
            {
                if (show)
                {
                    _control.tableSizeError.Visibility = Visibility.Visible;
                    _control.warningRow.Height = new GridLength(29.0);
                    _control.Height = 209.0;
                }
                else
                {
                    _control.tableSizeError.Visibility = Visibility.Collapsed;
                    _control.warningRow.Height = new GridLength(10.0);
                    _control.Height = 190.0;
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Invalid boxes get a red 2px border, valid ones the normal 1px border. The Tag records
        /// the result for SetBtnOkState and btn_Click.
        /// </summary>
        private void SetErrorState(TextBox textBox, bool valid)
        {
            if (!valid)
            {
                textBox.BorderBrush = Brushes.Red;
                textBox.BorderThickness = new Thickness(2);
            }
            else
            {
                textBox.BorderBrush = _inactiveTextBoxBrush;
                textBox.BorderThickness = new Thickness(1);
            }
            textBox.Tag = valid;
        }

        /// <summary>
        /// With no saved values, the defaults are 5 rows, 5 columns and 80 percent. A saved string
        /// is split on ';' and parts 0–3 are read; empty parts fall back to the defaults. Fewer
        /// than four parts throws, is logged, and leaves the boxes already set. Unit "0" selects
        /// pixels; "1", empty or anything else selects percent.
        /// </summary>
        private void SetTableValues()
        {
            try
            {
                if (String.IsNullOrEmpty(ApplicationContext.TableValues))
                {
                    _control.txtRowsCount.Text = "5";
                    _control.txtColumnsCount.Text = "5";
                    _control.txtTableWidth.Text = "80";
                    _control.cmiPercents.IsSelected = true;
                }
                else
                {
                    string tableValues = ApplicationContext.TableValues;
                    string[] values = tableValues.Split(';');
                    _control.txtRowsCount.Text = !string.IsNullOrEmpty(values[0]) ? values[0] : "5";
                    _control.txtColumnsCount.Text = !string.IsNullOrEmpty(values[1]) ? values[1] : "5";
                    _control.txtTableWidth.Text = !string.IsNullOrEmpty(values[2]) ? values[2] : "80";
                    if (string.IsNullOrEmpty(values[3]))
                        _control.cmiPercents.IsSelected = true;
                    else
                    {
                        switch (values[3])
                        {
                            case "1":
                                _control.cmiPercents.IsSelected = true;
                                break;
                            case "0":
                                _control.cmiPixels.IsSelected = true;
                                break;
                            default:
                                _control.cmiPercents.IsSelected = true;
                                break;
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
        /// Stores the text exactly as typed plus the unit flag, for example "5;5;80;1" for five by
        /// five at 80 percent.
        /// </summary>
        private void SaveTableValues()
        {
            System.Text.StringBuilder strB = new System.Text.StringBuilder();
            strB.Append(_control.txtRowsCount.Text + ";");
            strB.Append(_control.txtColumnsCount.Text + ";");
            strB.Append(_control.txtTableWidth.Text + ";");
            strB.Append(_control.cmiPercents.IsSelected ? "1" : "0");
            ApplicationContext.TableValues = strB.ToString();
        }

        /// <summary>
        /// Cancel closes whenever the Tags are set, whatever their values. OK is ignored unless all
        /// three Tags are true. Values are saved only on OK, and DialogResult records which button
        /// was pressed.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool buttonOk = sender == _control.btnOK;
                if (_control.txtRowsCount.Tag == null || _control.txtColumnsCount.Tag == null || _control.txtTableWidth.Tag == null)
                    return;
                if (buttonOk && (!(bool)_control.txtRowsCount.Tag || !(bool)_control.txtColumnsCount.Tag || !(bool)_control.txtTableWidth.Tag))
                    return;

                if (buttonOk)
                {
                    SaveTableValues();
                }

                _control.DialogResult = buttonOk;
                _control.Close();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }

        }

        /// <summary>
        /// Returns 0 when the text does not parse as an Int32, which the range checks then treat as
        /// invalid.
        /// </summary>
        private int ParseStringField(string source)
        {
            int result;
            if (Int32.TryParse(source, out result))
                return result;
            return 0;
        }

        #endregion
    }
}
