/*
 * Ties a CustomWebClient file download to a progress dialog: client progress moves the bar, and a
 * completed download raises DownloadCompleted and closes the dialog. Closing then follows the base
 * controller's rule, where a bar at 100 raises ProcessingFinish and the client is disposed, and a
 * bar below 100 counts as a cancel, so the download is also cancelled and the client disposed.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;

namespace Evernote.UI.UIControllers
{
    using Utils;

    public class UIDownloader
    {
        CustomWebClient _client;
        ProgressDialogController _progressDialog;

        public event Action<UIDownloader, string> DownloadCompleted;

        public UIDownloader(CustomWebClient client, ProgressDialogController progressDialog)
        {
            _client = client;
            _progressDialog = progressDialog;
            _client.DownloadProgressChanged += _client_DownloadProgressChanged;
            _client.DownloadFileCompleted += _client_DownloadFileCompleted;
            _progressDialog.Cancel += _progressDialog_Cancel;
            _progressDialog.ProcessingFinish += _progressDialog_ProcessingFinish;
        }

        void _progressDialog_ProcessingFinish(Dialogs.ProgressDialog obj)
        {
            try
            {
                _client.Dispose();
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        void _progressDialog_Cancel()
        {
            try
            {
                _client.CancelAsync();
                _client.Dispose();
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        void _client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // The file name passed as user token in DownloadFileAsync comes back as UserState,
                // so subscribers get the local path; nothing is raised after a cancel.
                if (DownloadCompleted != null && !_progressDialog.IsCanceled)
                {
                    DownloadCompleted(this, e.UserState as string);
                }
                _progressDialog.Finish();
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        void _client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // A disposed dialog is skipped; the bar takes ProgressPercentage, 0 to 100, with
                // DoEvents turned off for each tick.
                if (!_progressDialog.Disposed)
                    _progressDialog.Invoke(new Action<double, bool>(_progressDialog.UpdateProgress), (double)e.ProgressPercentage, false);
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        public void DownloadFileAsync(Uri address, string fileName)
        {
            try
            {
                // No download starts while the dialog reports that it is shutting down.
                if (_progressDialog.IsShuttingDown)
                {
                    return;
                }
                // The download starts before the dialog is shown, with the target file name as its
                // user token.
                _client.DownloadFileAsync(address, fileName, fileName);
                _progressDialog.Show();
            }
            catch(Exception ex)
            {
                Common.Logging.Logger.Instance.Error(ex);
            }
        }

        public Window Owner
        {
            get;
            set;
        }
    }
}
