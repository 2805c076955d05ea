/*
 * Builds the location dialog. After the XAML loads, the window is decorated and given its
 * localized title from resources. It is then passed to a new LocationDialogController, which
 * Controller exposes.
 */
using Evernote.UI;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Evernote.UI.Dialogs
{
	public partial class LocationDialog : ChromeDialog
	{
		public LocationDialogController Controller
		{
			get;
			private set;
		}

		public LocationDialog()
		{
			this.InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			base.Title = Evernote.UI.Properties.Resources.LocationDialog_Title;
			this.Controller = new LocationDialogController(this);
		}
	}
}
