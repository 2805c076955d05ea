using System.Windows;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for ConfirmMessageBox.xaml
	/// </summary>
	public partial class ConfirmMessageBox
	{
		public ConfirmMessageBoxController Controller { get; private set; }

		/// <summary>
		/// The button the user closed the box with; each button's Tag holds its result.
		/// </summary>
		public MessageBoxResult Result { get; set; }

		public ConfirmMessageBox()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.ConfirmMessageBox_Title;
			Controller = new ConfirmMessageBoxController(this);
		}
	}
}
