using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Tasks;
using Evernote.UI.Tasks.UI;
using Evernote.UI.UpdaterBlock;
using Evernote.UI.Utils;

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
		public static string SpecificTitle { get; set; } = Resources.Application_Title;

		/// <summary>
		/// Set from the command line (/minimized): the window starts in the tray.
		/// </summary>
		public static bool StartupMinimized { get; set; }

		/// <summary>
		/// Starts turning the clips queued in ClipQueue into notes; called before the window exists.
		/// </summary>
		public static void StartClipperPump()
		{
			// Screen and selection clips and the pasted clipboard join the browser clips in the
			// queue; the queue is emptied on the UI thread, and again once a database is open.
			Facade facade = ApplicationController.Instance.Facade;
			facade.ScreenCaptureManager.ScreenCaptured += (image, title) => ClipQueue.Instance.Enqueue(new ScreenClipItem(image, title));
			facade.ClipboardCaptureManager.CaptureClipboardNow += () => ClipQueue.Instance.Enqueue(new ClipboardClipItem());
			facade.ClipboardCaptureManager.CaptureClipboardFailed += () => TaskProcessorController.Instance.PushTask(
				new ShowMessageBox { Text = Resources.Clipper_NoSelection, Button = MessageBoxButton.OK });
			// A web clip arriving while the exit question is open brings that question forward.
			ClipperController.ActivateErrorMessage += () => Application.Current.Dispatcher.BeginInvoke(new Action(AppCommands.Instance.ActivateExitMessage));
			Action pump = PumpClips;
			ClipQueue.Instance.NewClip += clip => Application.Current.Dispatcher.BeginInvoke(pump);
			facade.OnAfterDatabaseOpen += () => Application.Current.Dispatcher.BeginInvoke(pump);

			// The hidden window the browser clipper talks to has a thread and message loop of its
			// own.
			Thread clipperThread = new Thread(RunClipperWindow) { IsBackground = true };
			clipperThread.SetApartmentState(ApartmentState.STA);
			clipperThread.Start();
		}

		/// <summary>
		/// Clips wait in the queue while no database is open, then become notes in the order they
		/// came (NoteController puts them in the clipping notebook the preferences name, or else
		/// the selected one).
		/// </summary>
		private static void PumpClips()
		{
			try
			{
				Facade facade = ApplicationController.Instance.Facade;
				ClipItem clip;
				while (facade.Connected && (clip = ClipQueue.Instance.Dequeue()) != null)
				{
					NoteController.Instance.CreateNoteAsync(null, clip, NoteController.NoteCreatedAction.Regular, clip.IsBrowserItem ? ShowClipToolbar : (Action<Note>)null);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// A web clip's note gets the clip toolbar (tags, trash) in a window of its own, which
		/// closes with the main window.
		/// </summary>
		private static void ShowClipToolbar(Note note)
		{
			Action show = () => new ClipperNoteCreatedDialog(note) { Owner = BaseController.GetMainWindow() }.Show();
			Application.Current.Dispatcher.BeginInvoke(show);
		}

		private static void RunClipperWindow()
		{
			try
			{
				ClipperController clipper = ClipperController.CreateWindow();
				clipper.Control.Closed += (sender, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
				clipper.Show();
				Dispatcher.Run();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		#endregion

		public MainFormController(MainForm control) : base(control)
		{
			AddClickHandler(control.miOpen, miOpen_Click);
			AddClickHandler(control.miExit, miExit_Click);
			AddClickHandler(control.miNewNote, miNewNote_Click);
			AddClickHandler(control.miScreenClipping, miScreenClipping_Click);
			AddClickHandler(control.miSelectionClipping, miSelectionClipping_Click);
			control.NotifyIcon.Icon = ImageUtils.GetTrayIcon();
			AddClickHandler(control.miIconAndText, miToolsStyle_Click);
			AddClickHandler(control.miIconOnly, miToolsStyle_Click);
			AddClickHandler(control.miTextOnly, miToolsStyle_Click);

			control.container.Controller.ShouldChangeViewType += container_ShouldChangeViewType;
			control.Closing += control_Closing;
			AddLoadedHandler(control, control_Loaded);
			ApplicationController.Instance.ActivateForm += Instance_ActivateForm;
			Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
			ApplicationContext.DefaultNoteFontChanged += ApplicationContext_DefaultNoteFontChanged;
			ApplicationUpdater.Instance.UpdatesFound += Updater_UpdatesFound;
			ApplicationUpdater.Instance.UpdatesNotFound += Updater_UpdatesNotFound;
			ApplicationUpdater.Instance.StartCheckUpdatesTimer();
			control.Title = GetApplicationTitle(null);
			ApplyListFonts();
			ArrangePanels();
		}

		/// <summary>
		/// The side panel and the note list start in the fonts the options stored.
		/// </summary>
		private void ApplyListFonts()
		{
			string family;
			int size;
			ApplicationContext.GetDefaultFont(ApplicationContext.KeyDefaultSourceListFont, out family, out size);
			_control.SourceListFont = new System.Windows.Media.FontFamily(family);
			_control.SourceListFontSize = new FontSizes().Find(s => s.Pt == size) ?? _control.SourceListFontSize;
			ApplicationContext.GetDefaultFont(ApplicationContext.KeyDefaultNoteListFont, out family, out size);
			_control.NoteListFont = new System.Windows.Media.FontFamily(family);
			_control.NoteListFontSize = new FontSizes().Find(s => s.Pt == size) ?? _control.NoteListFontSize;
		}

		/// <summary>
		/// A new default note font (Options, Display) renames the default entry of the font menus,
		/// the editors' toolbars and the font dialogs, and the editors take it up.
		/// </summary>
		private static void ApplicationContext_DefaultNoteFontChanged(string fontFamily, int fontSize)
		{
			try
			{
				foreach (MainMenuController menu in ExistingControllers.Instance.GetControllers<MainMenuController>() ?? Enumerable.Empty<MainMenuController>())
				{
					menu.UpdateDefaultFont();
				}
				foreach (StylableChromeController editor in ExistingControllers.Instance.GetControllers<StylableChromeController>() ?? Enumerable.Empty<StylableChromeController>())
				{
					editor.UpdateDefaultFont();
				}
				foreach (ChromeContextMenuController menu in ExistingControllers.Instance.GetControllers<ChromeContextMenuController>() ?? Enumerable.Empty<ChromeContextMenuController>())
				{
					menu.UpdateDefaultFont();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// An update found by the Help menu's check or the timer is offered in the update dialog,
		/// with its release notes; a check the user started that finds none says so.
		/// </summary>
		private void Updater_UpdatesFound()
		{
			BeginInvoke(new Action<string>(ShowSoftwareUpdate), ApplicationUpdater.Instance.GetUpdateDescription());
		}

		private void ShowSoftwareUpdate(string description)
		{
			try
			{
				SoftwareUpdateController update = ExistingControllers.Instance.GetController<SoftwareUpdateController>();
				if (update != null)
				{
					update.ActivateNormalStateInternal();
					return;
				}
				update = SoftwareUpdateController.CreateForm(description);
				update.SetOwner(_control);
				if (_control.WindowState != WindowState.Minimized)
				{
					update.Control.Show();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void Updater_UpdatesNotFound()
		{
			BeginInvoke(new Action(() => MessageBoxController.CreateOkMessageBox(_control, Resources.Updater_UpdatesAreNotFound).ShowDialog()));
		}

		/// <summary>
		/// Once the window has its handle: the shortcuts of the main window and the global hot keys
		/// are set up, the user's database is opened (or the sign-in dialog shown), and /minimized
		/// puts the window in the tray.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				ShortcutController.Instance.InitMainFormInputBindings();
				RegisterHotKeys();
				UpdateTrayMenuShortcuts();
				if (!Facade.Connected)
				{
					ApplicationController.Instance.LogUserIn(true);
				}
				if (StartupMinimized)
				{
					_control.Hide();
				}
				SubscribeGestures();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Touch gestures, which the native helper reports from its own thread: a pinch zooms the
		/// note list's thumbnails, a pan scrolls the note shown.
		/// </summary>
		private void SubscribeGestures()
		{
			Facade.GestureManager.ZoomGesture += (x, y, zoomFactor) => BeginInvoke(new Action<double>(_control.container.Controller.ZoomByGesture), zoomFactor);
			Facade.GestureManager.PanGesture += (x, y, dx, dy) => BeginInvoke(new Action<int, int>(ScrollNote), dx, dy);
			Facade.GestureManager.Initialize();
		}

		private static void ScrollNote(int dx, int dy)
		{
			try
			{
				NoteViewController view = NoteViewController.GetFocusedOrIntegratedController;
				if (view != null && view.CurrentNoteEditor != null)
				{
					view.CurrentNoteEditor.ScrollContents(dx, dy);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void RegisterHotKeys()
		{
			IntPtr handle = new WindowInteropHelper(_control).Handle;
			HwndSource.FromHwnd(handle).AddHook(WndProc);
			Facade.HotKeysManager.MainWndHandle = handle;
			foreach (HotkeyActions action in Enum.GetValues(typeof(HotkeyActions)))
			{
				KeyMapInfo key = ApplicationContext.GetHotkeyInfo(action);
				if (IsHotKeyEnabled(action) && key != null && key.Key != Key.None)
				{
					Facade.HotKeysManager.RegisterKey(key.Key, key.Modifiers);
				}
			}
		}

		/// <summary>
		/// The screen clipping key is always on, the others as the options say.
		/// </summary>
		private static bool IsHotKeyEnabled(HotkeyActions action)
		{
			switch (action)
			{
				case HotkeyActions.CopySelection:
					return ApplicationContext.EnableGlobalCopySelectionHotKey;
				case HotkeyActions.NewNote:
					return ApplicationContext.EnableGlobalNewNoteHotKey;
				case HotkeyActions.PasteClipboard:
					return ApplicationContext.EnableGlobalPasteClipboardHotKey;
				case HotkeyActions.FindInEvernote:
					return ApplicationContext.EnableGlobalFindInEvernoteKey;
			}
			return true;
		}

		/// <summary>
		/// A global hot key pressed in any program runs its action on the window's thread, as the
		/// actions show the window and reset and focus the search box.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == (int)WinAPI.WM.HOTKEY)
			{
				HotKeyInfo info = Facade.HotKeysManager.GetHotKeyInfo(wParam.ToInt32());
				if (info != null)
				{
					try
					{
						new KeyboardHookTask(info.Key, info.Modifiers).Execute();
					}
					catch (Exception ex)
					{
						Logger.Instance.Error(ex);
					}
					handled = true;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Closing the window only hides it in the tray; the program ends through ReallyClose.
		/// </summary>
		private void control_Closing(object sender, CancelEventArgs e)
		{
			if (!ReallyCloseWindow)
			{
				e.Cancel = true;
				AppCommands.Instance.ToTray();
			}
		}

		/// <summary>
		/// The tray's Open, a second start of the program and the clipper bring the window (or the
		/// sign-in dialog standing in for it) to the front.
		/// </summary>
		private void Instance_ActivateForm()
		{
			Invoke(new Action(ShowWindow));
		}

		private void ShowWindow()
		{
			try
			{
				SignInWithVideoDialogController signIn = ExistingControllers.Instance.GetController<SignInWithVideoDialogController>();
				if (signIn != null)
				{
					signIn.ShowAndActivate();
					return;
				}
				_control.Show();
				BringParentWindowToTop();
				_control.Activate();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// After a sign-in the window comes back from where the sign-in dialog parked it (off
		/// screen) to the place, size and state ApplicationContext keeps.
		/// </summary>
		public void RestorePlacement()
		{
			_control.Left = ApplicationContext.LeftWindow;
			_control.Top = ApplicationContext.TopWindow;
			_control.Width = ApplicationContext.WidthWindow;
			_control.Height = ApplicationContext.HeightWindow;
			_control.WindowState = ApplicationContext.WindowState;
		}

		/// <summary>
		/// The user's name in the title follows the database opened.
		/// </summary>
		private void Facade_OnAfterDatabaseOpen()
		{
			BeginInvoke(new Action(() => _control.Title = GetApplicationTitle(null)));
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
			return _control.pnlSidePanelWidth.Width.Value == 0;
		}

		public bool NoteListIsCollapsed()
		{
			return _control.container.Visibility != Visibility.Visible;
		}

		public bool NoteViewIsCollapsed()
		{
			return (IsGridLayout ? _control.pnlNotesViewHeight.Height : _control.pnlNotesViewWidth.Width).Value == 0;
		}

		/// <summary>
		/// The grid view puts the note under the list (row 1), the other views beside it.
		/// </summary>
		private bool IsGridLayout
		{
			get { return Grid.GetRow(_control.noteView) == 1; }
		}

		private void container_ShouldChangeViewType(bool grid)
		{
			try
			{
				foreach (UIElement note in new UIElement[] { _control.noteView, _control.emptyStack })
				{
					Grid.SetRow(note, grid ? 1 : 0);
					Grid.SetColumn(note, grid ? 0 : 2);
					Grid.SetColumnSpan(note, grid ? 3 : 1);
				}
				Grid.SetColumnSpan(_control.container, grid ? 3 : 1);
				ArrangePanels();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Shows or collapses the search explanation, the side panel, the note list and the note
		/// as ApplicationContext keeps them, in the current layout, at their saved sizes.
		/// </summary>
		public void ArrangePanels()
		{
			bool grid = IsGridLayout;
			bool side = ApplicationContext.ShowLeftPanel;
			bool list = ApplicationContext.ShowMiddlePanel;
			bool note = ApplicationContext.ShowNotePanel;
			_control.pnlQueryDef.Visibility = ApplicationContext.ShowQuery ? Visibility.Visible : Visibility.Collapsed;
			_control.leftPanel.Visibility = _control.itemListSplitter.Visibility = side ? Visibility.Visible : Visibility.Collapsed;
			_control.pnlSidePanelWidth.Width = new GridLength(side ? ApplicationContext.PanelSidePanelWidth : 0);
			_control.container.Visibility = list ? Visibility.Visible : Visibility.Collapsed;
			_control.noteContainerSplitter.Visibility = !grid && list && note ? Visibility.Visible : Visibility.Collapsed;
			_control.pnlNotesContainerWidth.Width = new GridLength(grid || list ? ApplicationContext.PanelNotesContainerWidth : 0, GridUnitType.Star);
			_control.pnlNotesViewWidth.Width = new GridLength(grid || note ? ApplicationContext.PanelNotesViewWidth : 0, GridUnitType.Star);
			_control.pnlNotesContainerHeight.Height = new GridLength(!grid ? 1 : list ? ApplicationContext.PanelNotesContainerHeight : 0, GridUnitType.Star);
			_control.pnlNotesViewHeight.Height = new GridLength(grid && note ? ApplicationContext.PanelNotesViewHeight : 0, GridUnitType.Star);
		}

		#endregion

		#region Title, notes, tray

		public string GetApplicationTitle(string noteTitle)
		{
			// As ApplicationTitleConverter orders it: the note, the user, the program.
			string userName = ApplicationController.Instance.CurrentContext.UserName;
			return ((string.IsNullOrEmpty(noteTitle) ? string.Empty : noteTitle + " - ") +
				(string.IsNullOrEmpty(userName) ? string.Empty : userName + " - ") +
				SpecificTitle + " " + ApplicationConstants.Instance.AppStatus).Trim();
		}

		/// <summary>
		/// A note created from the command line is shown in a window of its own.
		/// </summary>
		public void CreateNoteCompleted(Note note)
		{
			Invoke(new Action<Note>(AppCommands.Instance.OpenNote), note);
		}

		/// <summary>
		/// Shows the current global shortcuts in the tray menu's items.
		/// </summary>
		public void UpdateTrayMenuShortcuts()
		{
			_control.miNewNote.InputGestureText = GetHotKeyText(HotkeyActions.NewNote);
			_control.miScreenClipping.InputGestureText = GetHotKeyText(HotkeyActions.CaptureScreen);
			_control.miSelectionClipping.InputGestureText = GetHotKeyText(HotkeyActions.CopySelection);
		}

		private static string GetHotKeyText(HotkeyActions action)
		{
			KeyMapInfo key = ApplicationContext.GetHotkeyInfo(action);
			return IsHotKeyEnabled(action) && key != null ? key.GetInputGestureText() : string.Empty;
		}

		#endregion

		#region Closing

		public void Exit()
		{
			ReallyClose();
		}

		/// <summary>
		/// Tells the program it is closing (editors save, the sync stops) unless that was done, then
		/// closes the window for good; App.form_Closed saves the session.
		/// </summary>
		public void ReallyClose()
		{
			if (!ApplicationController.Instance.IsShuttingDown)
			{
				CancelEventArgs closing = new CancelEventArgs();
				ApplicationController.Instance.FireApplicationClosing(closing);
				if (closing.Cancel)
				{
					return;
				}
			}
			if (!ItemListIsCollapsed())
			{
				ApplicationContext.PanelSidePanelWidth = _control.pnlSidePanelWidth.ActualWidth;
			}
			ReallyCloseWindow = true;
			Action beforeReallyClose = BeforeReallyClose;
			if (beforeReallyClose != null)
			{
				beforeReallyClose();
			}
			_control.Close();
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
				// As the global hot key does, the window comes out of the tray to show the note.
				ApplicationController.Instance.ShowForm();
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
			try
			{
				// The toolbar's controller keeps the style; the window checks the menu item.
				AppCommands.Instance.ChangeToolsStyle(sender == _control.miIconOnly ? ButtonsTypeEnum.IconOnly
					: sender == _control.miTextOnly ? ButtonsTypeEnum.TextOnly : ButtonsTypeEnum.IconAndText);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		#endregion
	}
}
