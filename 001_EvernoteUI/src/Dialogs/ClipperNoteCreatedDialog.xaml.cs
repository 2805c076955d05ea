/*
 * Shows a window whose whole content is a ClipperNote control built for the given note, replacing
 * any content set by InitializeComponent.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;

#endregion

namespace Evernote.UI.Dialogs
{
	public partial class ClipperNoteCreatedDialog : Window
	{
		#region Constructors

		public ClipperNoteCreatedDialog( Note note )
		{
			InitializeComponent();
			// The clip toolbar acts on the note (ClipperDialogController).
			Content = new ClipperNote( note );
		}
		
		#endregion
	}
}
