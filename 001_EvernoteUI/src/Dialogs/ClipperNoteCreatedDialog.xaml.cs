#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Tools;
using Evernote.Utilities.Management;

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
