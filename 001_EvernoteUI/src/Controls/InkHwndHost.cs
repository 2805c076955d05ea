/*
 * Hosts a native "static" child window inside WPF and binds an InkWrapper to it when the window is
 * built. Most members forward to that wrapper, so they need BuildWindowCore to have run first.
 * LoadNote records the current note and hands its HTML to the wrapper. WndProc refits the wrapper
 * on resize, disposes it on quit, and forwards EN_UPDATE command notifications from the ink window
 * to subscribers. In Thumbnailer mode the host reports a fixed 800x800 size and registers itself
 * with ThumbnailController.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Evernote.Core.Entities;
using Evernote.UI.UIControllers;

using Evernote.UI.Utils;
using System.Drawing;
using System.Windows.Threading;
using System.Windows.Resources;
using Evernote.UI.Controllers;
using System.Drawing.Imaging;

using Evernote.Common.Utils;
using Evernote.Common;
using Evernote.Common.Logging;

using System.Diagnostics;
using System.Windows.Media;
using Evernote.Core;
using System.Windows.Media.Animation;

namespace Evernote.UI.Controls
{
	/// <summary>
	/// Receives the raw message and parameters of a forwarded WM_COMMAND notification.
	/// </summary>
	public delegate void InkEnUpdateReceivedEventHandler(object sender, int msg, int wParam, int lParam);

	public class InkHwndHost : HwndHost, IThumbnailCreator
	{
		#region Members (7)

		/// <summary>
		/// Compared with the high word of wParam in WM_COMMAND to detect an edit-update
		/// notification.
		/// </summary>
		public const int EN_UPDATE = 0x0400;

		private InkHwndHostController _controller;
		private InkWrapper _ink;
	    private readonly NoteContentEditorType _editorType;

		private Note _currentNote;

		private Action _handleCreated;

		private InkEnUpdateReceivedEventHandler _inkEnUpdateReceived;

		#endregion Members

		#region Properties (4)

	    public NoteContentEditorType NoteContentEditorType
	    {
            get { return _editorType; }
	    }

		public void DropCache( string url )
		{
			_ink.DropCache( url );
		}

		public void DropCache( RenewCacheReason reason )
		{
			_ink.PerformRenewCache( reason );
		}

		/// <summary>
		/// Translates the top-left and bottom-right corners into the owning window's coordinates.
		/// For example, a 300x200 host at window point (10,20) gives Rect(10,20,300,200). Returns
		/// Rect.Empty when the host is not in a window.
		/// </summary>
		public System.Windows.Rect GetBounds()
		{
            System.Windows.Window w = System.Windows.Window.GetWindow(this);
            if (w == null)
                return System.Windows.Rect.Empty;

            Rect r = new System.Windows.Rect(TranslatePoint(new System.Windows.Point(), w), TranslatePoint(new System.Windows.Point(ActualWidth, ActualHeight), w));
            return r;
		}

		public void SizeTo( int width, int height )
		{
			_ink.SizeTo( width, height );
		}

		public bool IsInkCreator
		{
			get { return true; }
		}

		public object Args { get; set; }

		#endregion Properties


		#region Ctors And Dtors (1)

        public InkHwndHost(NoteContentEditorType editorType)
		{
            _editorType = editorType;
			_controller = new InkHwndHostController( this );
		}

	    public InkHwndHost() : this(NoteContentEditorType.IntegratedEditor)
	    {}

		#endregion Constructors And Destructors

		#region Public Methods (6)

		public InkWrapper InkWrapper
		{
			get
			{
				return _ink;
			}
		}

		/// <summary>
		/// Hides the base property only for calls made through this type; BuildWindowCore and
		/// GetBounds use it, so a thumbnailer window is created 800 wide regardless of layout.
		/// </summary>
		new public double ActualWidth
		{
			get
			{
			    if (_editorType == NoteContentEditorType.Thumbnailer)
			    {
			        return 800;
			    }

                return base.ActualWidth;
			}
		}

		new public double ActualHeight
		{
			get
			{
                if (_editorType == NoteContentEditorType.Thumbnailer)
                {
                    return 800;
                }

                return base.ActualHeight;
			}
		}

		public void FitParent()
		{
			_ink.FitParent();
		}

		/// <summary>
		/// Both events attach straight to the wrapper, so subscribing before BuildWindowCore has
		/// created _ink throws.
		/// </summary>
		public event Action HtmlLoaded
		{
			add
			{
				this._ink.HtmlLoaded += value;
			}
			remove
			{
				this._ink.HtmlLoaded -= value;
			}
		}

		public event Action HtmlLoadFailed
		{
			add
			{
				this._ink.HtmlLoadFailed += value;
			}
			remove
			{
				this._ink.HtmlLoadFailed -= value;
			}
		}

		public System.Drawing.Image GetBitMap( ThumbnailArgs args)
		{
            return _ink.GetBitMap( args.ScaledWidth, args.ScaledHeight );
		}

		public void GetEmf( Metafile metafile, int width, int height )
		{
		}

		public System.Drawing.Size GetSize()
		{
			return _ink.GetPageRect();
		}

		public void LoadHTML( int uid, string s )
		{
			_ink.LoadHTML( uid, s );
		}

		public void LoadNote( Note note, DispatcherPriority priority )
		{
			// The note is stored before loading, so CurrentNote reflects the request even if the
			// load fails or no wrapper exists yet.
			_currentNote = note;
			LoadNoteInternal( note, priority );
		}

		public void LoadNote( Note note )
		{
			LoadNote( note, DispatcherPriority.Normal );
		}

		#endregion Public Methods

		#region Private Methods (3)

	    public Note CurrentNote
	    {
	        get
	        {
	            return _currentNote;
	        }
	    }

	    public event Action HandleCreated
	    {
	        // Synchronized accessors lock on the instance, serializing concurrent subscribe and
	        // unsubscribe calls.
	        [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
	            _handleCreated += value;
	        }
	        [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
	            _handleCreated -= value;
	        }
	    }
	    protected override HandleRef BuildWindowCore( HandleRef hwndParent )
		{
			// The window is sized from ActualWidth/ActualHeight at creation time and titled with
			// the editor type name.
			IntPtr hWnd = WinAPI.CreateWindowEx( 0, "static", NoteContentEditorType.ToString(),
				 WinAPI.Style.WS_CHILD,
				 0, 0, (int) ActualWidth, (int) ActualHeight,
				 hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, 0 );

		    // Every member that forwards to _ink depends on this assignment having happened.
		    _ink = new InkWrapper( hWnd, Dispatcher, _editorType );
            if (_editorType == NoteContentEditorType.Thumbnailer)
            {
                ThumbnailController.Instance.SetCreator(this, Dispatcher);
            }
            
			// Raise HandleCreated if there's someone listening
			if( _handleCreated != null )
				_handleCreated();

			return new HandleRef( null, hWnd );
		}

		readonly object _syncLoad = new object();
		private void LoadNoteInternal( Note note, DispatcherPriority priority )
		{
			try
			{
				if( note != null )
				{
					// Concurrent LoadNoteInternal calls are serialized on _syncLoad; a note is
					// loaded only if the wrapper exists.
					lock( _syncLoad )
					{
						if( _ink != null )
						{
							_ink.LoadHTML( note.Uid, note.HtmlContent, priority );
						}
					}
				}
				else
				{
					// A null note loads an empty document with uid 0, and only while the wrapper
					// exists and is not disposed.
					Logger.Instance.Debug("Note == null; loading <html></html>");
					if (_ink != null && !_ink.Disposed)
					{
						_ink.LoadHTML(0, "<html></html>");
					}
				}
			}
			catch( System.Exception ex )
			{
				Logger.Instance.Error(ex);
			}
		}

		protected override void DestroyWindowCore( HandleRef hwnd )
		{
			// Disposes the wrapper created in BuildWindowCore and drops the controller reference.
			InkWrapper.Dispose();
			_controller = null;
		}

		#endregion

		#region Events

		public event InkEnUpdateReceivedEventHandler OnInkEnUpdateReceived
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { _inkEnUpdateReceived += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { _inkEnUpdateReceived -= value; }
		}

		#endregion

		#region WndProce

		protected override IntPtr WndProc( IntPtr hwnd, int msg, IntPtr wParam,
			IntPtr lParam, ref bool handled )
		{
		    IntPtr intPtr;
		    try
		    {
		        // Only these three messages are acted on; every message still reaches base.WndProc
		        // afterwards unless an exception occurs.
		        switch (msg)
		        {

		            case (int) WinAPI.WinMessages.SIZE:
		                _ink.FitParent();
		                handled = true;
		                break;
		            case (int) WinAPI.WinMessages.QUIT:
		                _ink.Dispose();
		                break;
		            case (int) WinAPI.WinMessages.COMMAND:

		                // The high word of wParam holds the notification code and lParam the
		                // sender's handle. For example, wParam 0x04000001 has high word 0x0400 and
		                // matches, provided lParam is the ink window.
		                if (WinAPI.HiWord((int) wParam) == EN_UPDATE && lParam == InkWrapper.GetInkHwnd() &&
		                    (_inkEnUpdateReceived != null))
		                    _inkEnUpdateReceived(this, msg, (int) wParam, (int) lParam);

		                break;
		        }
		        intPtr = base.WndProc(hwnd, msg, wParam, lParam, ref handled);
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		        // On any exception the error is logged, the message is marked handled, and zero is
		        // returned instead of calling the base procedure.
		        handled = true;
		        return System.IntPtr.Zero;
		    }

		    
		    return intPtr;
		}

		#endregion
	}
}
