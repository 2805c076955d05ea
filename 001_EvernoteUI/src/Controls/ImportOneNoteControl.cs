using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.EvernoteServices;
using Evernote.UI.Services;
using Evernote.UI.Utils;
using Evernote.UI.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.UI.Converters;
using System.Windows.Markup;
using Evernote.UI.Controllers;
using Evernote.Core;

namespace Evernote.UI.Controls
{
	public partial class ImportOneNoteControl : UserControl
	{
		/// <summary>
		/// Only builds the XAML layout; the notebook combo box and section tree are not filled
		/// here.
		/// </summary>
		public ImportOneNoteControl()
		{
			InitializeComponent();
		}
	}
}
