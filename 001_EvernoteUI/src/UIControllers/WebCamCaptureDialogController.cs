/*
 * Runs a camera capture dialog. The constructor lists the attached cameras, preselects the one
 * remembered in ApplicationContext and wires the buttons; the Loaded handler then starts the
 * preview. Each start of a camera, whether on load, on a new pick or from the retry link, arms a
 * 100 ms timer whose single tick shows the video host and enables the buttons only if the camera
 * reports Previewing. The capture button switches between taking a snapshot and returning to live
 * preview, tracked in _captured. The add button turns the snapshot into a new note and closes the
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Evernote.UI.Dialogs;
using Evernote.Common.Logging;
using System.Windows.Threading;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using System.Collections.Generic;
using Evernote.Core.Entities;
using Evernote.UI.Entities;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
	public class WebCamCaptureDialogController : BaseController<WebCamCaptureDialog>
	{
		/// <summary>
		/// Set on load from the camera-presence check and used by InvalidateButtonsStates to enable
		/// the buttons.
		/// </summary>
		private Boolean _canCapture;
		/// <summary>
		/// True while a snapshot is shown instead of the live preview.
		/// </summary>
		private Boolean _captured;
		private readonly DispatcherTimer _tmr;

		public WebCamCaptureDialogController(WebCamCaptureDialog dialog)
			: base(dialog)
		{
			var selectedWebCamName = ApplicationContext.SelectedWebCam;
			var webCams = new List<string>();
			// Probes camera indices 0 to 24 and stops at the first one without a name, so a list
			// position equals the index later passed to CaptureVideo.
			for (var i = 0; i < 25; i++)
			{
				var name = WebCamViewWrapper.GetWebCamName(i);
				if (string.IsNullOrEmpty(name))
					break;
				webCams.Add(name);
			}
			_control.cbWebcams.ItemsSource = webCams;
			// Falls back to the first camera when no name is saved or the saved name is absent;
			// with saved "B" and list [A, B], index 1 is chosen.
			_control.cbWebcams.SelectedIndex =
				(string.IsNullOrEmpty(selectedWebCamName) || !webCams.Contains(selectedWebCamName) ? 0 : webCams.IndexOf(selectedWebCamName));
			// The picker is shown only when there are at least two cameras.
			_control.cbWebcams.Visibility = webCams.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
			_tmr = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
			_tmr.Tick += _tmr_Tick;
			_canCapture = true;
			AddClickHandler(_control.btnCapture, Capture);
			AddClickHandler(_control.btnAddToEvernote, AddToEvernote);
			AddClickHandler(_control.btnDiscard, Cancel);
			AddHandler(_control.txtHere, UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(control_RunLink));
			AddHandler(_control.cbWebcams, Selector.SelectionChangedEvent, new RoutedEventHandler(cbWebcams_SelectionChanged));
			AddLoadedHandler(_control, Loaded);
		}

		private void cbWebcams_SelectionChanged(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (_control.cbWebcams.SelectedItem != null)
				{
					// Saves the choice so the next dialog preselects it.
					ApplicationContext.SelectedWebCam = _control.cbWebcams.SelectedItem as string;
					SetWebCam();
				}
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void _tmr_Tick(Object sender, EventArgs e)
		{
			try
			{
				// Stopping in the tick makes the timer fire only once per SetWebCam call.
				_tmr.Stop();
				// Hidden rather than Collapsed keeps the host's layout space while no preview is
				// running.
				_control.webCamHost.Visibility = _control.webCamHost.WebCam.GetWebCamCaptureState() != WebCamViewWrapper.WebCamCaptureState.Previewing ? Visibility.Hidden : Visibility.Visible;
				var enabled = _control.webCamHost.Visibility == Visibility.Visible;
				_control.btnCapture.IsEnabled = enabled;
				_control.btnAddToEvernote.IsEnabled = enabled;
				_control.btnAddToEvernote.IsEnabled = enabled;
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void SetWebCam()
		{
			try
			{
				// A negative index, meaning no selection, falls back to camera 0.
				_control.webCamHost.WebCam.CaptureVideo(_control.cbWebcams.SelectedIndex < 0 ? 0 : _control.cbWebcams.SelectedIndex);
				_tmr.Start();
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		/// <summary>
		/// The link text inside the not-available message retries starting the camera.
		/// </summary>
		private void control_RunLink(Object sender, RoutedEventArgs e)
		{
			try
			{
				SetWebCam();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void AddToEvernote(Object sender, RoutedEventArgs e)
		{
			try
			{
				var data = _control.webCamHost.WebCam.GetSnapshotImage();
				NoteController.Instance.CreateNoteAsync(null, new ScreenClipItem(data));
				_control.Close();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		/// <summary>
		/// The timer is stopped before the camera is disposed, so no pending tick queries a
		/// disposed camera.
		/// </summary>
		public override void Dispose()
		{
			if (_tmr != null)
			{
				_tmr.Stop();
				_tmr.Tick -= _tmr_Tick;
			}
			_control.webCamHost.WebCam.Dispose();
			base.Dispose();
		}

		private void Loaded(object sender, RoutedEventArgs args)
		{
			try
			{
				// The presence check must run before InvalidateButtonsStates, which reads
				// _canCapture.
				_canCapture = WebCamViewWrapper.IsWebCamPresent;
				_control.btnCapture.Focus();
				InvalidateButtonsStates();
				SetWebCam();
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		private void InvalidateButtonsStates()
		{
			_control.btnCapture.IsEnabled = _canCapture;
			_control.btnAddToEvernote.IsEnabled = _canCapture;
			_control.btnCapture.Content = _captured ? Resources.WebCamCaptureDialog_ReCaptureBtn : Resources.WebCamCaptureDialog_CaptureBtn;
			// The not-available text is split on the <button> and </button> markers: the first
			// part goes to txbNotAvailable, the second to the link, and any later part to
			// txbRetry; "No camera. <button>Retry</button> now." gives three parts.
			var strings = Resources.WebCamCaptureDialog_WebCamNotAvailable.Split(new string[] { "<button>", "</button>" }, StringSplitOptions.None);
			var counter = 0;
			foreach (var s in strings)
			{
				switch (counter)
				{
					case 0:
						_control.txbNotAvailable.Text = s;
						break;
					case 1:
						_control.txtHere.Text = s;
						break;
					default:
						_control.txbRetry.Text = s;
						break;
				}
				counter++;
			}
			// The add button is shown only after a snapshot has been taken.
			_control.btnAddToEvernote.Visibility = _captured ? Visibility.Visible : Visibility.Collapsed;
		}

		private void Cancel(Object sender, RoutedEventArgs e)
		{
			try
			{
				_control.Close();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		private void Capture(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (_captured)
				{
					_control.webCamHost.WebCam.ShowPreview();
				}
				else
				{
					_control.webCamHost.WebCam.TakeSnapshot();
				}
				// Flipped after the camera call, so a throwing call leaves the state and button
				// labels unchanged.
				_captured = !_captured;
				InvalidateButtonsStates();
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
		}

		/// <summary>
		/// Blocks in ShowCustomDialog until the dialog ends; afterwards the owner is detached and
		/// the window closed.
		/// </summary>
		public static void ShowDialog()
		{
			var dialog = new WebCamCaptureDialog { Owner = GetMainWindow() };
			dialog.ShowCustomDialog();
			dialog.Owner = null;
			dialog.Close();
		}
	}
}
