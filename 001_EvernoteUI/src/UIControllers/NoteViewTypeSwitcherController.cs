/*
 * Keeps the note-list view switcher in step with ApplicationContext.ViewType and applies a clicked
 * view. A click selects the view in NoteContainerController and stores it. For Grid view it
 * restores the saved star-sized panel heights, then it refreshes the column headers. Nothing
 * happens when no container controller exists.
 */
using Evernote.UI.Controls;
using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.UI.Entities;
using System.Windows;
using Evernote.Core.Entities;

namespace Evernote.UI.UIControllers
{
	class NoteViewTypeSwitcherController : BaseController<NoteViewTypeSwitcher>
	{
		public NotesViewType Check
		{
			get { return _control.Check; }
			set { _control.Check = value; }
		}

		public NoteViewTypeSwitcherController(NoteViewTypeSwitcher control)
			: base(control)
		{
			Check = ApplicationContext.ViewType;

			control.buttonViewClick += OnButtonViewClick;
		}

		/// <summary>
		/// ToggleButtonPressed is set before SelectView. If no MainFormController exists, the
		/// exception is logged.
		/// </summary>
		private static void OnButtonViewClick(object viewType)
		{
			try
			{
				var noteContainerController = (NoteContainerController)ExistingControllers.Instance.GetController(typeof(NoteContainerController));

				if (noteContainerController != null)
				{
					var mainFormController = ExistingControllers.Instance.GetController<MainFormController>();
					mainFormController.ToggleButtonPressed = true;
					
					noteContainerController.SelectView((NotesViewType)viewType);
					ApplicationContext.ViewType = (NotesViewType)viewType;

					if (ApplicationContext.ViewType == NotesViewType.Grid)
					{
						mainFormController.Control.pnlNotesViewHeight.Height = new GridLength(ApplicationContext.PanelNotesViewHeight, GridUnitType.Star);
						mainFormController.Control.pnlNotesContainerHeight.Height = new GridLength(ApplicationContext.PanelNotesContainerHeight, GridUnitType.Star);
					}

					noteContainerController.SetColumnHeaders();
				}
			}
			catch (System.Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
	}
}
