/*
 * Connects Dropbox to the sender's uploader framework: it drives the OAuth login in the embedded
 * browser and uploads the selected files one after another. Init runs InitPlugin asynchronously;
 * InitPlugin checks connectivity, then RenewAccessToken fetches a request token and opens the
 * authorization page. Each page the browser reaches is passed to ProcessAutorizedURL. The callback
 * URL is turned into an access token that is saved and checked, while Dropbox home pages set the
 * destination folder from the address. Uploads chain through the completion handler, which calls
 * continueUpload to start the next file. m_accessToken, m_destinationFolder and m_bLoggedIn form
 * the state that these steps read and reset.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using EDCSender;
using EasyDocumentCreator.SNS.Utility;
using EasyDocumentCreator.SNS.Logger;

namespace edcPlugins
{
    public class snsDropboxUploader : EDCSender.snsBaseUploader
    {
        /// <summary>
        /// Passed to DropboxAPI, which puts them into every signed request.
        /// </summary>
        protected const string m_appKey = "YOUR_DROPBOX_APP_KEY";
        protected const string m_appSecret = "YOUR_DROPBOX_APP_SECRET";

        /// <summary>
        /// Host name without a scheme, used both for the connectivity checks and as a navigation
        /// target.
        /// </summary>
        protected const string dropboxUrl = @"www.dropbox.com";
        protected DropboxAPI m_api = new DropboxAPI(m_appKey, m_appSecret, "http://www.callback.example/edc");
        protected DropboxAPI.DropboxRequestTokenData m_requestToken;
        protected DropboxAPI.DropboxAccessTokenData m_accessToken;
        /// <summary>
        /// Folder path under the account root that is prefixed to each uploaded file name; it
        /// either ends in '/' or is empty.
        /// </summary>
        protected string m_destinationFolder = string.Empty;
        /// <summary>
        /// Set after a verified login or when the browser shows a Dropbox folder page;
        /// IsUploadAvailable requires it.
        /// </summary>
        protected bool m_bLoggedIn;

        protected delegate void InitDelegate(CEDCSender send);

        public snsDropboxUploader()
        {
            m_bLoggedIn = false;
        }

        public override string GetSNSName()
        {
            return "Dropbox";
        }

        public override string GetSNSDescription()
        {
            return "Upload image to Dropbox social network.";
        }

        public override void Init(System.Windows.Forms.WebBrowser browser, EDCSender.CEDCSender send, EDCSender.ErrorHandler errorHandler, System.Array listOfFiles, string status)
        {
            base.Init(browser, send, errorHandler, listOfFiles, status);
            // BeginInvoke runs InitPlugin on a thread-pool thread, so the network checks and the
            // token request do not block Init.
            InitDelegate dirty = new InitDelegate(InitPlugin);
            dirty.BeginInvoke(send, null, null);
        }

        public override void RenewAccessToken()
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));

            try
            {
                // The handlers are registered before the login starts, so they are in place for
                // the uploads that follow it.
                m_api.SetEventHandlers(new UploadProgressChangedEventHandler(m_uploadProgressChanged),
                                                  new UploadDataCompletedEventHandler(m_uploadDataCompleted));
                m_requestToken = m_api.GetRequestToken();
                
                LOG.Debug("{0} m_requestToken:{1}", GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), m_requestToken);
                
                // The login goes on in the browser, and its result comes back later through
                // ProcessAutorizedURL.
                NavigateTo(m_api.GetAuthorizationLink(m_requestToken));
            }
            catch (Exception ex)
            {
                LOG.Debug("{0} Exception Message:{1}", GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), ex.Message);

                // Any failure clears the token and folder and blanks the browser, leaving the
                // plugin logged out.
                ResetToken();
                m_bLoggedIn = false;
                NavigateToBlank();
            }
            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
        }

        public void InitPlugin(CEDCSender send)
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));

            // When the host is not reachable an offline page is shown; when it is reachable but
            // not accessible, the host itself is opened. Both cases leave the plugin logged out
            // and refresh the sender.
            if (!HttpAPILayer.IsConnectionAvailable(dropboxUrl))
            {
                NavigateToOfflineInformation();
                m_bLoggedIn = false;
                m_accessToken = null;
                m_send.Refresh();
                return;
            }

            if (!HttpAPILayer.IsConnectionAccessible(dropboxUrl))
            {
                NavigateTo(dropboxUrl);
                m_bLoggedIn = false;
                m_accessToken = null;
                m_send.Refresh();
                return;
            }

            // Clears any earlier token and folder before a new request token is fetched.
            ResetToken();

            RenewAccessToken();

            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
        }

        public override void CancelUpload(bool isWellFinished)
        {
            base.CancelUpload(isWellFinished);
        }

        public override bool IsUploadAvailable()
        {
            // An upload needs the host to be reachable, a complete access token, at least one file
            // and a login; the null check runs before the token fields are read.
            return HttpAPILayer.IsConnectionAvailable(dropboxUrl) &&
                (m_accessToken != null &&
                !string.IsNullOrEmpty(m_accessToken.oauth_token)
                && !string.IsNullOrEmpty(m_accessToken.oauth_token_secret)
                && m_sFiles.Length > 0
                && m_bLoggedIn);
        }

        public override void ProcessAutorizedURL(string sUrl)
        {
            // index is 0 only when the URL begins with the callback URL, which marks the return
            // from the authorization page.
            int index = sUrl.IndexOf(m_defaultCallBackURL);
            LOG.MethodEntry(this.GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), "sUrl:{0}, index:{1}", sUrl, index);

            string lightboxPostfix = "/home#!/lightbox";
            // Lightbox previews are ignored, so viewing a file changes neither the folder nor the
            // login state.
            if (sUrl.IndexOf(lightboxPostfix) > 0)
            {
                return;
            }

            if (index == 0)
            {
                // Dropbox는 Callback URL이 String Token으로 도착합니다.
                string token = HttpAPILayer.ExtractParameterFromURL(sUrl, "oauth_token", index + m_defaultCallBackURL.Length);
                // The exchange runs only when not_approved is empty and a request token is
                // pending.
                string not_approved = HttpAPILayer.ExtractParameterFromURL(sUrl, "not_approved", index);
                if (not_approved.Equals(string.Empty) && m_requestToken != null)
                {
                    m_accessToken = m_api.GetAccessToken(token, m_requestToken);

                    // An empty token from the exchange counts as a failure and clears the session.
                    if (!m_accessToken.oauth_token.Equals(string.Empty))
                    {
                        // The token and its secret are saved under their own keys, the ones
                        // TryLoadDropboxTokenfromProperties reads.
                        object savetoken = m_accessToken.oauth_token.ToString();
                        m_send.Write("boot.save.dropbox.token", ref savetoken);
                        savetoken = m_accessToken.oauth_token_secret.ToString();
                        m_send.Write("boot.save.dropbox.secret", ref savetoken);

                        // The new token is checked by asking for the uid. Only a uid above zero
                        // opens the Dropbox page and marks the login; otherwise control falls
                        // through to the blank page.
                        int uid = m_api.GetUserID(m_accessToken);

                        LOG.Debug("{0} m_accessToken:{1} uid:{2}", GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), m_accessToken, uid);
                        if (uid > 0)
                        {
                            ToDropboxPhotos();

                            m_bLoggedIn = true;
                            return;
                        }
                    }
                    else
                    {
                        ResetToken();
                    }
                }
                // Reached on denial, on a missing request token, on an empty access token or on a
                // failed uid check.
                NavigateToBlank();
            }
            else
            {
                // For other pages the folder is read from the fragment. '#!/home/' is tried first
                // so that its longer prefix is skipped, then '#!/'. For example
                // '.../home#!/home/photos' gives 'photos/', and '.../home#!/home' gives 'home',
                // which is mapped to the root.
                string urlPostFix = "#!/";
                string urlPostFix2 = "#!/home/";
                int nTokenHead = 0;

                int ndx = sUrl.IndexOf(urlPostFix2);
                if (ndx > 0)
                {
                    nTokenHead = ndx + urlPostFix2.Length;
                }
                else
                {
                    ndx = sUrl.IndexOf(urlPostFix);
                    if (ndx > 0)
                    {
                        nTokenHead = ndx + urlPostFix.Length;
                    }
                }

                if (nTokenHead > 0)
                {
                    m_destinationFolder = sUrl.Substring(nTokenHead);
                    if (m_destinationFolder.Equals("home"))
                    {
                        m_destinationFolder = string.Empty;
                    }

                    if (!m_destinationFolder.EndsWith("/") && !string.IsNullOrEmpty(m_destinationFolder))
                    {
                        m_destinationFolder = m_destinationFolder + "/";
                    }

                    // Such a URL sets the login flag without checking the token; IsUploadAvailable
                    // still requires a full token separately.
                    m_bLoggedIn = true;
                }
            }

            // A logout page clears the session. A login page seen while logged out fetches a fresh
            // request token, so that the next approval can be exchanged.
            if (IsLoggedOut(sUrl))
            {
                m_bLoggedIn = false;

                ResetToken();
            }

            if (!m_bLoggedIn && sUrl.Contains("login"))
            {
                RenewAccessToken();
            }
            LOG.MethodExit(this.GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
        }

        protected override bool uploadImageImpl(string s_path, string s_name, byte[] image, string s_content)
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));

            bool bRet = false;
            // Records the name of the file being uploaded.
            m_sFileInUpload = s_name;

            try
            {
                {
                    // The folder is empty or ends in '/', so plain concatenation gives, for
                    // example, 'photos/a.png' or 'a.png'. bRet only says that the request started.
                    bRet = m_api.UploadImage(m_accessToken, m_destinationFolder + s_name, s_content, image);
                }

            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }

            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), "bRet:{0}", bRet);
            return bRet;
        }

        protected override Bitmap getIconAssembly()
        {
            return snsDropboxPlugin.Properties.Resources.sns_logo_dropbox_small;
        }

        // Returns true if valid Dropbox Token
        private bool TryLoadDropboxTokenfromProperties(CEDCSender send)
        {
            object val = 0;
            m_accessToken = new DropboxAPI.DropboxAccessTokenData();
            m_accessToken.oauth_token = string.Empty;
            m_accessToken.oauth_token_secret = string.Empty;

            // A stored value is used only when Read returns zero and the type check below passes,
            // which guards the string cast.
            if (uint.MinValue == send.Read("boot.save.dropbox.token", out val, IntPtr.Zero))
            {
                if (val.GetType().IsInstanceOfType(m_accessToken.oauth_token))
                {
                    m_accessToken.oauth_token = (string)val;
                }
            }

            if (uint.MinValue == send.Read("boot.save.dropbox.secret", out val, IntPtr.Zero))
            {
                if (val.GetType().IsInstanceOfType(m_accessToken.oauth_token_secret))
                {
                    m_accessToken.oauth_token_secret = (string)val;
                }
            }

            if (!string.IsNullOrEmpty(m_accessToken.oauth_token) &&
                !string.IsNullOrEmpty(m_accessToken.oauth_token_secret))
            {
                // A saved token may no longer be accepted, so it is checked against the account
                // before it is kept.
                int uid = m_api.GetUserID(m_accessToken);

                if (uid > 0)
                {
                    return true;
                }
            }

            m_accessToken = null;

            return false;
        }

        public override void ResetToken()
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));

            // Clears the token and folder but not m_bLoggedIn, which callers set themselves.
            m_accessToken = null;

            m_destinationFolder = "";

            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
        }

        /// <summary>
        /// Shows the account's home page when no folder is chosen, otherwise the chosen folder's
        /// page. Returns true and sets the login flag on success; returns false when there is no
        /// token or when navigation throws, and reports the exception in that case.
        /// </summary>
        protected bool ToDropboxPhotos()
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), "m_accessToken:{0}", m_accessToken);
            if (m_accessToken != null)
            {
                try
                {
                    if (string.IsNullOrEmpty(m_destinationFolder))
                    {
                        //Get userid called. when user is logged in SNS
                        string uid = m_api.GetUserID(m_accessToken).ToString();

                        m_api.GetUserHomePage(uid);
                        NavigateTo(m_api.GetUserHomePage(uid));
                    }
                    else
                    {
                        string dropboxMyPhotoPage = @"https://www.dropbox.com/home#!/";
                        // The folder follows "#!/", e.g. ".../home#!/photos/", which
                        // ProcessAutorizedURL reads back as the same folder.
                        NavigateTo(dropboxMyPhotoPage + m_destinationFolder);
                    }
                    m_bLoggedIn = true;
                    return true;
                }
                catch (Exception ex)
                {
                    LOG.Debug("{0} Exception Message:{1}", GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), ex.Message);

                    m_bLoggedIn = false;
                    ProcessException(ex);
                }
            }

            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
            return false;
        }

        protected virtual void m_uploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));

            // A cancelled upload skips error reporting and chaining. An error is reported, but the
            // chain still moves on; continueUpload returns false once every file is done or a
            // cancel was requested.
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    m_errorHandler.ReportError(this, e.Error);
                }

                if (continueUpload())
                {
                    return;
                }
            }

            // Ends the batch, then brings the browser back to the Dropbox page.
            base.CancelUpload(true);

            // Navigate Photos
            ToDropboxPhotos();

            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
        }

        protected virtual void m_uploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // m_percent holds the index of the current file. The overall value is this file's
            // percent divided by the file count, plus the share of files already finished. For
            // example, with 4 files and file 1 at 50%, 50/4 + 100/4 = 37.5, which is sent as 37.
            float fileCount = m_sFiles.Length;
            object o = (uint)(e.ProgressPercentage / fileCount + ((float)(m_percent * 100) / fileCount));
            if (m_send != null)
            {
                // Progress values outside 0 to 100 are not forwarded.
                if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
                {
                    m_send.OnChange(CEDCSender.GUID_EDCPBase, "base.scale", out o);
                }
            }
        }

        protected virtual bool continueUpload()
        {
            LOG.MethodEntry(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()), "m_percent:{0} m_bCancel:{1} m_sFiles.Length:{2}", m_percent, m_bCancel, m_sFiles.Length);

            // The index is advanced first, so when file 0 completes it becomes 1 and file 1
            // starts.
            m_percent++;
            if (!m_bCancel && m_percent < m_sFiles.Length)
            {
                if (UploadImage((string)m_sFiles.GetValue(m_percent)))
                {
                    // The bar is set to the share of files already finished, for example 25 for
                    // index 1 of 4.
                    object o = (uint)(m_percent * 100 / (float)m_sFiles.Length);
                    if (m_send != null)
                    {
                        m_send.OnChange(CEDCSender.GUID_EDCPBase, "base.scale", out o);
                        m_send.Refresh();
                    }
                }
                // Returning true tells the completion handler to wait for the next file's result
                // instead of ending the batch.
                return true;
            }
            LOG.MethodExit(GetCompleteFunctionName(System.Reflection.MethodBase.GetCurrentMethod()));
            return false;
        }

        private void ProcessException(Exception ex)
        {
            // Every exception is reported with the same fixed error code.
            int errCode = 108;
            m_errorHandler.ReportError(this, errCode);
        }

    }
}
