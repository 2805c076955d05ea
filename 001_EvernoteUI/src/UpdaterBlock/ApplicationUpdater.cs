/*
 * Singleton that checks for updates, describes them and downloads them through an UpdaterCore. On
 * demand, BeginCheckForUpdates runs CheckForUpdates asynchronously through delegate BeginInvoke. A
 * timer also fires every five minutes but re-checks only after the configured interval since the
 * core's last check. Both check paths and DownloadAndInstallUpdates take the _sync lock and store
 * the fetched manifest in _currentManifest, which the version and description methods read. A
 * finished download is passed to a new processor that executes it.
 */
using System;
using System.Text;
using System.Threading;
using System.Timers;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;
using System.Net;
using System.Windows;
using Evernote.Common.Constants;
using System.Xml.Serialization;
using Evernote.Common.Logging;
using Evernote.UI.Utils;

namespace Evernote.UI.UpdaterBlock
{
	public class ApplicationUpdater : IDisposable
	{
		#region EVENTS
		public event Action UpdatesFound;
		public event Action UpdatesNotFound;
		/// <summary>
		/// These accessors attach handlers directly to the core, so subscribers get the core's own
		/// download events.
		/// </summary>
		public event Action DownloadStarted
		{
			add { _updaterCore.DownloadStarted += value; }
			remove { _updaterCore.DownloadStarted -= value; }
		}
		public event Action<Exception> DownloadError
		{
			add { _updaterCore.DownloadError += value; }
			remove { _updaterCore.DownloadError -= value; }
		}
		public event Action<Int64, Int64, Int32> DownloadProgress
		{
			add { _updaterCore.DownloadProgress += value; }
			remove { _updaterCore.DownloadProgress -= value; }
		}
		public event Action<UpdaterDownloadData> DownloadCompleted
		{
			add { _updaterCore.DownloadCompleted += value; }
			remove { _updaterCore.DownloadCompleted -= value; }
		}

		#endregion

		/// <summary>
		/// Set by BeginCheckForUpdates and cleared on every exit from CheckForUpdates; while it is
		/// set, another BeginCheckForUpdates reactivates the update controller instead of starting
		/// a second check.
		/// </summary>
		public Boolean CheckIsActive { get; set; }
		#region FIELDS
		/// <summary>
		/// Timer period in milliseconds: 300000 ms is five minutes.
		/// </summary>
		private const Int32 TimerTick = 300000;
		private readonly System.Timers.Timer _checkUpdatesTimer;
		private readonly UpdaterCore _updaterCore;
		private EvernoteUpdaterManifest _currentManifest;
		private EvernoteProcessor _processor;
		#endregion FIELDS

		#region ENTITIES
		/// <summary>
		/// The first read with no manifest fetches one through the core, so it can hit the network
		/// and can return null.
		/// </summary>
		private EvernoteUpdaterManifest CurrentManifest
		{
			get
			{
				if (_currentManifest == null)
				{
					_updaterCore.CheckForUpdates(out _currentManifest);
				}
				return _currentManifest;
			}
		}
		#endregion

		#region CONSTRUCTION.

		private readonly Object _sync = new Object();

		private ApplicationUpdater()
		{
			try
			{
				_updaterCore = new UpdaterCore();
				_updaterCore.DownloadCompleted += _updaterCore_DownloadCompleted;
				_checkUpdatesTimer = new System.Timers.Timer { Interval = TimerTick };
				_checkUpdatesTimer.Elapsed += _checkUpdatesTimer_Elapsed;
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		private void _updaterCore_DownloadCompleted(UpdaterDownloadData obj)
		{
			try
			{
				// An earlier processor is disposed before it is replaced.
				if (_processor != null)
					_processor.Dispose();
				_processor = new EvernoteProcessor(obj.DownloadedFilePath, obj.Manifest.ActivationParameters);
				_processor.Execute();
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}


		private static Object _instanceSync = new object();
		private static ApplicationUpdater _instance;
		public static ApplicationUpdater Instance
		{
			get
			{
				// Double-checked creation under _instanceSync builds the single instance once,
				// even when several threads ask at the same time.
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
							_instance = new ApplicationUpdater();
					}
				}
				return _instance;
			}
		}

		#endregion

		#region HANDLERS
		/// <summary>
		/// Start autoupdate checking timer.
		/// </summary>
		public void StartCheckUpdatesTimer()
		{
			_checkUpdatesTimer.Start();
		}

		public void StopCheckUpdatesTimer()
		{
			_checkUpdatesTimer.Stop();
		}

		public void BeginCheckForUpdates(Boolean fireNotFound)
		{
			try
			{
				if (!CheckIsActive)
				{
					CheckIsActive = true;
					CheckUpdates workEvent = CheckForUpdates;
					workEvent.BeginInvoke(fireNotFound, null, null);
				}
				else
				{
					SoftwareUpdateController controller = ExistingControllers.Instance.GetController<SoftwareUpdateController>();
					if (controller != null)
					{
						controller.ActivateNormalStateInternal();
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		public bool CheckForUpdates(bool fireNotFoundEvent)
		{
			var lockTaken = false;
			try
			{
				// A check asked for with fireNotFoundEvent runs even when automatic checks are
				// off.
				if (!ApplicationContext.AutoUpdateCheck && !fireNotFoundEvent)
				{
					return false;
				}
				// A zero timeout returns at once when a timer check or download holds the lock;
				// the method then returns false and raises no event.
				lockTaken = Monitor.TryEnter(_sync, 0);
				if (lockTaken)
				{
					var updateResult = _updaterCore.CheckForUpdates(out _currentManifest);
					if (updateResult)
					{
						if (UpdatesFound != null)
						{
							UpdatesFound();
						}
					}
					else
					{
						if (fireNotFoundEvent)
						{
							if (UpdatesNotFound != null)
							{
								UpdatesNotFound();
							}
						}
					}
					return updateResult;
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			finally
			{
				// Cleared even on the early returns, so a later BeginCheckForUpdates can start a
				// new check.
				CheckIsActive = false;
				try
				{
					if (lockTaken)
					{
						Monitor.Exit(_sync);
					}
				}
				catch (Exception e)
				{
					Logger.Instance.Error(e);
				}
			}
			return false;
		}


		public void GetVersionAndRevision(out string version, out string revision)
		{
			_updaterCore.GetUpdateVersionAndRevision(CurrentManifest, out version, out revision);
		}

		public String GetUpdateDescription()
		{
			try
			{
				if (CurrentManifest != null)
				{
					string url;
					// The language is lowercased to match the manifest keys; when no note exists
					// for it, the "en-us" URL is used instead.
					string language = ApplicationContext.CurrentLanguage.ToLower();
					if (!CurrentManifest.ReleaseNotes.TryGetValue(language, out url))
					{
						CurrentManifest.ReleaseNotes.TryGetValue("en-us", out url);
						language = "en-us";
					}
					// This saved-from-url comment marks the page as coming from the internet zone
					// when a browser control shows it.
					var releaseNotes = new StringBuilder("<!-- saved from url=(0014)about:internet -->");
					using (var client = new CustomWebClient())
					{
						string downloadString = null;
						try
						{
							byte[] data = client.DownloadData(url);
							if (data != null)
							{
								downloadString = Encoding.UTF8.GetString(data);
							}
						}
						catch
						{
							// A failed localized download is retried once in "en-us"; if that
							// fails too, the outer catches handle it and an empty string is
							// returned.
							if (language != "en-us")
							{
								CurrentManifest.ReleaseNotes.TryGetValue("en-us", out url);
								downloadString = client.DownloadString(url);
							}
						}
						if (downloadString == null || string.IsNullOrEmpty(downloadString.Trim()))
						{
							// An empty or whitespace page is replaced by an empty HTML document,
							// so callers always get a page.
							downloadString = "<html><body></body></html>";
						}
						releaseNotes.AppendLine(downloadString);
					}
					return releaseNotes.ToString();
				}
			}
			catch (WebException e)
			{
				try
				{
					// A 404 response is not logged; any other HTTP error status is.
					if (e.Response is HttpWebResponse && ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.NotFound)
					{
						Logger.Instance.Error(e);
					}
				}
				catch
				{
					// Nothing.
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return String.Empty;
		}

		#endregion

		#region TIMER

		private void _checkUpdatesTimer_Elapsed(Object sender, ElapsedEventArgs e)
		{
			var lockTaken = false;
			try
			{
				// Waits up to two seconds for the lock and skips the tick when it is busy or
				// automatic checks are off.
				if (ApplicationContext.AutoUpdateCheck && Monitor.TryEnter(_sync, 2000))
				{
					lockTaken = true;
					// With an interval of 60 minutes and a last check at 10:00, ticks before 11:00
					// do nothing. UpdatesNotFound is never raised here.
					if (_updaterCore.LastCheck.AddMinutes(ApplicationConstants.Instance.ApplicationUpdateCheckInterval) < DateTime.Now)
					{
						var updateResult = _updaterCore.CheckForUpdates(out _currentManifest);
						if (updateResult)
						{
							if (UpdatesFound != null)
							{
								UpdatesFound();
							}
						}
					}
				}
			}
			catch (Exception e2)
			{
				Logger.Instance.Error(e2);
			}
			finally
			{
				try
				{
					if (lockTaken)
					{
						Monitor.Exit(_sync);
					}
				}
				catch (SynchronizationLockException)
				{
					// Nothing.
				}
			}
		}
		#endregion

		#region FUNCTIONS UPDATE
		/// <summary>
		/// Unlike the checks, this waits for the lock. It fetches a manifest if none is held and
		/// returns false only when that fetch finds no update.
		/// </summary>
		public bool DownloadAndInstallUpdates()
		{
			try
			{
				lock (_sync)
				{
					if (_currentManifest == null && !_updaterCore.CheckForUpdates(out _currentManifest))
					{
						return false;
					}
					if (_currentManifest != null)
					{
						_updaterCore.DownloadUpdates(_currentManifest);
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
			return true;
		}

		public void CancelDownload()
		{
			try
			{
				if (_currentManifest != null)
				{
					_updaterCore.CancelDownload();
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		#endregion

		/// <summary>
		/// Stops the timer before disposing it and the core, so no tick starts during disposal.
		/// </summary>
		public void Dispose()
		{
			_checkUpdatesTimer.Stop();
			_checkUpdatesTimer.Dispose();
			_updaterCore.Dispose();
		}
	}
}
