using System;
using System.Windows;
using System.Windows.Media;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Interaction logic for NoteView.xaml: a note's title, notebook, tags and details above its
    /// text or ink editor.
    /// </summary>
    public partial class NoteView
    {
        public NoteViewController Controller { get; private set; }

        /// <summary>
        /// When true, the view creates the hidden editors that print notes and draw their
        /// thumbnails once it is loaded (the main window's view does).
        /// </summary>
        public bool CreatePrinterAndThumbnailer { get; set; }

        public ChromeControl Printer { get; set; }

        public ChromeControl Thumbnailer { get; set; }

        public InkControl InkThumbnailer { get; set; }

        /// <summary>
        /// Raised for data dropped on the view, dragged over it (with the pointer position) and
        /// dragged out of it.
        /// </summary>
        public event Action<IDataObject> NoteViewDrop;
        public event Action<object, IDataObject, double, double> NoteViewDragOver;
        public event Action<IDataObject> NoteViewDragLeave;

        public NoteView()
        {
            InitializeComponent();
            Controller = new NoteViewController(this);
        }

        public void OnNoteViewDrop(IDataObject dataObject)
        {
            if (NoteViewDrop != null)
                NoteViewDrop(dataObject);
        }

        public void OnNoteViewDragOver(object sender, IDataObject dataObject, double x, double y)
        {
            if (NoteViewDragOver != null)
                NoteViewDragOver(sender, dataObject, x, y);
        }

        public void OnNoteViewDragLeave(IDataObject dataObject)
        {
            if (NoteViewDragLeave != null)
                NoteViewDragLeave(dataObject);
        }

        /// <summary>
        /// Lets the controller attach the hidden printer and thumbnailer editors to this view.
        /// </summary>
        public new void AddVisualChild(Visual child)
        {
            base.AddVisualChild(child);
        }
    }
}
