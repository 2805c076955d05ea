/*
 * Runs the passphrase dialog for encryption. Two radio buttons choose between a new passphrase and
 * the previous session's passphrase, and the choice enables or disables the re-enter and hint
 * fields and fills the hint with the stored old hint. OK validates length, then either the
 * re-entry match or the old passphrase's ability to decrypt. On success it writes the passphrase
 * and mode to Facade.EncryptionManager and closes with DialogResult true.
 */
using System;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Controller for one encryption passphrase dialog; everything it decides is written back
    /// through Facade.EncryptionManager.
    /// </summary>
    public class EncryptionDialogController : CloseOnNoteDeletedController<EncryptionDialog>
    {
        /// <summary>
        /// Passphrases shorter than four characters are rejected, so "abc" fails and "abcd" passes.
        /// </summary>
        private const int MinPassLen = 4;
        /// <summary>
        /// Read once at construction; stays null if the lookup throws, and is shown only in
        /// reuse-old mode.
        /// </summary>
        private string _oldPassHint = null;

        public EncryptionDialogController(EncryptionDialog control)
            : base(control)
        {
            InitOldPasswordSettings();

            AddHandler(_control.rbNewPassphrase, RadioButton.CheckedEvent, new RoutedEventHandler(rbPassphrase_Checked));
            AddHandler(_control.rbUseOldPassphrase, RadioButton.CheckedEvent, new RoutedEventHandler(rbPassphrase_Checked));
            AddClickHandler(_control.btnOK, btnOK_Click);
            AddClickHandler(_control.btnCancel, btnCancel_Click);

            // The radio of the starting mode is checked, so ValidatePass reads the mode, and the
            // radio handler is called directly to apply the enable state and hint for it.
            if (Facade.EncryptionManager.UsePreviousSessionPass)
            {
                _control.rbUseOldPassphrase.IsChecked = true;
                rbPassphrase_Checked(_control.rbUseOldPassphrase, null);
            }
            else
            {
                _control.rbNewPassphrase.IsChecked = true;
                rbPassphrase_Checked(_control.rbNewPassphrase, null);
            }
            _control.txtPassphrase.Focus();
        }

        /// <summary>
        /// Failures are logged and leave _oldPassHint null, so the dialog still opens.
        /// </summary>
        private void InitOldPasswordSettings()
        {
            try
            {
                _oldPassHint = Facade.EncryptionManager.GetOldPassphraseHint();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The mode comes from which radio is the sender, so the constructor can call this directly
        /// with a null event argument.
        /// </summary>
        void rbPassphrase_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                bool useOldPass = (sender == _control.rbUseOldPassphrase);
                _control.txtReenter.IsEnabled = !useOldPass;
                _control.lblReenter.IsEnabled = !useOldPass;
                _control.lblHint.IsEnabled = !useOldPass;
                _control.txtHint.IsEnabled = !useOldPass;
                _control.txtHint.Text = useOldPass ? _oldPassHint : string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _control.Close();
        }

        /// <summary>
        /// The passphrase is stored only when chkUsePassphrase is checked, otherwise null, while
        /// the reuse-old flag is stored either way.
        /// </summary>
        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (ValidatePass())
            {
                Facade.EncryptionManager.CurrentPassphrase = _control.chkUsePassphrase.IsChecked.GetValueOrDefault(false)
                                                                  ? _control.txtPassphrase.Password
                                                                  : null;
                Facade.EncryptionManager.UsePreviousSessionPass = _control.rbUseOldPassphrase.IsChecked.GetValueOrDefault(false);

                _control.DialogResult = true;
                _control.Close();
            }
        }

        /// <summary>
        /// Checks in order: empty, under MinPassLen, then the mode check, which is a matching
        /// re-entry for a new passphrase or a successful TryDecryptWithOldPwd for the old one. Each
        /// failure shows a message and focuses the field at fault, and any exception counts as
        /// invalid.
        /// </summary>
        private bool ValidatePass()
        {
            try
            {
                if (string.IsNullOrEmpty(_control.txtPassphrase.Password))
                {
                    ShowMessageBox(Resources.EncryptionDialog_EmptyPass);
                    _control.txtPassphrase.Focus();
                    return false;
                }
                if (_control.txtPassphrase.Password.Length < MinPassLen)
                {
                    ShowMessageBox(Resources.EncryptionDialog_MinPassLen);
                    _control.txtPassphrase.SelectAll();
                    _control.txtPassphrase.Focus();
                    return false;
                }
                if (_control.rbNewPassphrase.IsChecked.GetValueOrDefault(false))
                {
                    if (_control.txtPassphrase.Password != _control.txtReenter.Password)
                    {
                        ShowMessageBox(Resources.EncryptionDialog_ReenterPwdMismatch);
                        _control.txtReenter.SelectAll();
                        _control.txtReenter.Focus();
                        return false;
                    }
                    else
                        return _control.txtPassphrase.Password == _control.txtReenter.Password;
                }
                else
                {
                    if (!Facade.EncryptionManager.TryDecryptWithOldPwd(_control.txtPassphrase.Password))
                    {
                        ShowMessageBox(Resources.EncryptionDialog_PassMismatch);
                        _control.txtPassphrase.SelectAll();
                        _control.txtPassphrase.Focus();
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Shows a modal OK box owned by the top window.
        /// </summary>
        private void ShowMessageBox(string message)
        {
            MessageBoxController mbController = MessageBoxController.CreateOkMessageBox(GetTopWindow(), message, true);
            mbController.ShowDialog();
        }
    }
}
