/*
 * Builds the clipping preferences window from its XAML, applies the shared window decoration and a
 * title from resources, then hands the window to its controller.
 */
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for ClippingPreferencesDialog.xaml
	/// </summary>
	public partial class ClippingPreferencesDialog
	{
		public ClippingPreferencesDialogController Controller { get; private set; }

		public ClippingPreferencesDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.ClippingPreferences_Title;
			// The controller is created last, once InitializeComponent has built the XAML
			// elements.
			Controller = new ClippingPreferencesDialogController(this);
		}
	}
}
