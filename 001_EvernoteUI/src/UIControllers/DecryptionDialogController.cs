/*
 * Runs the passphrase dialog for an encrypted region of a note. The constructor stores the note,
 * sets NoteId for the CloseOnNoteDeletedController base, and chooses a title for permanent
 * decryption or one-time display. OK asks ChromeEncryptionController to decrypt the current region
 * with the typed passphrase. A null result keeps the dialog open with an error message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
	public class DecryptionDialogController : CloseOnNoteDeletedController<DecryptionDialog>
	{
		private ChromeEncryptionController _controller;
		private readonly Note _note;

		/// <summary>
		/// note must not be null, since its Uid is read here.
		/// </summary>
		public DecryptionDialogController(DecryptionDialog control, bool permanently, Note note, ChromeEncryptionController controller) : base(control)
		{
			_controller = controller;
			_note = note;
			NoteId = note.Uid;
			SetTitle(permanently);

			AddClickHandler(control.btnOK, BtnOkClick);
			AddClickHandler(control.btnCancel, BtnCancelClick);
		}

		/// <summary>
		/// With no decrypted region, the dialog closes without setting DialogResult, so Result
		/// reads false; a null note does nothing.
		/// </summary>
		private void BtnOkClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if (_note != null)
				{
					if (_note.DecryptedRegion != null)
					{
						Control.Result = _controller.Decrypt(_note, _note.DecryptedRegion.CurrentEncryptionIndex, Control.txtPassphrase.Password);

						// Null means decryption failed: the passphrase is selected and refocused
						// for retyping, and the dialog stays open.
						if (Control.Result == null)
						{
							Control.lbLoginError.Content = Properties.Resources.DecryptionDialog_WrongPassword;
							Control.txtPassphrase.SelectAll();
							Control.txtPassphrase.Focus();
							return;
						}

						Control.DialogResult = true;
					}

					Close();
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		private void BtnCancelClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Control.DialogResult = false;
				Close();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		private void SetTitle(bool permanently)
		{
			try
			{
				if (permanently)
					Control.Title = Properties.Resources.DecryptionDialogPermanently_Title;
				else
					Control.Title = Properties.Resources.DecryptionDialogShowEncryptedText_Title;
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		public static DecryptionDialogController Create(bool permanently, Note note, ChromeEncryptionController controller)
		{
			DecryptionDialogController dialogController = new DecryptionDialog(permanently, note, controller).Controller;
			return dialogController;
		}

		public bool? ShowDialog(Window owner)
		{
			Control.Owner = owner;
			return Control.ShowCustomDialog();
		}

		/// <summary>
		/// True only when DialogResult was set true after a successful decrypt; null counts as
		/// false.
		/// </summary>
		public bool Result
		{
			get
			{
				return Control.DialogResult.GetValueOrDefault(false);
			}
		}

		/// <summary>
		/// Read directly from the box, so it holds whatever was typed last, including a rejected
		/// passphrase.
		/// </summary>
		public string Password
		{
			get
			{
				return Control.txtPassphrase.Password;
			}
		}
	}
}
