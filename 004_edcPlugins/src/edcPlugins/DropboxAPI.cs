/*
 * Wraps the OAuth 1.0 sign-in and file upload of the Dropbox version 1 HTTP API. A caller first
 * gets a request token with GetRequestToken and sends the user to the link from
 * GetAuthorizationLink. It then trades the authorized token for an access token with
 * GetAccessToken, and GetUserID and UploadImage sign their calls with that access token. Each
 * signed method builds a fresh HMAC-SHA1 signature from the app key and secret, a new nonce and a
 * timestamp, and passes the signed query string to HttpAPILayer. Upload progress and completion go
 * to the handlers stored by SetEventHandlers, which UploadImage hands to an asynchronous post.
 */
using System;
using System.Security.Cryptography;
using System.Net;
using System.Web;
using System.Windows.Forms;

using EasyDocumentCreator.SNS.Logger;
using EasyDocumentCreator.SNS.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using OAuth;

namespace edcPlugins
{
    /// <summary>
    /// Holds only the app credentials, the callback and the upload handlers; no token is stored
    /// here, so every method that needs a token takes it as a parameter.
    /// </summary>
    public class DropboxAPI
    {
        protected string m_appKey = string.Empty;
        protected string m_appSecret = string.Empty;
        /// <summary>
        /// Appended to the authorization link as oauth_callback as it is, without URL encoding.
        /// </summary>
        protected string callbackURL = string.Empty;

        public DropboxAPI(string appKey, string appSecret, string callback)
        {
            m_appKey = appKey;
            m_appSecret = appSecret;
            callbackURL = callback;
        }

        /// <summary>
        /// Both stay null until SetEventHandlers runs, and UploadImage passes them on unchanged.
        /// </summary>
        protected System.Net.UploadProgressChangedEventHandler m_progressHandler;
        protected System.Net.UploadDataCompletedEventHandler m_completeHandler;

        public void SetEventHandlers(System.Net.UploadProgressChangedEventHandler progressHandler, System.Net.UploadDataCompletedEventHandler completeHandler)
        {
            m_progressHandler = progressHandler;
            m_completeHandler = completeHandler;
        }

        /// <summary>
        /// FilesPost ends in a slash so that the root name and the file path can be appended to it
        /// directly.
        /// </summary>
        protected const string RequestToken = "https://api.dropbox.com/1/oauth/request_token";
        protected const string Authorize = "https://www.dropbox.com/1/oauth/authorize";
        protected const string AccessToken = "https://api.dropbox.com/1/oauth/access_token";
        protected const string AccountInfo = "https://api.dropbox.com/1/account/info";
        protected const string FilesPost = "https://api-content.dropbox.com/1/files_put/";

        /// <summary>
        /// Holds the two values parsed from a token response body.
        /// </summary>
        public class DropboxRequestTokenData
        {
            public string oauth_token_secret;
            public string oauth_token;
        }

        /// <summary>
        /// Adds no members; only its type differs, so methods that need an access token take it
        /// instead of a request token.
        /// </summary>
        public class DropboxAccessTokenData : DropboxRequestTokenData
        {
        }

        public void SetAuthTokenIndirect(DropboxAccessTokenData token)
        {
        }

        public string GetUserHomePage(string uid)
        {
                      string homePageUrl = "https://www.dropbox.com/home#!/home";
                      return homePageUrl;
        }

        public DropboxRequestTokenData GetRequestToken()
        {
            Uri uri = new Uri(RequestToken);
            OAuth.OAuthBase oauthBase = new OAuthBase();
            string nonce = oauthBase.GenerateNonce();
            string timeStamp = oauthBase.GenerateTimeStamp();
            string normalizedUrl;
            string normalizedRequestParameters;

            // Signs with an empty token and token secret because no token exists yet at this first
            // step.
            string sig = oauthBase.GenerateSignature(uri,
                          m_appKey, m_appSecret,
                          string.Empty, string.Empty, "GET", timeStamp, nonce,
                        OAuthBase.SignatureTypes.HMACSHA1,
                        out normalizedUrl,
                        out normalizedRequestParameters);
            // A base64 signature can hold '+', '/' and '=', which must be percent-encoded before
            // they go into the query string.
            sig = HttpUtility.UrlEncode(sig);

            string queryParameters = "oauth_consumer_key={0}&oauth_nonce={1}&oauth_timestamp={2}&oauth_signature_method={3}&oauth_version={4}&oauth_signature={5}";

            // The parameters sent must match those the signature was built from, so the method
            // name and version are fixed to agree with SignatureTypes.HMACSHA1.
            queryParameters = string.Format(queryParameters, m_appKey, nonce, timeStamp, "HMAC-SHA1", "1.0", sig);
            string body = HttpAPILayer.CallFunctionGetSync(RequestToken, queryParameters);
                 
            DropboxRequestTokenData token = new DropboxRequestTokenData();
            // The response body is form-encoded, for example oauth_token_secret=a&oauth_token=b,
            // and each value is pulled out by name, searching from offset 0.
            token.oauth_token_secret = HttpAPILayer.ExtractParameterFromURL(body, "oauth_token_secret", 0);
            token.oauth_token = HttpAPILayer.ExtractParameterFromURL(body, "oauth_token", 0);

            return token;
        }

        public string GetAuthorizationLink(DropboxRequestTokenData requestToken)
        {
            // Neither the token nor the callback is encoded, and no network call is made; the link
            // is only meant to be opened in a browser.
            string queryParameters = "oauth_token=" + requestToken.oauth_token;
            queryParameters += "&oauth_callback=" + callbackURL;
            string userAuthorizationURL = Authorize+ "?" + queryParameters;

            return userAuthorizationURL;
        }

        public DropboxAccessTokenData GetAccessToken(string authorized_token, DropboxRequestTokenData requestToken)
        {
            Uri uri = new Uri(AccessToken);

            OAuth.OAuthBase oauthBase = new OAuthBase();
            string nonce = oauthBase.GenerateNonce();
            string timeStamp = oauthBase.GenerateTimeStamp();
            string normalizedUrl;
            string normalizedRequestParameters;

            // Signs with the token returned through the callback and with the secret of the
            // earlier request token, which ties this exchange to that first step.
            string sig = oauthBase.GenerateSignature(uri,
                          m_appKey, m_appSecret,
                          authorized_token, requestToken.oauth_token_secret, "GET", timeStamp, nonce,
                        OAuthBase.SignatureTypes.HMACSHA1,
                        out normalizedUrl,
                        out normalizedRequestParameters);
            sig = HttpUtility.UrlEncode(sig);

            string queryParameters = "oauth_consumer_key={0}&oauth_token={1}&oauth_nonce={2}&oauth_timestamp={3}&oauth_signature_method={4}&oauth_version={5}&oauth_signature={6}";
            queryParameters = string.Format(queryParameters, m_appKey, authorized_token, nonce, timeStamp, "HMAC-SHA1", "1.0", sig);
            string body = HttpAPILayer.CallFunctionGetSync(AccessToken, queryParameters);

            DropboxAccessTokenData token = new DropboxAccessTokenData();
            token.oauth_token_secret = HttpAPILayer.ExtractParameterFromURL(body, "oauth_token_secret", 0); 
            token.oauth_token = HttpAPILayer.ExtractParameterFromURL(body, "oauth_token", 0);

            return token;
        }

        /// <summary>
        /// Returns the account uid from the account-info JSON, or -1 when the response is empty or
        /// any step throws, such as a network error or a missing or non-numeric uid field.
        /// </summary>
        public int GetUserID(DropboxAccessTokenData token)
        {
            try
            {
                Uri uri = new Uri(AccountInfo);
                OAuth.OAuthBase oauthBase = new OAuthBase();
                string nonce = oauthBase.GenerateNonce();
                string timeStamp = oauthBase.GenerateTimeStamp();
                string normalizedUrl;
                string normalizedRequestParameters;

                string sig = oauthBase.GenerateSignature(uri,
                              m_appKey, m_appSecret,
                              token.oauth_token, token.oauth_token_secret, "GET", timeStamp, nonce,
                            OAuthBase.SignatureTypes.HMACSHA1,
                            out normalizedUrl,
                            out normalizedRequestParameters);
                sig = HttpUtility.UrlEncode(sig);

                string queryParameters = "oauth_consumer_key={0}&oauth_token={1}&oauth_nonce={2}&oauth_timestamp={3}&oauth_signature_method={4}&oauth_version={5}&oauth_signature={6}";
                queryParameters = string.Format(queryParameters, m_appKey, token.oauth_token, nonce, timeStamp, "HMAC-SHA1", "1.0", sig);

                string ret = HttpAPILayer.CallFunctionGetSync(AccountInfo, queryParameters);
                if (string.IsNullOrEmpty(ret))
                    return -1;
                var obj = JObject.Parse(ret);
                // The int cast throws if uid is absent or cannot be converted, and the catch below
                // turns that into -1.
                var uid = (int)obj["uid"];
                return uid;
            }
            catch (Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// Always returns true once the request is started; the outcome arrives later through the
        /// completion handler set by SetEventHandlers, so that must be called first.
        /// </summary>
        public bool UploadImage(DropboxAccessTokenData token, string filename, string contenttype, byte[] image)
        {
            // The file path follows the root name "dropbox", so a filename such as photos/a.png
            // lands in the photos folder of the account.
            string url = FilesPost + "dropbox/" + filename;
            Uri uri = new Uri(url);

            OAuth.OAuthBase oauthBase = new OAuthBase();
            string nonce = oauthBase.GenerateNonce();
            string timeStamp = oauthBase.GenerateTimeStamp();
            string normalizedUrl;
            string normalizedRequestParameters;

            // Signed as POST over the full file URL; the query string carries the OAuth
            // parameters, while the image bytes are added to the request as a blob.
            string sig = oauthBase.GenerateSignature(uri,
                          m_appKey, m_appSecret,
                          token.oauth_token, token.oauth_token_secret, "POST", timeStamp, nonce,
                        OAuthBase.SignatureTypes.HMACSHA1,
                        out normalizedUrl,
                        out normalizedRequestParameters);
            sig = HttpUtility.UrlEncode(sig);
            string queryParameters = "oauth_consumer_key={0}&oauth_token={1}&oauth_nonce={2}&oauth_timestamp={3}&oauth_signature_method={4}&oauth_version={5}&oauth_signature={6}";
            queryParameters = string.Format(queryParameters, m_appKey, token.oauth_token, nonce, timeStamp, "HMAC-SHA1", "1.0", sig);

            var request = new HttpAPILayer.EDCWebRequest();
            request.Construct(url);
            request.AddBlob(image);
            request.InvokePostAsync(queryParameters, m_progressHandler, m_completeHandler);

            return true;
        }

    }
}
