/*
 * Shows a clipped note: the constructor loads the markup, then creates a ClipperDialogController
 * for this control and hands it the given note.
 */
using System.Windows;
using System.Windows.Controls;
using Evernote.UI.Controllers;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for ClipperNote.xaml
    /// </summary>
    public partial class ClipperNote : UserControl
    {
        public ClipperNote(Note note)
        {
            InitializeComponent();
            new ClipperDialogController(this)
                {Note = note};
        }
    }
}
