/*
 * Hosts an ink editor as a WPF user control. The editor type chosen at construction is passed on
 * to the controller. The controller is created on the first Loaded event, so Controller,
 * GetCurrentNote and Dispose depend on that event having run. The parent StylableInkControl is
 * looked up lazily and cached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Controls
{
	public partial class InkControl: UserControl, IDisposable
	{
		#region fields

		private InkController _controller;

		#endregion

		public InkController Controller
		{
			get { return _controller; }
		}

		StylableInkControl _stylableInkControl;
	    private NoteContentEditorType _editorType;

		#region Ctor

		public InkControl( NoteContentEditorType noteContentEditorType )
		{
			InitializeComponent();
		    _editorType = noteContentEditorType;
		}

	    public InkControl()
            : this(NoteContentEditorType.IntegratedEditor)
	    {}

		#endregion

		public StylableInkControl GetStylableInkControl()
		{
			// The visual-tree search runs once; after a parent is found, the cached reference is
			// returned.
			if( _stylableInkControl == null )
				_stylableInkControl = VisualTreeUtils.GetParent<StylableInkControl>( this, true );

			return _stylableInkControl;
		}

		/// <summary>
		/// Hides the protected base method with a public one so outside code can add visual
		/// children.
		/// </summary>
		public new void AddVisualChild( Visual child )
		{
			base.AddVisualChild( child );
		}

		public Evernote.Core.Entities.Note GetCurrentNote()
		{
			return _controller.CurrentNote;
		}

		public void Dispose()
		{
			_controller.Dispose();
		}

		private bool _loaded = false;

		private void UserControl_Loaded( object sender, RoutedEventArgs e )
		{
		    try
		    {
		        // Loaded can fire more than once for the same control, so this guard keeps the
		        // controller from being created twice.
		        if( _loaded )
		            return;

		        if( _controller == null )
		        {
		            _controller = new InkController( this, _editorType );
		            _controller.ParentLoaded();
		        }

		        _loaded = true;
		    }
		    catch (Exception ex)
		    {
		        // Errors are logged and not rethrown; _loaded stays false, so a later Loaded event
		        // tries again.
		        Logger.Instance.Error(ex);
		    }
		}
	}
}
