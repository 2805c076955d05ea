using System;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using EDCSender;
using EasyDocumentCreator.SNS.Utility;
using EasyDocumentCreator.SNS.Logger;
using Google.GData.Client;
using Newtonsoft.Json;

namespace edcPlugins
{
    /// <summary>
    /// Base of the plug-ins that upload to Google services: the OAuth2 sign-in (the code in the callback
    /// address exchanged for tokens at the token endpoint), the sign-in state that the browser's pages
    /// move along, and the upload batch, which goes on from file to file through the GData service's
    /// asynchronous events.
    /// </summary>
    public abstract class snsBaseGoogleUploader : EDCSender.snsBaseUploader
    {
        protected const string googleAuthorizeUrl = "https://accounts.google.com/o/oauth2/auth";
        protected const string googleTokenUrl = "https://accounts.google.com/o/oauth2/token";
        protected const string googleCallbackUrl = "http://www.vendor.example/edc";
        protected const string googleScope = "https://docs.google.com/feeds+https://picasaweb.google.com/data";
        protected const string googleClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        protected const string googleClientSecret = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// The token endpoint's answer, field for field; a refresh answer has no refresh_token.
        /// </summary>
        public class GoogleAuthData
        {
            public string access_token;
            public string refresh_token;
            public string token_type;
            public long expires_in;
        }

        protected GoogleAuthData m_googleAuthData = null;
        protected LoginStatus m_loggingState = LoginStatus.LOGGED_OUT;
        protected string m_sCurrAlbum = "";

        /// <summary>
        /// Sends the browser to the service's first page once the tokens are there.
        /// </summary>
        protected abstract void navigateTopSignedInURL();

        /// <summary>
        /// Moves the sign-in state along with each page the browser shows.
        /// </summary>
        protected abstract void ProcessLoggedStateByURL(string urlIncoming);

        public override void Init(WebBrowser browser, CEDCSender send, ErrorHandler errorHandler, Array listOfFiles, string status)
        {
            if (uploadBrowser != null)
            {
                uploadBrowser.Navigated -= onBrowserNavigated;
            }
            base.Init(browser, send, errorHandler, listOfFiles, status);
            if (uploadBrowser != null)
            {
                uploadBrowser.Navigated += onBrowserNavigated;
            }
        }

        /// <summary>
        /// Drops the tokens and sends the browser to Google's consent page, which comes back to the
        /// callback address with a code (or with an error when the user declines).
        /// </summary>
        public override void RenewAccessToken()
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodBase.GetCurrentMethod()));
            m_googleAuthData = null;
            m_loggingState = LoginStatus.LOGGING_IN;
            NavigateTo(string.Format("{0}?scope={1}&redirect_uri={2}&response_type=code&client_id={3}&access_type=offline",
                googleAuthorizeUrl, googleScope, googleCallbackUrl, googleClientId));
            LOG.MethodExit(GetCompleteFunctionName(MethodBase.GetCurrentMethod()));
        }

        /// <summary>
        /// Handles the callback address: its code is exchanged for tokens, and the browser goes on to the
        /// service's first page; without a code, or when the exchange fails, the plug-in is signed out and
        /// a blank page shown.
        /// </summary>
        public override void ProcessAutorizedURL(string sUrl)
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodBase.GetCurrentMethod()), "sUrl:{0}", sUrl);
            if (sUrl.IndexOf(googleCallbackUrl) == 0)
            {
                string code = HttpAPILayer.ExtractParameterFromURL(sUrl, "code", googleCallbackUrl.Length);
                m_googleAuthData = null;
                if (code.Length > 0)
                {
                    m_googleAuthData = RequestTokens("grant_type=authorization_code&code=" + HttpUtility.UrlEncode(code) +
                        "&redirect_uri=" + HttpUtility.UrlEncode(googleCallbackUrl));
                }

                if (m_googleAuthData != null)
                {
                    navigateTopSignedInURL();
                }
                else
                {
                    m_loggingState = LoginStatus.LOGGED_OUT;
                    NavigateToBlank();
                }
                m_send.Refresh();
            }
            LOG.MethodExit(GetCompleteFunctionName(MethodBase.GetCurrentMethod()), "m_loggingState:{0}", m_loggingState);
        }

        /// <summary>
        /// Trades the refresh token for a fresh access token; the one there stays when that fails.
        /// </summary>
        protected void ObtainNewGoogleAccessToken()
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodBase.GetCurrentMethod()));
            if (m_googleAuthData != null && !string.IsNullOrEmpty(m_googleAuthData.refresh_token))
            {
                GoogleAuthData renewed = RequestTokens("grant_type=refresh_token&refresh_token=" + HttpUtility.UrlEncode(m_googleAuthData.refresh_token));
                if (renewed != null)
                {
                    m_googleAuthData.access_token = renewed.access_token;
                    m_googleAuthData.token_type = renewed.token_type;
                    m_googleAuthData.expires_in = renewed.expires_in;
                }
            }
            LOG.MethodExit(GetCompleteFunctionName(MethodBase.GetCurrentMethod()));
        }

        protected void processException(Exception ex)
        {
            m_errorHandler.ReportError(this, ex);
        }

        /// <summary>
        /// Reports the batch's progress: the current file's share plus the files already done, e.g.
        /// 2 files, the first done, 50% of the second gives 75.
        /// </summary>
        protected void onGoogleProgress(object sender, AsyncOperationProgressEventArgs e)
        {
            UploadProgress progress = e.UserState as UploadProgress;
            if (progress == null || m_send == null || e.ProgressPercentage < 0 || e.ProgressPercentage > 100)
            {
                return;
            }
            progress.percent = e.ProgressPercentage;
            object o = (uint)((progress.percent + m_percent * 100) / m_sFiles.Length);
            m_send.OnChange(CEDCSender.GUID_EDCPBase, "base.scale", out o);
        }

        /// <summary>
        /// One insert has ended: an error is reported and the batch goes on with the next file that
        /// starts; a cancelled insert, a cancelled batch or the last file ends the batch.
        /// </summary>
        protected void onGoogleDone(object sender, AsyncOperationCompletedEventArgs e)
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodBase.GetCurrentMethod()), "m_percent:{0} m_bCancel:{1} cancelled:{2}", m_percent, m_bCancel, e.Cancelled);
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    processException(e.Error);
                }

                while (!m_bCancel && ++m_percent < m_sFiles.Length)
                {
                    if (UploadImage((string)m_sFiles.GetValue(m_percent)))
                    {
                        object o = (uint)(m_percent * 100 / m_sFiles.Length);
                        m_send.OnChange(CEDCSender.GUID_EDCPBase, "base.scale", out o);
                        m_send.Refresh();
                        return;
                    }
                }
            }

            base.CancelUpload(true);
            LOG.MethodExit(GetCompleteFunctionName(MethodBase.GetCurrentMethod()));
        }

        private void onBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            ProcessLoggedStateByURL(e.Url.ToString());
        }

        // POSTs a grant to the token endpoint; null when no access token comes back.
        private GoogleAuthData RequestTokens(string grant)
        {
            string body = HttpAPILayer.CallFunctionPostSync(googleTokenUrl, grant +
                "&client_id=" + HttpUtility.UrlEncode(googleClientId) + "&client_secret=" + HttpUtility.UrlEncode(googleClientSecret));
            try
            {
                GoogleAuthData data = JsonConvert.DeserializeObject<GoogleAuthData>(body);
                return data != null && !string.IsNullOrEmpty(data.access_token) ? data : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
