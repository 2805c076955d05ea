#region

using Evernote.UI.UIControllers;
using System;

#endregion

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for DecryptionDialog.xaml
	/// </summary>
	public partial class DecryptionDialog : ChromeDialog
	{
		#region Properties

		/// <summary>
		/// Контроллер диалога декодирования заметки
		/// </summary>
		public DecryptionDialogController Controller
		{
			get;
			protected set;
		}

		/// <summary>
		/// Результат вызова - пароль для расшифровывания заметки
		/// </summary>
		public String Result
		{
			get;
			set;
		}

		#endregion

		/// <param name="permanently">Расшифровать заметку безвозвратно?</param>
		public DecryptionDialog( Boolean permanently,
		                         Evernote.Core.Entities.Note note,
		                         ChromeEncryptionController controller )
		{
			InitializeComponent();

			Controller = new DecryptionDialogController( this, permanently, note, controller );

			// Decoration happens after the controller exists and before focus, so Escape-closing
			// and the title are set before the dialog is shown.
			new BaseWindowDecorator( this ).DecoreateWindow();

			// Puts the caret in the passphrase box so the user can type straight away.
			txtPassphrase.Focus();
		}
	}
}
