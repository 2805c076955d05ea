#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;

#endregion

namespace Evernote.UI.Dialogs
{
	public partial class ClipperNoteCreatedDialog : Window
	{
		#region Constructors

		public ClipperNoteCreatedDialog( Note note )
		{
			InitializeComponent();
		}
		
		#endregion
	}
}
