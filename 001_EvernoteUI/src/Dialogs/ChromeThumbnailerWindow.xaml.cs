/*
 * Hosts a ChromeControl in its own window. CreateChrome must run before the window loads, because
 * Window_Loaded adds the control as a visual child and Controller and Dispose read it. The
 * constructor also subscribes to application closing so the window closes itself.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;

#endregion

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Логика взаимодействия для ChromeThumbnailerWindow.xaml
	/// </summary>
	public partial class ChromeThumbnailerWindow : Window, IDisposable
	{
		#region Fields

		private static readonly object _syncInstance = new object();

		private ChromeControl _thumbnailer;

		#endregion

		#region Properties

		public ChromeController Controller
		{
			get { return _thumbnailer.Controller; }
		}

		#endregion

		#region Constructors

		public ChromeThumbnailerWindow()
		{
			// Construction of every instance is serialized on one static lock.
			lock ( _syncInstance )
			{
				InitializeComponent();
				
				ApplicationController.Instance.OnApplicationClosing+=Instance_OnApplicationClosing;
			}
		}

		#endregion

		#region Methods

		public void CreateChrome( NoteContentEditorType type )
		{
			_thumbnailer = new ChromeControl( type );
		}

		private void Instance_OnApplicationClosing(CancelEventArgs obj)
		{
			try
			{
				// Close goes through SafelyInvoker with this window's Dispatcher; any exception is
				// logged.
				var ac = new Action(() => Close());
				SafelyInvoker.Invoke(Dispatcher, ac);
			}
			catch ( Exception ex )
			{
				Logger.Instance.Error( ex );
			}
		}

		/// <summary>
		/// Добавление контрола визуального дерева окна диалога хрома-нотов
		/// </summary>
		private void Window_Loaded( Object sender,
		                            RoutedEventArgs e )
		{
			AddVisualChild( _thumbnailer );
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Requires CreateChrome to have been called; only the control's controller is
			// disposed.
			if ( _thumbnailer.Controller != null )
			{
				_thumbnailer.Controller.Dispose();
			}
		}

		#endregion

		#endregion
	}
}
