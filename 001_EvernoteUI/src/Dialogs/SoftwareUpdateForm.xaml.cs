using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for SoftwareUpdateForm.xaml: the found update's release notes in a
	/// browser, and the download's progress.
	/// </summary>
	public partial class SoftwareUpdateForm
	{
		public SoftwareUpdateController Controller { get; private set; }

		public SoftwareUpdateForm()
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			Title = Properties.Resources.SoftwareUpdateForm_Title;
			Controller = new SoftwareUpdateController(this);
		}

		public void SetProgress(double value)
		{
			progressBar.Value = value;
		}

		public void SetMaximumProgressValue(double maximum)
		{
			progressBar.Maximum = maximum;
		}
	}
}
