// Replacement for the Dropbox web API v1 (retired, and no outside address is reached here): the OAuth 1.0
// sign-in (request_token, the authorize page, access_token), account/info and files_put. Every API call
// must carry a valid HMAC-SHA1 signature (RFC 5849) made with the registered app's secret and the token's
// secret, over the original https address; a nonce is accepted once. Opening the authorize page stands
// for the user approving: it sends the browser on to the callback with the uid and the token.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace FakeServices
{
    /// <summary>
    /// Apps, request tokens, access tokens and used nonces are kept only in this object's memory,
    /// and a request token stays valid until it is exchanged, so every sign-in is lost with the
    /// instance.
    /// </summary>
    public class DropboxService
    {
        public const int UserId = 12345;

        private readonly ServicesServer m_server;
        private readonly Dictionary<string, string> m_apps = new Dictionary<string, string>();
        private readonly Dictionary<string, Token> m_requestTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, Token> m_accessTokens = new Dictionary<string, Token>();
        private readonly HashSet<string> m_nonces = new HashSet<string>();

        private class Token
        {
            public string Secret;
            public string AppKey;
            public bool Approved;
        }

        public DropboxService(ServicesServer server)
        {
            m_server = server;
        }

        public void AddApp(string key, string secret)
        {
            lock (m_server)
            {
                m_apps[key] = secret;
            }
        }

        internal bool Handle(ServiceRequest request)
        {
            if (request.Host == "www.dropbox.com" && request.Path == "/1/oauth/authorize")
            {
                return Authorize(request);
            }
            if (request.Host == "api.dropbox.com" && request.Path == "/1/oauth/request_token")
            {
                return RequestToken(request);
            }
            if (request.Host == "api.dropbox.com" && request.Path == "/1/oauth/access_token")
            {
                return AccessToken(request);
            }
            if (request.Host == "api.dropbox.com" && request.Path == "/1/account/info")
            {
                // Answers only uid, display_name and country, where Dropbox's account/info also
                // carried fields such as email and quota_info.
                return Signed(request, m_accessTokens) && request.Respond(200, "application/json",
                    "{\"uid\": " + UserId + ", \"display_name\": \"Local User\", \"country\": \"\"}");
            }
            if (request.Host == "api-content.dropbox.com" && request.Path.StartsWith("/1/files_put/dropbox/") && request.Method == "POST")
            {
                return FilesPut(request);
            }
            return false;
        }

        private bool RequestToken(ServiceRequest request)
        {
            if (!Signed(request, null))
            {
                return true;
            }
            string token = NewSecret();
            string secret = NewSecret();
            m_requestTokens[token] = new Token { Secret = secret, AppKey = request.Query["oauth_consumer_key"] };
            return request.Respond(200, "text/plain", "oauth_token_secret=" + secret + "&oauth_token=" + token);
        }

        private bool Authorize(ServiceRequest request)
        {
            Token token;
            if (!m_requestTokens.TryGetValue(request.Query["oauth_token"] ?? "", out token))
            {
                return request.Respond(400, "text/html", "<html><body>This sign-in link is no longer valid.</body></html>");
            }
            token.Approved = true;
            string callback = request.Query["oauth_callback"];
            if (string.IsNullOrEmpty(callback))
            {
                return request.Respond(200, "text/html", "<html><body>The app is now connected.</body></html>");
            }
            return request.Redirect(callback + (callback.Contains("?") ? "&" : "?") + "uid=" + UserId + "&oauth_token=" + request.Query["oauth_token"]);
        }

        private bool AccessToken(ServiceRequest request)
        {
            Token requestToken;
            m_requestTokens.TryGetValue(request.Query["oauth_token"] ?? "", out requestToken);
            if (!Signed(request, m_requestTokens))
            {
                return true;
            }
            if (!requestToken.Approved)
            {
                return Fail(request, 401, "Request token has not been authorized.");
            }
            m_requestTokens.Remove(request.Query["oauth_token"]);
            string token = NewSecret();
            string secret = NewSecret();
            m_accessTokens[token] = new Token { Secret = secret, AppKey = requestToken.AppKey };
            return request.Respond(200, "text/plain", "oauth_token_secret=" + secret + "&oauth_token=" + token);
        }

        private bool FilesPut(ServiceRequest request)
        {
            if (!Signed(request, m_accessTokens))
            {
                return true;
            }
            string path = HttpUtility.UrlDecode(request.Path.Substring("/1/files_put/dropbox/".Length));
            if (path.Length == 0 || path.Split('/').Any(part => part == ".." || part.Length == 0))
            {
                return Fail(request, 400, "Invalid path.");
            }
            // Stores the body under the path every time, replacing any file there and ignoring
            // overwrite and parent_rev, and answers without the rev, size and modified fields
            // Dropbox returned.
            m_server.Keep("dropbox/" + path, request.Body);
            return request.Respond(200, "application/json",
                "{\"path\": \"/" + path + "\", \"bytes\": " + request.Body.Length + ", \"root\": \"dropbox\"}");
        }

        /// <summary>
        /// Checks the app key, the token (when tokens is given) and the signature; answers 401 itself
        /// when one of them is wrong.
        /// </summary>
        private bool Signed(ServiceRequest request, Dictionary<string, Token> tokens)
        {
            NameValueCollection query = request.Query;
            string appSecret;
            if (!m_apps.TryGetValue(query["oauth_consumer_key"] ?? "", out appSecret))
            {
                return Reject(request, "Invalid consumer.");
            }
            string tokenSecret = "";
            if (tokens != null)
            {
                Token token;
                if (!tokens.TryGetValue(query["oauth_token"] ?? "", out token) || token.AppKey != query["oauth_consumer_key"])
                {
                    return Reject(request, "Invalid or expired token.");
                }
                tokenSecret = token.Secret;
            }
            // Accepts HMAC-SHA1 alone, where Dropbox also took PLAINTEXT signatures.
            if (query["oauth_signature_method"] != "HMAC-SHA1" || !m_nonces.Add(query["oauth_nonce"] ?? ""))
            {
                return Reject(request, "Bad signature method or nonce.");
            }

            string parameters = string.Join("&", query.AllKeys
                .Where(name => name != "oauth_signature")
                .SelectMany(name => query.GetValues(name).Select(value => new[] { Escape(name), Escape(value) }))
                .OrderBy(pair => pair[0], StringComparer.Ordinal).ThenBy(pair => pair[1], StringComparer.Ordinal)
                .Select(pair => pair[0] + "=" + pair[1]));
            string signatureBase = request.Method + "&" + Escape(request.OriginalURL) + "&" + Escape(parameters);
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Escape(appSecret) + "&" + Escape(tokenSecret))))
            {
                string expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                if (expected != query["oauth_signature"])
                {
                    return Reject(request, "Invalid signature.");
                }
            }
            return true;
        }

        private static bool Reject(ServiceRequest request, string error)
        {
            Fail(request, 401, error);
            return false;
        }

        private static bool Fail(ServiceRequest request, int status, string error)
        {
            return request.Respond(status, "application/json", "{\"error\": \"" + error + "\"}");
        }

        // RFC 5849 section 3.6: everything but the unreserved characters is percent-encoded.
        private static string Escape(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                sb.Append(char.IsLetterOrDigit(c) && b < 128 || "-._~".IndexOf(c) >= 0 ? c.ToString() : "%" + b.ToString("X2"));
            }
            return sb.ToString();
        }

        internal static string NewSecret()
        {
            byte[] bytes = new byte[12];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
