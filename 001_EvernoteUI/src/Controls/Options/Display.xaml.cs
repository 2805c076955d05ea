/*
 * Options page for display settings: besides its markup it holds initial font and size values as
 * settable properties, in pairs for general text, the source list and the note list, which nothing
 * in this class reads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evernote.Core.Entities;

namespace Evernote.UI.Controls.Options
{
    /// <summary>
    /// Логика взаимодействия для Display.xaml
    /// </summary>
    public partial class Display : UserControl
    {
        public string InitialFont { get; set; }

        public double InitialSize { get; set; }

        public FontFamily InitialSourceListFont { get; set; }

        public FontSize InitialSourceListSize { get; set; }

        public FontFamily InitialNoteListFont { get; set; }

        public FontSize InitialNoteListSize { get; set; }

        public Display()
        {
            InitializeComponent();
        }
    }
}
