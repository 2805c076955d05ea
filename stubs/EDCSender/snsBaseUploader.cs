// Stand-in for the host program's plug-in base class and its small companions (the host, namespace
// EDCSender, is not part of this tree). The base keeps what Init is given, reads a file and hands it to
// the plug-in's uploadImageImpl, and ends a batch. Having no browser engine of its own, it tells the host
// program where the plug-in's browser should go (NavigationRequested); the host program plays the browser
// and hands each address it shows back to ProcessAutorizedURL.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EDCSender
{
    public enum LoginStatus
    {
        LOGGED_OUT,
        LOGGING_IN,
        LOGGING_IN_BY_DEVICE,
        LOGGED_IN,
    }

    /// <summary>
    /// Takes the errors a plug-in reports and passes them on to the host program.
    /// </summary>
    public class ErrorHandler
    {
        public event Action<string> ErrorReported;

        public void ReportError(object sender, Exception ex)
        {
            Report(sender, ex.Message);
        }

        public void ReportError(object sender, int errCode)
        {
            Report(sender, "error " + errCode);
        }

        private void Report(object sender, string message)
        {
            ErrorReported?.Invoke(sender.GetType().Name + ": " + message);
        }
    }

    public abstract class snsBaseUploader
    {
        public const string BlankPage = "about:blank";
        public const string OfflineInformationPage = "about:blank#offline";

        protected WebBrowser uploadBrowser;
        protected CEDCSender m_send;
        protected ErrorHandler m_errorHandler;
        protected Array m_sFiles;
        /// <summary>The index of the file being uploaded.</summary>
        protected int m_percent;
        protected bool m_bCancel;
        protected string m_sFileInUpload;
        protected string m_defaultCallBackURL = "http://www.callback.example/edc";
        private bool m_bUploading;

        /// <summary>Raised with each address the plug-in wants its browser to show.</summary>
        public event Action<string> NavigationRequested;

        /// <summary>Raised once when a batch ends: true when it ran to its end, false when cancelled.</summary>
        public event Action<bool> UploadFinished;

        public abstract string GetSNSName();
        public abstract string GetSNSDescription();
        public abstract bool IsUploadAvailable();
        public abstract void ResetToken();
        public abstract void RenewAccessToken();

        /// <summary>The host calls this with every address its browser shows.</summary>
        public abstract void ProcessAutorizedURL(string sUrl);

        protected abstract bool uploadImageImpl(string s_path, string s_name, byte[] image, string s_content);
        protected abstract Bitmap getIconAssembly();

        public virtual void Init(WebBrowser browser, CEDCSender send, ErrorHandler errorHandler, Array listOfFiles, string status)
        {
            uploadBrowser = browser;
            m_send = send;
            m_errorHandler = errorHandler;
            m_sFiles = listOfFiles;
            m_percent = 0;
            m_bCancel = false;
        }

        /// <summary>
        /// Starts the batch with the first file; the plug-in moves on to the next ones as each ends.
        /// </summary>
        public bool StartUpload()
        {
            m_percent = 0;
            m_bCancel = false;
            m_bUploading = m_sFiles != null && m_sFiles.Length > 0 && UploadImage((string)m_sFiles.GetValue(0));
            return m_bUploading;
        }

        public virtual void CancelUpload(bool isWellFinished)
        {
            m_bCancel = true;
            if (m_bUploading)
            {
                m_bUploading = false;
                UploadFinished?.Invoke(isWellFinished);
            }
        }

        public Bitmap GetSNSIcon()
        {
            return getIconAssembly();
        }

        protected bool UploadImage(string path)
        {
            try
            {
                return uploadImageImpl(path, Path.GetFileName(path), File.ReadAllBytes(path), GetContentType(path));
            }
            catch (Exception ex)
            {
                m_errorHandler.ReportError(this, ex);
                return false;
            }
        }

        protected string GetCompleteFunctionName(MethodBase method)
        {
            return method.DeclaringType.Name + "." + method.Name;
        }

        protected bool IsLoggedOut(string url)
        {
            return url.IndexOf("logout", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected void NavigateTo(string url)
        {
            NavigationRequested?.Invoke(url);
        }

        protected void NavigateToBlank()
        {
            NavigateTo(BlankPage);
        }

        protected void NavigateToOfflineInformation()
        {
            NavigateTo(OfflineInformationPage);
        }

        private static string GetContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".tif":
                case ".tiff": return "image/tiff";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }
}
