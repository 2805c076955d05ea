using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for SyncLog.xaml
	/// </summary>
	public partial class SyncLog
	{
		public SyncLogController Controller { get; private set; }

		public SyncLog()
		{
			InitializeComponent();
			BaseWindowDecorator decorator = new BaseWindowDecorator(this);
			DecorationOptions options = DecorationOptions.DefaultOptions;
			// The log window keeps the resize mode set in XAML.
			options.SetResizeMode = false;
			decorator.DecoreateWindow(options);
			Title = Properties.Resources.SyncLog_Title;
			Controller = new SyncLogController(this);
		}
	}
}
