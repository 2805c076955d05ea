/*
 * Release notes dialog. After loading its XAML, it has BaseWindowDecorator adjust its starting
 * position, then attaches a ReleaseNotesDialogController without keeping a reference to it.
 */
using Evernote.UI;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Markup;

namespace Evernote.UI.Dialogs
{
	public partial class ReleaseNotesDialog : ChromeDialog
	{
		public ReleaseNotesDialog()
		{
			this.InitializeComponent();
			BaseWindowDecorator.AdjustPositionAtStart(this);
			new ReleaseNotesDialogController(this);
		}
	}
}
