using Evernote.UI.Dialogs;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Controller of a notification window; BaseController.GetTopWindow never picks such a window.
	/// </summary>
	public class NotifyWindowController : BaseController<NotifyWindow>
	{
		public NotifyWindowController(NotifyWindow control) : base(control)
		{
		}
	}
}
