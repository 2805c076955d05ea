/*
 * Uploads images to Picasa Web Albums, using an embedded web browser for Google sign-in and the
 * Google Data Picasa client to send the files. Each URL the browser reaches is passed to
 * ProcessAutorizedURL and ProcessLoggedStateByURL. These move m_loggingState between login states
 * and take the current album from the page address. On the first upload, uploadImageImpl builds
 * the PicasaService with an OAuth2 request factory, finds the album id by matching album page
 * addresses, and starts an asynchronous insert. ResetToken drops the service so the next upload
 * builds it again, and CancelUpload stops the pending insert through the shared progress object.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using edcPlugins;
using EDCSender;


using Google.Picasa;
using Google.GData.Client;
using Google.GData.Photos;

using EasyDocumentCreator.SNS.Logger;
using System.Reflection;

/** \addtogroup SNSPlugin
*  @{
*/
namespace snsPlugins
{
    /// @brief Plugin class for handling Picasa with Google Data API .net client library
    public class snsPicasaUploader : snsBaseGoogleUploader
    {
        /// <summary>
        /// The landing page marks "no album open". Any URL starting with the host address counts as
        /// a signed-in page. Addresses under the "lh" prefix are app pages, not album pages.
        /// </summary>
        protected const string googlePicasaAlbums = "https://picasaweb.google.com/lh/myphotos?noredirect=1";
        protected const string googlePicasaAlbumsUrl = "https://picasaweb.google.com/";
        protected const string googlePicasaAlbumsPrefix = "https://picasaweb.google.com/lh";
        protected const string googlePicasaAuthkey = "?authkey=";


        /// <summary>
        /// Null until the first upload builds it in uploadImageImpl, and set back to null by
        /// ResetToken so a fresh token and service are made next time.
        /// </summary>
        protected PicasaService m_PicasaService = null;
        protected GOAuth2RequestFactory m_reqPicasaFactory = null;

        /// <summary>
        /// Passed as the user-state token to both InsertAsync and CancelAsync. The same instance is
        /// reused, and its fields are overwritten for each file.
        /// </summary>
        protected UploadProgress m_PicasaFileProgress = null;

        /// @copydoc ISNSPlugin::GetSNSName()
        public override string GetSNSName()
        {
            return "Picasa";
        }

        /// @copydoc ISNSPluginHandler::GetSNSDescription()
        public override string GetSNSDescription()
        {
            return "Upload image to Picasa service.";
        }
        /// @copydoc ISNSPluginHandler::Init()
        public override void Init(WebBrowser browser, CEDCSender send, ErrorHandler errorHandler, Array listOfFiles, string status)
        {
            base.Init(browser, send, errorHandler, listOfFiles, status);
        }

        /// @copydoc ISNSPluginHandler::IsUploadAvailable()
        public override bool IsUploadAvailable()
        {
            // All three must hold: token data present, at least one file queued, and the browser
            // seen in a signed-in state.
            return (m_googleAuthData != null && m_sFiles.Length > 0 && m_loggingState == LoginStatus.LOGGED_IN);
        }

        /// @copydoc ISNSPluginHandler::CancelUpload()
        public override void CancelUpload(bool isWellFinished)
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), "isWellFinished:{0}", isWellFinished);
            // Before the first upload neither object exists, so there is no async insert to
            // cancel.
            if (m_PicasaService != null && m_PicasaFileProgress != null)
            {
                m_PicasaService.CancelAsync(m_PicasaFileProgress);
            }

            base.CancelUpload(isWellFinished);
            LOG.MethodExit(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()));
        }

        /// @copydoc ISNSPlugin::ResetToken()
        public override void ResetToken()
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()));
            // With the service cleared, the next uploadImageImpl must get a new token. Clearing
            // the album sends uploads to the default album.
            m_googleAuthData = null;
            m_PicasaService = null;
            m_sCurrAlbum = "";
            LOG.MethodExit(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()));
        }

        /// @copydoc ISNSPlugin::ProcessAutorizedURL(string sUrl)
        public override void ProcessAutorizedURL(string sUrl)
        {
            // Index 0 means the URL begins with the OAuth redirect address, which carries the
            // authorization data that the base class extracts.
            int index = sUrl.IndexOf("http://www.vendor.example/edc");
            LOG.MethodEntry(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), "sUrl:{0} index:{1}", sUrl, index);
            if (index == 0)           // starts by callback
            {
                base.ProcessAutorizedURL(sUrl); // get access points
            }
            else
            {   // test if authorized
                index = sUrl.IndexOf(googlePicasaAlbumsUrl);
                if (index == 0)
                {
                    // The landing page means no album is open. Any other page outside the "lh"
                    // prefix, such as an album page, is kept as the current album.
                    if (sUrl.IndexOf(googlePicasaAlbums) >= 0)
                    {
                        m_sCurrAlbum = "";
                    }
                    else if (sUrl.IndexOf(googlePicasaAlbumsPrefix) < 0)
                    {
                        m_sCurrAlbum = sUrl;
                        if (m_sCurrAlbum.Length > 0 && m_sCurrAlbum[m_sCurrAlbum.Length - 1] == '#')
                        {
                            m_sCurrAlbum = m_sCurrAlbum.Substring(0, m_sCurrAlbum.Length - 1);
                        }//if
                    }
                    // Any page on the Picasa host sets the logged-in state, including "lh" pages
                    // that leave the album unchanged.
                    m_loggingState = LoginStatus.LOGGED_IN;
                }
                LOG.Debug("{0} m_loggingState:{1} m_sCurrAlbum:{2}", GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), m_loggingState, m_sCurrAlbum);
            }

            // The logout check runs for every URL, redirect callbacks included.
            if (IsLoggedOut(sUrl))
            {
                m_loggingState = LoginStatus.LOGGED_OUT;
                ResetToken();
            }

            // After logout, reaching the Google sign-in page with elo=1 starts token renewal, the
            // same trigger ProcessLoggedStateByURL uses.
            if (m_loggingState.Equals(LoginStatus.LOGGED_OUT) && m_googleAuthData == null &&
                    sUrl.Contains("accounts.google.com/ServiceLogin?elo=1"))
            {
                RenewAccessToken();
            }
            LOG.MethodExit(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), "m_loggingState:{0}", m_loggingState);
        }

        protected override bool uploadImageImpl(string s_path, string s_name, byte[] image, string s_content)
        {
            LOG.MethodEntry(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), "s_name:{0}", s_name);
            bool bRet = false;
            // Recorded before the token check, so the name is set even when no upload starts.
            m_sFileInUpload = s_name;
            if (m_googleAuthData != null)
            {
                try
                {
                    if (m_PicasaService == null)
                    {
                        ObtainNewGoogleAccessToken();
                        // This plain Exception is not caught by the GDataRequestException handler
                        // below, so it goes up to the caller.
                        if (m_googleAuthData == null || string.IsNullOrEmpty(m_googleAuthData.access_token))
                        {
                            throw new Exception("Unknown error during authentification. Try to go to main menu and make upload again.");
                        }
                        m_PicasaService = new PicasaService("anonymous");
                        OAuth2Parameters parameters = new OAuth2Parameters();
                        parameters.ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
                        parameters.ClientSecret = "YOUR_CLIENT_SECRET";
                        parameters.AccessType = m_googleAuthData.token_type;
                        parameters.AccessToken = m_googleAuthData.access_token;
                        parameters.RefreshToken = m_googleAuthData.refresh_token;
                        parameters.TokenExpiry = new DateTime(m_googleAuthData.expires_in);
                        parameters.TokenType = m_googleAuthData.token_type;
                        // The request factory carries the OAuth2 tokens on every service request.
                        // Without it, the service would send unauthenticated requests.
                        m_reqPicasaFactory = new GOAuth2RequestFactory("lh2", "Easy Document Creator", parameters);
                        m_reqPicasaFactory.AccountType = "google";
                        m_reqPicasaFactory.UseSSL = true;
                        m_reqPicasaFactory.Timeout = 100000;

                        m_PicasaService.RequestFactory = m_reqPicasaFactory;
                        // Handlers are attached only when the service is created. Each rebuild
                        // after ResetToken makes a new service with its own subscriptions.
                        m_PicasaService.AsyncOperationCompleted += new AsyncOperationCompletedEventHandler(onGoogleDone);
                        m_PicasaService.AsyncOperationProgress += new AsyncOperationProgressEventHandler(onGoogleProgress);
                        m_PicasaFileProgress = new UploadProgress();

                    }

                    // Stays "default" when no album is open or when no album in the list matches
                    // the stored address.
                    string s_album_id = "default";           // id in query uri

                    if (m_sCurrAlbum.Length > 0)
                    {
                        // Fetches the user's album list on each upload while an album is open. The
                        // album's AlternateUri text must equal the stored page address exactly.
                        AlbumQuery aq = new AlbumQuery(PicasaQuery.CreatePicasaUri("default"));
                        PicasaFeed feed = m_PicasaService.Query(aq);
                        foreach (PicasaEntry entry in feed.Entries)
                        {
                            Album gAlbum = new Album();
                            gAlbum.AtomEntry = entry;
                            if (entry.AlternateUri.ToString() == m_sCurrAlbum)
                            {
                                s_album_id = gAlbum.Id;
                                break;
                            }
                        }
                    }
                    Uri postUri = new Uri(PicasaQuery.CreatePicasaUri("default", s_album_id));
                    LOG.Debug("{0} postUri:{1} s_album_id:{2}", GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), postUri.ToString(), s_album_id);

                    PhotoEntry photo = new PhotoEntry();
                    photo.Summary.Text = s_name;
                    // MediaSource takes picture name and content.
                    photo.MediaSource = new MediaFileSource(new MemoryStream(image), s_name, s_content);
                    // send file async
                    m_PicasaFileProgress.file = s_name;
                    // Progress fields are reset for each file, so percent starts at 0 for the
                    // progress handler.
                    m_PicasaFileProgress.path = s_path;
                    m_PicasaFileProgress.percent = 0;

                    // Returns at once. Success or failure arrives later in onGoogleDone, so a true
                    // result means only that the insert was started.
                    m_PicasaService.InsertAsync(postUri, photo, m_PicasaFileProgress);

                    bRet = true;

                }
                catch (GDataRequestException ex)
                {
                    // Only Google Data request errors are handled here. processException reports
                    // them, and the method then returns false.
                    LOG.Debug("{0} Exception Message:{1}", GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), ex.Message);
                    processException(ex);
                }
            } // if tokens
            LOG.MethodExit(GetCompleteFunctionName(MethodInfo.GetCurrentMethod()), "bRet:{0}", bRet);
            return bRet;
        }// function uploadImageImpl

        /// @copydoc snsBaseGoogleUploader::getIconAssembly()
        protected override Bitmap getIconAssembly()
        {
            return snsPicasaPlugin.Properties.Resources.sns_logo_picasa_small;
        }

        /// @copydoc snsBaseGoogleUploader::navigateTopSignedInURL()
        protected override void navigateTopSignedInURL()
        {
            // Opens the landing page, which ProcessAutorizedURL treats as "no album open".
            uploadBrowser.Navigate(googlePicasaAlbums);
        }

        /// @copydoc snsBaseGoogleUploader::ProcessLoggedStateByURL(string urlIncoming)
        protected override void ProcessLoggedStateByURL(string urlIncoming)
        {
            // Every check below tests the old m_loggingState, not status, so each URL makes at
            // most one step from the state it began in. Example: in LOGGING_IN, a "lh/myphotos"
            // URL gives LOGGING_IN_BY_DEVICE, and the next myphotos URL gives LOGGED_IN.
            LoginStatus status = m_loggingState;
            if (m_loggingState.Equals(LoginStatus.LOGGING_IN) && urlIncoming.Contains("lh/myphotos"))
            {
                status = LoginStatus.LOGGING_IN_BY_DEVICE;
            }
            if (m_loggingState.Equals(LoginStatus.LOGGING_IN) && urlIncoming.Contains("accounts.google.com/o/oauth2/postmessageRelay?parent="))
            {
                status = LoginStatus.LOGGED_IN;
            }
            if (m_loggingState.Equals(LoginStatus.LOGGING_IN_BY_DEVICE) && urlIncoming.Contains("lh/myphotos"))
            {
                status = LoginStatus.LOGGED_IN;
            }
            if (m_loggingState.Equals(LoginStatus.LOGGED_IN) && urlIncoming.Contains("/accounts/Logout"))
            {
                status = LoginStatus.LOGGED_OUT;
                // Dropping the token data makes the sign-in check below able to match on a later
                // URL.
                m_googleAuthData = null;
            }
            if (m_loggingState.Equals(LoginStatus.LOGGED_OUT) && m_googleAuthData == null &&
                    urlIncoming.Contains("accounts.google.com/ServiceLogin?elo=1"))
            {
                RenewAccessToken();
                status = LoginStatus.LOGGING_IN;
                // Restarts the OAuth consent flow for the Docs and Picasa scopes. Offline access
                // with forced approval asks Google for a refresh token, and the response code
                // returns to the redirect address that ProcessAutorizedURL recognizes.
                string url = string.Format(
                    "{0}?scope={1}&state=%2Fprofile&redirect_uri={2}&response_type=code&client_id={3}&approval_prompt=force&access_type=offline",
                    "https://accounts.google.com/o/oauth2/auth", "https://docs.google.com/feeds+https://picasaweb.google.com/data", "http://www.vendor.example/edc", "YOUR_CLIENT_ID.apps.googleusercontent.com"
                    );
                uploadBrowser.Navigate(url);
            }
            // The sender is refreshed only when the state actually changes, so repeated URLs cause
            // no redraw.
            if (!status.Equals(m_loggingState))
            {
                m_loggingState = status;
                m_send.Refresh();
            }
        }// function ProcessLoggedStateByURL


    }// class snsPicasaUploader
}// namespace snsPlugins

///@}
