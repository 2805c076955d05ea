using System.Windows.Controls;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for CheckSpellingDialog.xaml
	/// </summary>
	public partial class CheckSpellingDialog
	{
		public CheckSpellingDialogController Controller { get; private set; }

		public CheckSpellingDialog()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.CheckSpellingDialog_Title;
			Controller = new CheckSpellingDialogController(this);
		}

		/// <summary>
		/// The chosen suggestion becomes the replacement word, which the user may still edit.
		/// </summary>
		private void lbSuggestions_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (lbSuggestions.SelectedItem != null)
				txtCheckWord.Text = lbSuggestions.SelectedItem.ToString();
		}
	}
}
