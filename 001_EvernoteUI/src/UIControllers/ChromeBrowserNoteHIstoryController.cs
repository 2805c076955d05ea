/*
 * Browser controller for viewing a note's history that closes its window when the note is deleted,
 * when the database closes, or before the application closes. Each Initialize creates a new
 * note-deletion watcher for the control and resubscribes the database and shutdown events,
 * removing them first so repeated calls leave one subscription each. NoteId lives on the watcher
 * and reads 0 until a control is attached.
 */
using System;
using System.Windows;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;

namespace Evernote.UI.UIControllers
{
	public class ChromeBrowserNoteHistoryController : ChromeBrowserController
	{
		private CloseOnNoteDeletedController<ChromeBrowser> _coControllerOnNoteDeleted;

		public Guid NoteGUID { get; set; }

		public ChromeBrowserNoteHistoryController()
		{

		}

		public ChromeBrowserNoteHistoryController(ChromeBrowser control) : base(control)
		{
			Initialize(control);
		}

		/// <summary>
		/// The base attaches the control only when it differs from the current one, but Initialize
		/// here runs on every call and replaces the watcher.
		/// </summary>
		public override void SetChromeBrowserControl(ChromeBrowser control)
		{
			base.SetChromeBrowserControl(control);
			Initialize(control);
		}

		private void Initialize(ChromeBrowser control)
		{
			// Setup listenser for when notes deleted so we don't open a window for a deleted note
			_coControllerOnNoteDeleted = new CloseOnNoteDeletedController<ChromeBrowser>(control);

			Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
			ApplicationController.Instance.BeforeApplicationClosing -= Instance_BeforeApplicationClosing;
			Facade.OnAfterDatabaseClose += Facade_OnAfterDatabaseClose;
			ApplicationController.Instance.BeforeApplicationClosing += Instance_BeforeApplicationClosing;
		}

		/// <summary>
		/// These are static application events, so they must be dropped before the controller is
		/// released, or they keep it alive.
		/// </summary>
		private void UnsubscribeApplicationEvents()
		{
			Facade.OnAfterDatabaseClose -= Facade_OnAfterDatabaseClose;
			ApplicationController.Instance.BeforeApplicationClosing -= Instance_BeforeApplicationClosing;
		}

		public override void Dispose()
		{
			base.Dispose();
			// The base does nothing while the window is open; once it has run, the window is gone.
			if (Disposed)
			{
				UnsubscribeApplicationEvents();
			}
		}

		/// <summary>
		/// Drops the subscriptions before closing, so the close cannot trigger this handler again
		/// through the same events.
		/// </summary>
		private void Instance_BeforeApplicationClosing()
		{
			UnsubscribeApplicationEvents();
			SafeCloseParentWindow();
		}

		public int NoteId
		{
			get
			{
				if (_coControllerOnNoteDeleted != null)
				{
					return _coControllerOnNoteDeleted.NoteId;
				}
				return 0;
			}
			set
			{
				// A value set before any control is attached is discarded.
				if (_coControllerOnNoteDeleted != null)
				{
					_coControllerOnNoteDeleted.NoteId = value;
				}
			}
		}

		private void Facade_OnAfterDatabaseClose()
		{
			UnsubscribeApplicationEvents();
			SafeCloseParentWindow();
		}


		protected override void SubscribeChromeEvents()
		{
			base.SubscribeChromeEvents();
		}

		protected override void Decorate(BaseWindowDecorator decorator, DecorationOptions options)
		{
			options.ShowInTaskBar = true;
			base.Decorate(decorator, options);
		}
	}
}
