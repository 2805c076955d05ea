using System;
using System.Threading;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;
using Evernote.UI.UpdaterBlock;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Shows the release notes of the installed version in their dialog's browser.
	/// </summary>
	public class ReleaseNotesDialogController : BaseController<ReleaseNotesDialog>
	{
		public ReleaseNotesDialogController(ReleaseNotesDialog control) : base(control)
		{
			AddLoadedHandler(control, control_Loaded);
		}

		/// <summary>
		/// Loads the release notes into the dialog's browser.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			_control.Title = Resources.ReleaseNotes_Title;
			// The updater reads its manifest and the notes from the web, so not on this thread.
			ThreadPool.QueueUserWorkItem(LoadReleaseNotes);
		}

		private void LoadReleaseNotes(object state)
		{
			try
			{
				string releaseNotes = ApplicationUpdater.Instance.GetUpdateDescription();
				BeginInvoke(new Action<string>(ShowReleaseNotes), releaseNotes);
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}

		private void ShowReleaseNotes(string releaseNotes)
		{
			if (!Disposed && _control != null)
			{
				_control.wbReleaseNotes.DocumentText = releaseNotes;
			}
		}

		/// <summary>
		/// Shows the release notes over the main window.
		/// </summary>
		public static void ShowDialog()
		{
			ShowDialog(GetMainWindow());
		}

		public static void ShowDialog(Window owner)
		{
			ReleaseNotesDialog dialog = new ReleaseNotesDialog();
			if (owner != null)
			{
				dialog.Owner = owner;
			}
			dialog.ShowCustomDialog();
		}
	}
}
