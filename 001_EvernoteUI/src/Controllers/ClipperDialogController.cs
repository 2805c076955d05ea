/*
 * Drives the toolbar of a clipper note dialog, where the tags, trash and mail buttons and a logo
 * each get an ImageBrush cut from a sprite image in the application resources. Mouse events move
 * each brush's viewbox between a normal, a hover and a pressed region. The constructor attaches
 * the mouse handlers and then sets the brushes. On mouse up the button goes back to normal and the
 * click is routed by sender: tags adds a tag entry box to the strip showing the created note, and
 * trash deletes that note through the note list controller. The note is set from outside through
 * the Note property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	public class ClipperDialogController : BaseController<ClipperNote>
	{
		/// <summary>
		/// The note the toolbar acts on; HandleClick compares its Uid and passes it to DeleteNote,
		/// so it must be set before tags or trash is clicked.
		/// </summary>
		private Note _createdNote;

		/// <summary>
		/// Viewbox regions in absolute pixels of the sprite image; the three states differ only in
		/// their X offset.
		/// </summary>
		private Rect _hoverRect;
		private Rect _normalRect;
		private Rect _pressedRect;

		public ClipperDialogController(ClipperNote control)
			: base(control)
		{
			SetHandlers();
			InitButtons();
		}

		public Note Note
		{
			get { return _createdNote; }
			set { _createdNote = value; }
		}

		#region Private methods

		private void SetHandlers()
		{
			try
			{
				MouseButtonEventHandler downHandler = new MouseButtonEventHandler(btn_MouseDown);
				MouseButtonEventHandler upHandler = new MouseButtonEventHandler(btn_MouseUp);
				MouseEventHandler enterHandler = new MouseEventHandler(btn_MouseEnter);
				MouseEventHandler leaveHandler = new MouseEventHandler(btn_MouseLeave);

				_control.btnTags.MouseDown += downHandler;
				_control.btnTrash.MouseDown += downHandler;
				_control.btnMail.MouseDown += downHandler;

				_control.btnTags.MouseUp += upHandler;
				_control.btnTrash.MouseUp += upHandler;
				_control.btnMail.MouseUp += upHandler;

				_control.btnTags.MouseEnter += enterHandler;
				_control.btnTrash.MouseEnter += enterHandler;
				_control.btnMail.MouseEnter += enterHandler;

				_control.btnTags.MouseLeave += leaveHandler;
				_control.btnTrash.MouseLeave += leaveHandler;
				_control.btnMail.MouseLeave += leaveHandler;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void InitButtons()
		{
			try
			{
				// Each state is a 204 by 34 window into the image, starting at x 0 for normal, 68
				// for hover and 102 for pressed, so changing the viewbox shows another part of the
				// same image.
				_normalRect = new Rect(0, 0, 204, 34);
				_hoverRect = new Rect(68, 0, 204, 34);
				_pressedRect = new Rect(102, 0, 204, 34);

				_control.btnTags.Fill = InitBrush("pnlToolBarTag", _normalRect);
				_control.btnTrash.Fill = InitBrush("DeleteNote", _normalRect);
				_control.btnMail.Fill = InitBrush("MailNote", _normalRect);
				// The logo gets the normal region but no mouse handlers, so it never changes
				// state.
				_control.btnEN.Fill = InitBrush("ENLogo", _normalRect);

			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Stretch None with left alignment and absolute viewbox units make the brush show only the
		/// viewbox region at natural size instead of scaling the whole image; a missing resource
		/// key fails here and InitButtons logs it, leaving the later buttons unfilled.
		/// </summary>
		private ImageBrush InitBrush(string resourceKey, Rect viewboxRect)
		{
			ImageBrush newBrush =
				new ImageBrush((ImageSource)Application.Current.Resources[resourceKey])
				{
					Stretch = Stretch.None,
					TileMode = TileMode.None,
					AlignmentX = AlignmentX.Left,
					ViewboxUnits = BrushMappingMode.Absolute,
					Viewbox = viewboxRect
				};

			return newBrush;
		}

		private void btn_MouseDown(object sender, MouseEventArgs e)
		{
			try
			{
				// The sender is the Rectangle the handler was attached to, and its Fill is the
				// brush set in InitButtons, so only this button's brush changes.
				Rectangle rect = (Rectangle) sender;
				ImageBrush brush = (ImageBrush) rect.Fill;
			
				brush.Viewbox = _pressedRect;

				((System.Windows.Window)_control.Parent).Tag = "closeButton";
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void btn_MouseUp(object sender, MouseEventArgs e)
		{
			try
			{
				Rectangle rect = (Rectangle)sender;
				ImageBrush brush = (ImageBrush)rect.Fill;
				// Goes back to normal, not hover, even though the pointer is still over the
				// button; hover returns on the next enter event.
				brush.Viewbox = _normalRect;

				// A click is recognised only on mouse up, after the visual reset.
				HandleClick(sender);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void HandleClick(object sender)
		{
			try
			{
				// Reference comparison against the control's button fields picks the action.
				if (sender == _control.btnTags)
				{
					// The tag strip showing the clipped note gets the entry box.
					NoteTagsViewController noteTagsViewController = (ExistingControllers.Instance.GetControllers<NoteTagsViewController>() ?? new List<NoteTagsViewController>())
						.FirstOrDefault(c => c.CurrentNote != null && c.CurrentNote.Uid == _createdNote.Uid);
					// If no tag strip is showing this note, the click does nothing.
					if (noteTagsViewController != null)
						noteTagsViewController.AddNewTagBox();
				}
				else if (sender == _control.btnTrash)
				{
					try
					{
						// The clipped note goes to the trash through the note list, which drops its row.
						NoteContainerController controller =
							ExistingControllers.Instance.GetController(typeof(NoteContainerController)) as NoteContainerController;
						// If no note list controller is registered, the trash click does nothing.
						if (controller != null)
						{
							controller.DeleteNote(_createdNote);
						}
					}
					catch (Exception ex)
					{
						Logger.Instance.Error(ex);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void btn_MouseEnter(object sender, MouseEventArgs e)
		{
			try
			{
				Rectangle rect = (Rectangle)sender;
				ImageBrush brush = (ImageBrush)rect.Fill;

				brush.Viewbox = _hoverRect;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		private void btn_MouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
				Rectangle rect = (Rectangle)sender;
				ImageBrush brush = (ImageBrush)rect.Fill;

				brush.Viewbox = _normalRect;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
		#endregion
	}
}
