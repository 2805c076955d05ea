/*
 * Builds the paste-special dialog and hands it to a new PasteSpecDialogController; no reference to
 * the controller is kept here.
 */
using Evernote.UI.Controllers;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Evernote.UI.Dialogs
{
	public partial class PasteSpecDialog : ChromeDialog
	{
		public PasteSpecDialog()
		{
			this.InitializeComponent();
			new PasteSpecDialogController(this);
		}
	}
}
