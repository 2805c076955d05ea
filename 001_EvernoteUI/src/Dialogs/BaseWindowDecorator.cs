/*
 * Sets up a WPF window as a dialog and moves dialogs so they fit inside a screen's working area.
 * DecoreateWindow sets the startup location, taskbar flag, icon, title and automation bindings on
 * the stored window. It also hooks Escape-to-close and a Closed handler that unhooks both again.
 * AdjustPositionAtStart attaches a static one-shot SizeChanged handler and stores the logical
 * owner in the window's Tag; on the first resize the handler reads Tag, or Owner, and calls
 * AdjustDialogPosition. Every AdjustDialogPosition overload ends in the five-argument one, which
 * centres over the owner and clamps to the working area.
 */
#region

using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.UI.Controllers;
using Evernote.UI.Utils;
using Evernote.UI.Properties;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;
using SystemInformation = System.Windows.Forms.SystemInformation;

#endregion

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Описывает возможности для декорирования модальных окон/диалогов
	/// </summary>
	public class BaseWindowDecorator
	{
		#region Fields

		/// <summary>
		/// The window every instance method acts on; the static members take their window as an
		/// argument instead.
		/// </summary>
		private readonly Window _window;

		/// <summary>
		/// Checked on each Escape press; DecoreateWindow resets it to true, so to turn it off set
		/// it to false after decorating.
		/// </summary>
		public Boolean AllowCloseOnEscape { get; set; }

		#endregion

		#region Constructors

		public BaseWindowDecorator( Window window )
		{
			_window = window;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Декорирование окна 
		/// </summary>
		public void DecoreateWindow( DecorationOptions options )
		{
			AllowCloseOnEscape = true;

			// A null startup location in the options falls back to CenterOwner.
			_window.WindowStartupLocation = options.WindowStartupLocation ?? WindowStartupLocation.CenterOwner;
			// When SetResizeMode is false, the window keeps whatever ResizeMode it already has.
			if ( options.SetResizeMode )
			{
				_window.ResizeMode = ResizeMode.NoResize;
			}
			_window.ShowInTaskbar = options.ShowInTaskBar;
			if ( options.SetTitle )
			{
				_window.Title = Resources.Application_Title;
			}
			_window.SnapsToDevicePixels = true;
			// Requires Application.Current.MainWindow to exist, since its icon is copied onto the
			// dialog.
			_window.Icon = Application.Current.MainWindow.Icon;

			// Both handlers point back to this decorator; _window_Closed removes them when the
			// window closes.
			_window.PreviewKeyDown += Window_PreviewKeyDown;

			_window.Closed+=_window_Closed;

			// An unnamed window gets its type name, e.g. ImportOneNoteDialog, so the automation ID
			// bound below is not empty.
			if ( String.IsNullOrEmpty( _window.Name ) )
			{
				_window.Name = _window.GetType().Name;
			}

			_window.SetBinding( AutomationProperties.AutomationIdProperty,
			                    new Binding
			                    {
				                    Source = _window,
				                    Path = new PropertyPath( "Name" )
			                    } );
			// Bound rather than copied, so a Title set after decorating, as ImportOneNoteDialog
			// does, still becomes the help text.
			_window.SetBinding( AutomationProperties.HelpTextProperty,
			                    new Binding
			                    {
				                    Source = _window,
				                    Path = new PropertyPath( "Title" )
			                    } );
		}

		/// <summary>
		/// Unhooks through the sender, which is the decorated window, and logs any exception
		/// instead of letting it leave the Closed event.
		/// </summary>
		void _window_Closed(Object sender, EventArgs e)
		{
			try
			{
				Window window = (Window) sender;
				if (window != null)
				{
					window.PreviewKeyDown -= Window_PreviewKeyDown;
					window.Closed -= _window_Closed;
				}
			}
			catch (Exception exc)
			{
				Logger.Instance.Error(exc);
			}
		}


		public void DecoreateWindow()
		{
			DecoreateWindow( DecorationOptions.DefaultOptions );
		}

		/// <summary>
		/// Подгоняет размер/расположение диалога по размеру экрана 
		/// </summary>
		public void AdjustPositionAtStart()
		{
			AdjustPositionAtStart( _window );
		}

		/// <summary>
		/// Undoes AdjustPositionAtStart before the first size change; after that the handler has
		/// already removed itself, and removing it again does nothing.
		/// </summary>
		public static void RemoveAdjustPositionAtStart( Window window )
		{
			window.SizeChanged -= _window_SizeChanged;
		}

		/// <summary>
		/// Подгоняет размер/расположение диалога по размеру экрана 
		/// </summary>
		public static void AdjustPositionAtStart( Window window )
		{
			AdjustPositionAtStart( window,
			                       null );
		}

		/// <summary>
		/// Подгоняет размер/расположение диалога по размеру экрана 
		/// </summary>
		public static void AdjustPositionAtStart( Window window,
		                                          Window logicalOwner )
		{
			// The position is fixed on the first SizeChanged, when ActualWidth and ActualHeight
			// are known; the handler is static, so no decorator instance is needed.
			window.SizeChanged += _window_SizeChanged;

			if ( logicalOwner != null )
			{
				// Tag carries the owner to _window_SizeChanged; with no owner given, the handler
				// uses Tag only if it already holds a Window, else Owner.
				window.Tag = logicalOwner;
			}
		}

		private static void _window_SizeChanged( Object sender,
		                                         SizeChangedEventArgs e )
		{
			try
			{
				var dialog = (Window) sender;
				if ( dialog == null )
				{
					return;
				}

				// Unsubscribes first, so the adjustment runs once for each AdjustPositionAtStart
				// call.
				dialog.SizeChanged -= _window_SizeChanged;

				AdjustDialogPosition( dialog,
				                      dialog.Tag as Window ?? dialog.Owner );
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		/// <summary>
		/// Writes Left/Top back only when a point comes back; the chain ends in the five-argument
		/// overload with the window's Owner.
		/// </summary>
		public static void AdjustDialogPosition( Window window )
		{
			Point? point = AdjustDialogPosition( window,
			                                     new Point
				                                     {
					                                     X = window.Left,
					                                     Y = window.Top
				                                     } );
			if ( point.HasValue )
			{
				window.Left = point.Value.X;
				window.Top = point.Value.Y;
			}
		}

		/// <summary>
		/// Only the active window closes, and the key is marked handled so nothing else reacts to
		/// that Escape.
		/// </summary>
		private void Window_PreviewKeyDown( Object sender,
		                                    KeyEventArgs e )
		{
			if ( AllowCloseOnEscape && e.Key == Key.Escape && _window.IsActive )
			{
				_window.Close();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Converts a point in relativeTo's coordinates to screen pixels; returns (0,0) when the
		/// visual has no HwndSource, e.g. before its window is shown.
		/// </summary>
		public static Point TransformToScreen( Point point,
		                                       Visual relativeTo )
		{
			var hwndSource = PresentationSource.FromVisual( relativeTo ) as HwndSource;
			if ( hwndSource == null )
			{
				return new Point();
			}
			var rootVisual = hwndSource.RootVisual;
			var transformToAncestor = relativeTo.TransformToAncestor( rootVisual );
			Point rootPoint = transformToAncestor.Transform( point );
			// Applies the root visual's own transform and offset on top of the path up to the
			// root.
			Matrix identity = Matrix.Identity;
			Transform transform = VisualTreeHelper.GetTransform( rootVisual );
			if ( transform != null )
			{
				identity = Matrix.Multiply( identity,
				                            transform.Value );
			}
			Vector offset = VisualTreeHelper.GetOffset( rootVisual );
			identity.Translate( offset.X,
			                    offset.Y );
			Point devicePoint = identity.Transform( rootPoint );
			// Scales device-independent units to pixels, e.g. 100 becomes 150 at 144 DPI.
			devicePoint = hwndSource.CompositionTarget.TransformToDevice.Transform( devicePoint );

			// Rounds half away from zero: 2.5 becomes 3 and −2.5 becomes −3.
			var screenPoint = new WinAPI.POINT
				             {
					             x = devicePoint.X > 0 ? (Int32) ( devicePoint.X + 0.5 ) : (Int32) ( devicePoint.X - 0.5 ),
					             y = devicePoint.Y > 0 ? (Int32) ( devicePoint.Y + 0.5 ) : (Int32) ( devicePoint.Y - 0.5 )
				             };

			// Adds the window's client-area origin to reach screen coordinates.
			WinAPI.ClientToScreen( hwndSource.Handle,
			                       ref screenPoint );
			return new Point( screenPoint.x,
			                  screenPoint.y );
		}

		public static void AdjustDialogPosition( Window window,
		                                         Window logicalOwner )
		{
			// ActualWidth/Height are rounded up, e.g. 399.2 becomes 400, so the dialog is never
			// measured smaller than it is.
			Point? point = AdjustDialogPosition( window,
			                                     new Point
				                                     {
					                                     X = window.Left,
					                                     Y = window.Top
				                                     },
			                                     (Int32) Math.Ceiling( window.ActualWidth ),
			                                     (Int32) Math.Ceiling( window.ActualHeight ),
			                                     logicalOwner );
			if ( point.HasValue )
			{
				window.Left = point.Value.X;
				window.Top = point.Value.Y;
			}
		}

		public static Point? AdjustDialogPosition( Window dialog,
		                                           Point point,
		                                           Window logicalOwner )
		{
			return AdjustDialogPosition( dialog,
			                             point,
			                             (Int32) Math.Ceiling( dialog.ActualWidth ),
			                             (Int32) Math.Ceiling( dialog.ActualHeight ),
			                             logicalOwner );
		}

		public static Point? AdjustDialogPosition( Window dialog,
		                                           Point point )
		{
			return AdjustDialogPosition( dialog,
			                             point,
			                             (Int32) Math.Ceiling( dialog.ActualWidth ),
			                             (Int32) Math.Ceiling( dialog.ActualHeight ) );
		}

		public static Point? AdjustDialogPosition( Window dialog,
		                                           Point point,
		                                           Int32 width,
		                                           Int32 height,
		                                           Window logicalOwner )
		{
			Rectangle workingScreenArea;
			// With no usable owner (null, hidden or minimized), the dialog is placed by
			// GeometryUtils.LocateAtCenter in the working area from GeometryUtils, and the startup
			// location is switched to Manual.
			if (
				( logicalOwner == null || !logicalOwner.IsVisible ||
				  ( logicalOwner.WindowState == WindowState.Minimized ) ) )
			{
				workingScreenArea = GeometryUtils.GetWorkingScreenAreaOrDefault( logicalOwner );
				dialog.WindowStartupLocation = WindowStartupLocation.Manual;
				return GeometryUtils.LocateAtCenter( workingScreenArea,
				                                     dialog ).ToSystemWindowsPoint();
			}
			Point logicalOwnerRankPoint;
			if ( logicalOwner != null )
			{
				// Centres over the owner: owner Left 100, ActualWidth 800 and dialog width 400
				// give X = (800 − 400) / 2 + 100 = 300.
				logicalOwnerRankPoint = new Point
					                        {
						                        X = ( logicalOwner.ActualWidth - width ) / 2 + logicalOwner.Left,
						                        Y = ( logicalOwner.ActualHeight - height ) / 2 + logicalOwner.Top
					                        };
			}
			else
			{
				logicalOwnerRankPoint = TransformToScreen( point,
				                                           dialog );
			}


			var x = logicalOwnerRankPoint.X;
			var y = logicalOwnerRankPoint.Y;

			var needCorrectPosition = false;
			Screen screen = null;
			// With several monitors, the working area is that of the screen GeometryUtils picks
			// for the owner and point, and the position always counts as corrected; with one
			// monitor the primary working area is used.
			if ( SystemInformation.MonitorCount > 1 )
			{
				needCorrectPosition = true;
				screen = GeometryUtils.GetWorkingScreen( logicalOwner,
				                                         (Int32) x,
				                                         (Int32) y );
			}
			var rectangle = screen != null
				              ? screen.WorkingArea
				              : SystemInformation.WorkingArea;

			// Pulls the dialog back when its right edge passes the working area: area X 0, Width
			// 1920, x 1700 and width 400 give 2100 > 1920, so x = 1520.
			if ( logicalOwnerRankPoint.X + width > rectangle.Width + rectangle.X )
			{
				x = rectangle.Width + rectangle.X - width;
				needCorrectPosition = true;
			}
			else if ( ( logicalOwnerRankPoint.X < 0 ) && ( SystemInformation.MonitorCount == 1 ) )
			{
				// Negative X is clamped to 0 only on a single monitor; with several monitors a
				// negative coordinate can lie on a screen left of the primary one. A right-edge
				// overflow wins because this is an else branch.
				x = 0;
				needCorrectPosition = true;
			}
			if ( logicalOwnerRankPoint.Y + height > rectangle.Height + rectangle.Y )
			{
				y = rectangle.Height + rectangle.Y - height;
				needCorrectPosition = true;
			}
			// Not an else branch: on one monitor, a negative starting Y overrides the bottom-edge
			// correction and gives y = 0.
			if ( ( logicalOwnerRankPoint.Y < 0 ) && ( SystemInformation.MonitorCount == 1 ) )
			{
				y = 0;
				needCorrectPosition = true;
			}
			// needCorrectPosition only switches the startup location to Manual; the point is
			// returned either way.
			if ( needCorrectPosition )
			{
				dialog.WindowStartupLocation = WindowStartupLocation.Manual;
			}
			return new Point
				   {
					   X = x,
					   Y = y
				   };
		}

		/// <summary>
		/// Uses the dialog's Owner as the logical owner.
		/// </summary>
		public static Point? AdjustDialogPosition( Window dialog,
		                                           Point point,
		                                           Int32 width,
		                                           Int32 height )
		{
			return AdjustDialogPosition( dialog,
			                             point,
			                             width,
			                             height,
			                             dialog.Owner );
		}

		#endregion
	}
}
