using System;
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Controller of the main window: its panels and their collapse state, the tray icon's menu,
	/// the title, and closing (hiding to the tray) versus really closing the program.
	/// </summary>
	public class MainFormController : BaseController<MainForm>
	{
		#region Static part

		/// <summary>
		/// The program's part of the window title, after the note and the user.
		/// </summary>
		public static string SpecificTitle { get; set; }

		/// <summary>
		/// Set from the command line (/minimized): the window starts in the tray.
		/// </summary>
		public static bool StartupMinimized { get; set; }

		/// <summary>
		/// Starts turning the clips queued in ClipQueue into notes; called before the window exists.
		/// </summary>
		public static void StartClipperPump()
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		public MainFormController(MainForm control) : base(control)
		{
			AddClickHandler(control.miOpen, miOpen_Click);
			AddClickHandler(control.miExit, miExit_Click);
			AddClickHandler(control.miNewNote, miNewNote_Click);
			AddClickHandler(control.miScreenClipping, miScreenClipping_Click);
			AddClickHandler(control.miSelectionClipping, miSelectionClipping_Click);
			AddClickHandler(control.miIconAndText, miToolsStyle_Click);
			AddClickHandler(control.miIconOnly, miToolsStyle_Click);
			AddClickHandler(control.miTextOnly, miToolsStyle_Click);
		}

		#region Events and properties

		/// <summary>
		/// Raised before the main window really closes (the program ends).
		/// </summary>
		public event Action BeforeReallyClose;

		/// <summary>
		/// True once the window is closing for good rather than hiding to the tray.
		/// </summary>
		public bool ReallyCloseWindow { get; private set; }

		/// <summary>
		/// Set by the note view switcher just before it changes the layout.
		/// </summary>
		public bool ToggleButtonPressed { get; set; }

		public bool QueryDefinitionVisible
		{
			get { return _control.pnlQueryDef.Visibility == Visibility.Visible; }
		}

		#endregion

		#region Panels

		public bool ItemListIsCollapsed()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool NoteListIsCollapsed()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public bool NoteViewIsCollapsed()
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Title, notes, tray

		public string GetApplicationTitle(string noteTitle)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// A note created from the command line is shown in a window of its own.
		/// </summary>
		public void CreateNoteCompleted(Note note)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// Shows the current global shortcuts in the tray menu's items.
		/// </summary>
		public void UpdateTrayMenuShortcuts()
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Closing

		public void Exit()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ReallyClose()
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion

		#region Menu handlers

		private static void miOpen_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ApplicationController.Instance.ShowForm();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private static void miExit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.Exit();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private static void miNewNote_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AppCommands.Instance.CreateNewNote();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void miScreenClipping_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Facade.ScreenCaptureManager.StartScreenCapture();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void miSelectionClipping_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Facade.ClipboardCaptureManager.CaptureClipboard();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The top panel's menu sets the toolbar's style: icon and text, icon only, text only.
		/// </summary>
		private void miToolsStyle_Click(object sender, RoutedEventArgs e)
		{
			throw new NotImplementedException("ROUND2B");
		}

		#endregion
	}
}
