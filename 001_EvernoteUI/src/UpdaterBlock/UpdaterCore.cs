/*
 * Checks a server manifest for a newer build and downloads the first file it lists into the
 * updates folder. CheckForUpdates fetches the manifest synchronously through the shared web
 * client, parses it, and compares its version or revision with the running application's. The
 * manifest it returns is what DownloadUpdates takes; DownloadUpdates either reuses an already
 * downloaded file whose MD5 matches the manifest checksum or starts an asynchronous download. The
 * client's callbacks are turned into the DownloadProgress, DownloadError, DownloadCanceled and
 * DownloadCompleted events. Dispose cancels any pending download before releasing the client.
 */
using System;
using System.Text;
using Evernote.Common.Logging;
using Evernote.Common.Constants;
using Evernote.Common.Utils;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows;
using Evernote.UI.Utils;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;
using Evernote.UI.Entities;
using System.Security.Cryptography;
using Evernote.UI.UIControllers;

namespace Evernote.UI.UpdaterBlock
{
    public class UpdaterCore : IDisposable
    {
        /// <summary>
        /// Serializes CheckForUpdates callers so only one uses the client's synchronous download at
        /// a time; DownloadUpdates does not take this lock.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// One client serves both the manifest fetch and the file download, so each path checks
        /// IsBusy before using it.
        /// </summary>
        private CustomWebClient _client;
        /// <summary>
        /// Set only when a non-empty manifest was fetched and parsed.
        /// </summary>
        private DateTime _lastCheck;

        public UpdaterCore()
        {
            _client = new CustomWebClient();
            _client.DownloadProgressChanged += _client_DownloadProgressChanged;
            _client.DownloadFileCompleted += _client_DownloadFileCompleted;
        }

        /// <summary>
        /// Turns the end of an asynchronous download into an error, cancel or completion event;
        /// UserState carries the UpdaterDownloadData passed to DownloadFileAsync.
        /// </summary>
        private void _client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null && DownloadError != null)
                {
                    DownloadError(e.Error);
                    Logger.Instance.Error(e.Error);
                    return;
                }

                if (e.Cancelled)
                {
                    try
                    {
                        // UserState may be the download data or a plain path string; either way,
                        // the partly written file is removed so it is not left in the updates
                        // folder.
                        string fileName = e.UserState is UpdaterDownloadData
                            ? ((UpdaterDownloadData)e.UserState).DownloadedFilePath
                            : e.UserState as string;
                        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Error(ex);
                    }

                    if (DownloadCanceled != null)
                    {
                        DownloadCanceled();
                    }

                    return;
                }

                if (DownloadCompleted != null)
                {
                    DownloadCompleted((UpdaterDownloadData)e.UserState);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
        /// <summary>
        /// Forwards total bytes, bytes received so far and percent; WebClient reports -1 for the
        /// total when the server sends no length.
        /// </summary>
        private void _client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                if (DownloadProgress != null)
                {
                    DownloadProgress(e.TotalBytesToReceive, e.BytesReceived, e.ProgressPercentage);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        public event Action DownloadStarted;
        public event Action<long, long, int> DownloadProgress;
        public event Action<Exception> DownloadError;
        public event Action<UpdaterDownloadData> DownloadCompleted;
        public event Action DownloadCanceled;

        public DateTime LastCheck
        {
            get { return _lastCheck; }
        }

        /// <summary>
        /// Downloads only Files[0], and only when the client is idle and the manifest lists at
        /// least one file; otherwise nothing happens and no event fires.
        /// </summary>
        public void DownloadUpdates(EvernoteUpdaterManifest manifest)
        {
            try
            {
                if (!_client.IsBusy &&
                     manifest.Files.Count > 0)
                {
                    if (!Directory.Exists(ApplicationContext.UpdatesPath))
                    {
                        Directory.CreateDirectory(ApplicationContext.UpdatesPath);
                    }

                    UpdaterFile file = manifest.Files[0];
                    string downloadedFilePath = Path.Combine(ApplicationContext.UpdatesPath, file.FileName);

                    // A file already at the target path is checked against the manifest checksum
                    // before the network is used.
                    if (File.Exists(downloadedFilePath))
                    {
                        string md5 = GetMD5HashFromFile(downloadedFilePath);

                        // file is already downloaded and its up to date
                        if (md5 == file.CheckSum)
                        {
                            // Reuse completes synchronously on the caller's thread, without
                            // DownloadStarted being raised.
                            var d = new UpdaterDownloadData { Manifest = manifest, DownloadedFilePath = downloadedFilePath };
                            DownloadCompleted(d);

                            return;
                        }
                        // old file with the same name
                        else
                        {
                            // A mismatched file is kept, and the download goes to a fresh name;
                            // version 5.0.2 and setup.msi give Evernote_<guid>_5.0.2.msi.
                            downloadedFilePath = Path.Combine(ApplicationContext.UpdatesPath,
                                string.Format("Evernote_{0}_{1}{2}", Guid.NewGuid(), manifest.Version, Path.GetExtension(downloadedFilePath)));
                        }
                    }

                    // The source address joins FileBase and the file name.
                    Uri url = new Uri(Path.Combine(manifest.FileBase, file.FileName));
                    
                    if (DownloadStarted != null)
                    {
                        DownloadStarted();
                    }

                    UpdaterDownloadData d1;
                    d1 = new UpdaterDownloadData { Manifest = manifest, DownloadedFilePath = downloadedFilePath };
                    // Completion is reported later through _client_DownloadFileCompleted, with d1
                    // as the user state.
                    _client.DownloadFileAsync(url, downloadedFilePath, d1);
                }
            }
            catch (Exception ex)
            {
                // Synchronous failures, such as an invalid URI or a directory that cannot be
                // created, are logged and passed to DownloadError.
                Logger.Instance.Error(ex);
                if (DownloadError != null)
                {
                    DownloadError(ex);
                }
            }
        }

        /// <summary>
        /// Returns the Base64 form of the file's MD5, so a 16-byte hash becomes a 24-character
        /// string; manifest checksums must use Base64 rather than hex to match. The file must
        /// exist.
        /// </summary>
        protected string GetMD5HashFromFile(string fileName)
        {
            byte[] value = null;

            using (FileStream stream = new FileStream(fileName, FileMode.Open))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                value = md5.ComputeHash(stream);
            }

            if (value != null)
            {
                return Convert.ToBase64String(value);
            }

            return string.Empty;
        }

        /// <summary>
        /// When the manifest has no parsed Version, the dereference throws and both outputs are set
        /// to null.
        /// </summary>
        public void GetUpdateVersionAndRevision(EvernoteUpdaterManifest manifest, out string version, out string revision)
        {
            try
            {
                version = manifest.Version.ToString();
                revision = manifest.Revision.ToString();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                version = revision = null;
            }
        }

        /// <summary>
        /// Returns true only when the fetched manifest is newer than the running build; manifest is
        /// null whenever none was parsed.
        /// </summary>
        public bool CheckForUpdates(out EvernoteUpdaterManifest manifest)
        {
            string url = null;

            try
            {
                lock (_sync)
                {
                    // Polls while an asynchronous download holds the client, for at most four
                    // one-second waits, about 4 s in all; a client still busy after that makes the
                    // call return false.
                    for (int i = 1;
                        _client.IsBusy && i < 5;
                        i++)
                    {
                        Thread.Sleep(1000);
                    }

                    if (!_client.IsBusy)
                    {
                        // The address depends on the configured updater URL type; an empty result
                        // falls back to a fixed default address.
                        url = ApplicationConstants.Instance.GetUpdaterUrl(
                            ApplicationContext.GetUpdaterUrlType());

                        if (string.IsNullOrEmpty(url))
                        {
                            url = "http://update.example/public/ENWin3.5/update.xml";
                        }

                        // Blocks the calling thread until the whole manifest is downloaded.
                        byte[] data = _client.DownloadData(url);
                        if (data != null)
                        {
                            // The manifest is decoded as UTF-8, whatever charset the response
                            // declares.
                            string xmlManifest = System.Text.Encoding.UTF8.GetString(data);

                            if (!string.IsNullOrEmpty(xmlManifest))
                            {
                                manifest = new EvernoteUpdaterManifest(xmlManifest);
                                _lastCheck = DateTime.Now;

                                return CheckVersion(manifest);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The URL tried is attached to the exception before logging; every exception here,
                // including parse errors, ends in a false result.
                ex.Data["UpdaterUrl"] = url;
                Logger.Instance.Error(ex);
            }

            manifest = null;
            return false;
        }

        public void CancelDownload()
        {
            try
            {
                // The completion handler then sees Cancelled, deletes the partial file and raises
                // DownloadCanceled.
                _client.CancelAsync();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Compares Version values when the manifest has one: 5.1.0 against 5.0.9 returns true, and
        /// equal versions return false. Only when Version is missing does the integer Revision
        /// decide.
        /// </summary>
        private bool CheckVersion(EvernoteUpdaterManifest manifest)
        {
            if (manifest.Version != null)
            {
                Version v1 = manifest.Version;
                Version v2 = ApplicationConstants.Instance.Version;

                Logger.Instance.Debug(string.Format("Manifest: {0}; Assembly: {1};",
                    v1.ToString(),
                    v2.ToString()));

                if (v1 > v2)
                {
                    Logger.Instance.Debug(string.Format("Manifest: {0} > Assembly: {1}",
                                                        v1.ToString(),
                                                        v2.ToString()));
                    return true;
                }
            }
            else
            {
                int r1 = manifest.Revision;
                if (r1 > ApplicationConstants.Instance.Revision)
                {
                    Logger.Instance.Debug(string.Format("Manifest revision: {0} > Assembly revision: {1}",
                        r1, ApplicationConstants.Instance.Revision));

                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {

            if (_client != null)
            {
                // A running download is cancelled before the client is disposed.
                if (_client.IsBusy)
                {
                    _client.CancelAsync();
                }

                _client.Dispose();
            }
        }
    }
}
