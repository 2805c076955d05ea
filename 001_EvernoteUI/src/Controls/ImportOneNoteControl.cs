/*
 * A user control whose constructor only loads its markup-defined content; it adds no logic of its
 * own.
 */
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using Evernote.UI.Controllers;
using Evernote.Core;

namespace Evernote.UI.Controls
{
	public partial class ImportOneNoteControl : UserControl
	{
		public ImportOneNoteControl()
		{
			InitializeComponent();
		}
	}
}
