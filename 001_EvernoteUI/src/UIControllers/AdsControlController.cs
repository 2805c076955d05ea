/*
 * Shows a rotating 125×125 ad inside a WinForms web browser hosted in the ads control, with ad
 * ids, links, images and display times read from the database through the facade. Each ad's image
 * is written to a temp buffer folder and shown by a small HTML page that points at that file. A
 * dispatcher timer advances through the ad list, and each ad resets the timer to its own display
 * time. Database open, sync finish, suspend/resume, database close and the close button start,
 * pause, restore or stop this cycle. When the database gives no ads, a built-in GIF with an
 * application link is shown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.IO;
using Evernote.UI.Controls;
using Evernote.UI.Controllers;
using Evernote.Common;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.UI.Properties;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// This class doesn't work with BaseENObject directly. We get the Ads from the Ad tables
	/// and we don't even call the CheckListStatus function.
	/// </summary>
	public class AdsControlController : BaseController<AdsControl>
	{
		public const int	MaxTempAdsCount = 50;

		private const int	adWidth = 125;
		private const int	adHeight = 125;
		private const int	defaultDisplaySeconds = 60;

		/// <summary>
		/// Running count of files in the temp ads folder; it is set from disk at startup and after
		/// cleanup, and increased once per image written.
		/// </summary>
		private int			_initialAdsInDir;

		/// <summary>
		/// Position in _adsUids of the ad last requested by the timer.
		/// </summary>
		private int				 _idx;
		private int[]				_adsUids;
		private DispatcherTimer _changeAdTimer;
		private bool			_showAd;
		/// <summary>
		/// Timer enabled state saved at system suspend so resume can restore it.
		/// </summary>
		private bool			_beforeSuspendTimerState;
		private bool			_loaded;
		/// <summary>
		/// True until the first page is set through DocumentText; while true, navigation is allowed
		/// to proceed.
		/// </summary>
		private bool			_firstLoad = true;

		public AdsControlController ( AdsControl control )
			: base( control )
		{
			_idx = 0;
						
			_control.adsBrowser.AllowWebBrowserDrop = false;
			_control.adsBrowser.IsWebBrowserContextMenuEnabled = false;

			_control.adsBrowser.Height = adHeight;
			_control.adsBrowser.Width = adWidth;

			_control.adsBrowser.Navigating += new WebBrowserNavigatingEventHandler( adsBrowser_Navigating );
			_control.CloseBtnClicked += new Action( _control_CloseBtnClicked );

			// The timer must exist before InitAdControl runs below, because showing an ad restarts
			// it.
			_changeAdTimer = new DispatcherTimer( DispatcherPriority.ApplicationIdle );
			_changeAdTimer.Interval = TimeSpan.FromSeconds( defaultDisplaySeconds );
			_changeAdTimer.Tick += new EventHandler( m_changeAdTimer_Tick );

			Facade.OnAfterDatabaseOpen += new Action( OnAfterDatabaseOpen );
			Facade.SyncManager.SyncFinished += new SyncStartFinishEventHandler( SyncManager_SyncFinished );

			// Cleanup runs before the count, so the count holds only files that could not be
			// deleted.
			CleanupAdsBuffer();
			_initialAdsInDir = CalculateInitialAds();

			// When not yet connected, the first ad waits for the database-open or sync-finished
			// handlers.
			if ( Facade.Connected )
			{
				InitAdControl();
			}

			Facade.OnBeforeDatabaseClose += Facade_OnBeforeDatabaseClose;

			ApplicationController.Instance.SystemSuspended += Instance_SystemSuspended;
			ApplicationController.Instance.SystemResumed += Instance_SystemResumed;
		}

		void SyncManager_SyncFinished( IntPtr sync, SyncHints flags )
		{
			// Sync completion is marshalled through Invoke before the control is touched.
			Invoke( new Action( InitAdControl ) );
		}

		private void Instance_SystemResumed()
		{
			try
			{
				if ( _changeAdTimer != null )
				{
					// Restores only the saved state, so a timer stopped before suspend stays
					// stopped.
					_changeAdTimer.IsEnabled = _beforeSuspendTimerState;
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void Instance_SystemSuspended()
		{
			try
			{
				if ( _changeAdTimer != null )
				{
					_beforeSuspendTimerState = _changeAdTimer.IsEnabled;
					_changeAdTimer.Stop();
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void Facade_OnBeforeDatabaseClose( CloseDatabaseArguments obj )
		{
			try
			{
				if ( _changeAdTimer != null )
				{
					_changeAdTimer.Stop();
					// Dropping the id list makes the next tick wrap its index back to 0.
					_adsUids = null;
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void InitAdControl()
		{
			try
			{
				// if user is premium we request no ad
				if ( Facade.AccountDetailsManager.UserPrivilegeLevel <= UserPrivilegeLevel.FREE )
				{
					_showAd = true;
				}
				else
				{
					_showAd = Facade.AppSettingsManager.ShowAds;
				}

				if ( _showAd )
				{
					_control.adsBrowserHost.Visibility = Visibility.Visible;
					_control.Visibility = Visibility.Visible;
					DoShowAd();
				}
				else
				{
					if ( _control.IsLoaded )
					{
						_control.adsBrowserHost.Visibility = Visibility.Collapsed;
						_control.Visibility = Visibility.Hidden;
					}
					else
					{
						// we can't set visibility collapsed until it's not loaded. Otherwise control will be garbled.
						_control.Loaded += new RoutedEventHandler( control_Loaded );
					}
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void SetUpTimer( TimeSpan timeSpan )
		{
			try
			{
				if ( _changeAdTimer != null )
				{
					_changeAdTimer.Stop();
					// A zero span falls back to 60 seconds; stopping before starting restarts the
					// countdown from the full interval.
					_changeAdTimer.Interval = timeSpan == TimeSpan.Zero ? TimeSpan.FromSeconds( defaultDisplaySeconds ) : timeSpan;
					_changeAdTimer.Start();
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void control_Loaded( object sender, RoutedEventArgs e )
		{
			// The handler unsubscribes itself and is guarded, so the deferred hide runs at most
			// once.
			if ( _loaded )
				return;

			_control.adsBrowserHost.Visibility = Visibility.Collapsed;
			_control.Visibility = Visibility.Hidden;
			_control.Loaded -= control_Loaded;

			_loaded = true;
		}

		public bool ShowAd
		{
			get
			{
				return _showAd;
			}
			set
			{
				// Acts only on a change, using the same show and hide paths as InitAdControl.
				if ( _showAd != value )
				{
					_showAd = value;

					if ( _showAd )
					{
						_control.adsBrowserHost.Visibility = Visibility.Visible;
						_control.Visibility = Visibility.Visible;
						DoShowAd();
					}
					else
					{
						if ( _control.IsLoaded )
						{
							_control.adsBrowserHost.Visibility = Visibility.Collapsed;
							_control.Visibility = Visibility.Hidden;
						}
						else
						{
							// we can't set visibility collapsed until it's not loaded. Otherwise control will be garbled.
							_control.Loaded += new RoutedEventHandler( control_Loaded );
						}
					}
				}
			}
		}

		private void adsBrowser_Navigating( object sender, WebBrowserNavigatingEventArgs e )
		{
			// The first page load is let through; after that every navigation is cancelled.
			if ( _firstLoad )
			{
				return;
			}

			e.Cancel = true;

			if ( e.Url == null )
			{
				return;
			}

			// Only absolute http or https links go to Process.Start; about:blank and other schemes
			// are dropped because the navigation is already cancelled.
			if ( e.Url != new Uri( "about:blank" ) && e.Url.IsAbsoluteUri
				&& ( e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps ) )
			{
				System.Diagnostics.Process.Start( e.Url.AbsoluteUri );
			}
		}

		private void _control_CloseBtnClicked()
		{
			try
			{
				// if user is non premium we prompt "do you wnat to see ads say no to upgrade pro..."
				UserPrivilegeLevel priv = this.Facade.CurrentENBase.GetUserPrivilegeLevel();
				// Free users only get a prompt offering an upgrade, and their ads stay on whatever
				// they answer.
				if( priv <= UserPrivilegeLevel.FREE )
				{
					MessageBoxController ctrl = MessageBoxController.CreateHidePromotionsMessageBox( BaseController.GetMainWindow() );
					MessageBoxResult res = ctrl.ShowDialog();
					if( res == MessageBoxResult.Yes )
					{
						try
						{
							AccountDetailsManager.ProcessUpgradeAccount( SyncController.Instance.GetAuthToken() );
						}
						catch ( Exception exc )
						{
							Logger.Instance.Error( exc );
						}
					}
				}
				else
				{
					// Higher-level users hide the ads, stop rotation and save the choice to the
					// setting.
					_control.Visibility = Visibility.Hidden;

					_changeAdTimer.Stop();

					_showAd = false;
					Facade.AppSettingsManager.ShowAds = _showAd;
				}
			}
			catch( Exception e )
			{
				Logger.Instance.Error( e );
			}
		}

		private void OnAfterDatabaseOpen()
		{
			Invoke( new Action( InitAdControl ) );
		}

		private void m_changeAdTimer_Tick( object sender, EventArgs e )
		{
			try
			{
				// Wraps the index. With three ads, ticks request 1 and 2, then 3, which shows
				// nothing because it fails the length check in DoShowAd. The next tick sees 3 ≥ 3,
				// resets to -1, and requests 0.
				if ( _adsUids == null || _idx >= _adsUids.Length )
				{
					_idx = -1;
				}

				DoShowAd( _idx = _idx + 1 );
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void DoShowAd()
		{
			// Any ads from GetAds start at index 0; otherwise the built-in ad is shown.
			if ( LoadAdsFromDatabase() )
			{
				DoShowAd( 0 );
			}
			else
			{
				LoadAndShowDefaultAd();
			}
		}

		private void DoShowAd( int idx )
		{
			try
			{
				if ( Facade.Connected && idx < _adsUids.Length )
				{
					string url = Facade.CurrentENBase.GetAdDestinationUrl( _adsUids[ idx ] );
					string mime = Facade.CurrentENBase.GetAdImageType( _adsUids[ idx ] );
					// The timer is reset to this ad's seconds before the image is fetched, so
					// rotation continues even when no image data comes back.
					int secs = Facade.CurrentENBase.GetAdDisplaySeconds( _adsUids[ idx ] );
					SetUpTimer( TimeSpan.FromSeconds( secs ) );
					byte[] imgData;
					if ( Facade.CurrentENBase.GetAdImageData( _adsUids[ idx ], out imgData ) )
					{
						string html = BuildAdHtml( url, mime, imgData );
						Navigate( html );
					}
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private bool LoadAdsFromDatabase()
		{
			return Facade.CurrentENBase.GetAds( out _adsUids );
		}

		private void LoadAndShowDefaultAd()
		{
			try
			{
				SetUpTimer( TimeSpan.FromSeconds( defaultDisplaySeconds ) );

				byte[] imgData = null;

				// The resource image is saved as GIF bytes; if it is absent, imgData stays null,
				// BuildAdHtml fails on the write and returns its empty page.
				if ( Resources.AdBrowser_Default != null )
				{
					using ( MemoryStream ms = new MemoryStream() )
					{
						Resources.AdBrowser_Default.Save( ms, System.Drawing.Imaging.ImageFormat.Gif );
						imgData = ms.ToArray();
					}
				}

				string html = BuildAdHtml( ApplicationConstants.GetEvernoteLink( ApplicationConstants.EvernoteLink.EVERNOTE_AD ), "image/gif", imgData );

				Navigate( html );
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private void Navigate( string html )
		{
			try
			{
				if ( string.IsNullOrEmpty( html ) )
				{
					return;
				}

				if ( _control == null )
				{
					return;
				}

				if( _control.adsBrowser == null )
				{
					return;
				}

				HtmlDocument doc = _control.adsBrowser.Document;
				// The first page, or a browser with no document yet, goes through DocumentText;
				// after that each ad is written into a document from OpenNew.
				if ( doc == null || _firstLoad )
				{
					_control.adsBrowser.DocumentText = html;
					_firstLoad = false;
				}
				else
				{
					HtmlDocument docNew = doc.OpenNew( false );
					if ( docNew != null )
					{
						docNew.Write( html );
					}
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private string BuildAdHtml( string url, string mime, byte[] imgData )
		{
			try
			{
				// Once more than 50 files have been counted, the folder is emptied and recounted
				// before the new image is written. For example, at 51 files, cleanup brings the
				// count to 0 if every delete succeeds, and this write makes it 1.
				if ( _initialAdsInDir > MaxTempAdsCount )
				{
					CleanupAdsBuffer();
				}

				string adsBuffer = ApplicationConstants.TempAdsBufferDir;

				if ( !Directory.Exists( adsBuffer ) )
				{
					Directory.CreateDirectory( adsBuffer );
				}

				// A new GUID name per image keeps earlier files that may still be referenced from
				// being overwritten.
				string tmpImgName = Guid.NewGuid() + ".tmp";
				string imgDir = Path.Combine( adsBuffer, tmpImgName );

				File.WriteAllBytes( imgDir, imgData );
				_initialAdsInDir++;

				// The link and local file path are HTML-encoded, and the image is fixed at the
				// 125×125 ad size.
				string imgBuilder = string.Format( "<a href=\"{0}\"><img src=\"{1}\" width=\"{2}\" height=\"{3}\" border=\"0\"/></a>", System.Net.WebUtility.HtmlEncode( url ), System.Net.WebUtility.HtmlEncode( imgDir ), adWidth, adHeight );

				return string.Format( "<html><body style=\"overflow:auto;margin:0;\">{0}</body></html>", imgBuilder );
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
			// Any failure gives a minimal non-empty page, which Navigate still loads.
			return "<html></html>";
		}

		private void CleanupAdsBuffer()
		{
			try
			{
				if ( Directory.Exists( ApplicationConstants.TempAdsBufferDir ) )
				{
					string[] imgFiles = Directory.GetFiles( ApplicationConstants.TempAdsBufferDir );

					if ( imgFiles != null )
					{
						foreach ( string imgFile in imgFiles )
						{
							// Each delete is tried alone, so a file that is in use is skipped and
							// kept in the recount.
							try
							{
								File.Delete( imgFile );
							}
							catch ( Exception )
							{
							}
						}
					}
					_initialAdsInDir = CalculateInitialAds();
				}
			}
			catch ( Exception exc )
			{
				Logger.Instance.Error( exc );
			}
		}

		private int CalculateInitialAds()
		{
			// Returns 0 when the folder does not exist.
			if ( Directory.Exists( ApplicationConstants.TempAdsBufferDir ) )
			{
				string[] imgFiles = Directory.GetFiles( ApplicationConstants.TempAdsBufferDir );

				if ( imgFiles != null )
				{
					return imgFiles.Length;
				}
			}
			return 0;
		}
	}
}
