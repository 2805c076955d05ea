/*
 * A user control whose constructor only loads its markup-defined content.
 */
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using System.Windows;
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
	public partial class FindWithinNotePanel: UserControl
	{
		public FindWithinNotePanel()
		{
			this.InitializeComponent();
		}
	}
}
