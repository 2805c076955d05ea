// Replacement for Google's OAuth2 endpoints and the Picasa Web Albums Data API (retired, and no outside
// address is reached here): the consent page (opening it stands for the user approving: it sends the
// browser on to redirect_uri with a code), the token endpoint (authorization_code and refresh_token
// grants, checked against the registered client), the signed-in user's album feed, and the photo insert
// into an album, which keeps the picture under picasa/<album>/<Slug>. Every Picasa request must carry a
// valid access token ("Authorization: Bearer ...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace FakeServices
{
    /// <summary>
    /// Keeps clients, one-use codes, refresh tokens, access tokens and albums in memory. Handle
    /// picks a handler by host, path and method, and the Picasa handlers answer only after
    /// Authorized has accepted the bearer token. AddClient and AddAlbum lock the server object, as
    /// the listener thread does around Handle, so they can be called while it serves.
    /// </summary>
    public class GoogleService
    {
        public const string UserName = "localuser";

        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace GPhoto = "http://schemas.google.com/photos/2007";
        private const string AlbumsFeed = "/data/feed/api/user/default";

        private readonly ServicesServer m_server;
        private readonly Dictionary<string, string> m_clients = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> m_codes = new Dictionary<string, string[]>();
        private readonly Dictionary<string, string> m_refreshTokens = new Dictionary<string, string>();
        private readonly HashSet<string> m_accessTokens = new HashSet<string>();
        private readonly Dictionary<string, string> m_albums = new Dictionary<string, string> { { "default", "default" } };

        public GoogleService(ServicesServer server)
        {
            m_server = server;
        }

        public void AddClient(string id, string secret)
        {
            lock (m_server)
            {
                m_clients[id] = secret;
            }
        }

        /// <summary>Adds an album of the user and returns its id.</summary>
        public string AddAlbum(string name)
        {
            lock (m_server)
            {
                string id = (5000 + m_albums.Count).ToString();
                m_albums[id] = name;
                return id;
            }
        }

        /// <summary>The address of an album's page, which the album feed gives as its alternate link.</summary>
        public static string AlbumPage(string name)
        {
            return "https://picasaweb.google.com/" + UserName + "/" + name;
        }

        internal bool Handle(ServiceRequest request)
        {
            if (request.Host == "accounts.google.com" && request.Path == "/o/oauth2/auth")
            {
                return Consent(request);
            }
            if (request.Host == "accounts.google.com" && request.Path == "/o/oauth2/token" && request.Method == "POST")
            {
                return Token(request);
            }
            if (request.Host == "picasaweb.google.com" && request.Path == AlbumsFeed)
            {
                return Authorized(request) && request.Respond(200, "application/atom+xml", Feed().ToString());
            }
            if (request.Host == "picasaweb.google.com" && request.Path.StartsWith(AlbumsFeed + "/albumid/") && request.Method == "POST")
            {
                return Authorized(request) && Insert(request);
            }
            return false;
        }

        private bool Consent(ServiceRequest request)
        {
            string redirect = request.Query["redirect_uri"];
            if (!m_clients.ContainsKey(request.Query["client_id"] ?? "") || request.Query["response_type"] != "code" || string.IsNullOrEmpty(redirect))
            {
                return request.Respond(400, "text/html", "<html><body>Error: invalid_client or invalid_request</body></html>");
            }
            string code = DropboxService.NewSecret();
            m_codes[code] = new[] { request.Query["client_id"], redirect };
            string state = request.Query["state"];
            return request.Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code +
                (state == null ? "" : "&state=" + HttpUtility.UrlEncode(state)));
        }

        private bool Token(ServiceRequest request)
        {
            var form = request.Form();
            string clientId = form["client_id"] ?? "";
            string secret;
            if (!m_clients.TryGetValue(clientId, out secret) || secret != form["client_secret"])
            {
                return request.Respond(401, "application/json", "{\"error\": \"invalid_client\"}");
            }

            string[] issued;
            string owner;
            string refreshToken = null;
            if (form["grant_type"] == "authorization_code" && m_codes.TryGetValue(form["code"] ?? "", out issued)
                && issued[0] == clientId && issued[1] == form["redirect_uri"])
            {
                m_codes.Remove(form["code"]);
                refreshToken = DropboxService.NewSecret();
                m_refreshTokens[refreshToken] = clientId;
            }
            else if (!(form["grant_type"] == "refresh_token" && m_refreshTokens.TryGetValue(form["refresh_token"] ?? "", out owner) && owner == clientId))
            {
                return request.Respond(400, "application/json", "{\"error\": \"invalid_grant\"}");
            }

            string accessToken = DropboxService.NewSecret();
            // Access tokens are kept for as long as this service lives, so a token given here
            // keeps working past the expires_in of 3600 seconds it reports, unlike Google's, which
            // are refused once they expire.
            m_accessTokens.Add(accessToken);
            return request.Respond(200, "application/json", "{\"access_token\": \"" + accessToken + "\", \"token_type\": \"Bearer\", \"expires_in\": 3600" +
                (refreshToken == null ? "" : ", \"refresh_token\": \"" + refreshToken + "\"") + "}");
        }

        private bool Authorized(ServiceRequest request)
        {
            string header = request.Header("Authorization") ?? "";
            if (header.StartsWith("Bearer ") && m_accessTokens.Contains(header.Substring("Bearer ".Length)))
            {
                return true;
            }
            request.Respond(401, "text/plain", "Token invalid - Invalid token: Cannot parse AuthSub token.");
            return false;
        }

        private XElement Feed()
        {
            return new XElement(Atom + "feed", new XAttribute(XNamespace.Xmlns + "gphoto", GPhoto.NamespaceName),
                new XElement(Atom + "title", UserName),
                m_albums.Where(album => album.Key != "default").Select(album => new XElement(Atom + "entry",
                    new XElement(Atom + "id", "https://picasaweb.google.com" + AlbumsFeed + "/albumid/" + album.Key),
                    new XElement(Atom + "title", album.Value),
                    new XElement(Atom + "link", new XAttribute("rel", "alternate"), new XAttribute("type", "text/html"), new XAttribute("href", AlbumPage(album.Value))),
                    new XElement(GPhoto + "id", album.Key),
                    new XElement(GPhoto + "name", album.Value))));
        }

        private bool Insert(ServiceRequest request)
        {
            string albumId = request.Path.Substring((AlbumsFeed + "/albumid/").Length);
            string album;
            string name = request.Header("Slug");
            if (!m_albums.TryGetValue(albumId, out album))
            {
                return request.Respond(404, "text/plain", "No album found.");
            }
            if (string.IsNullOrEmpty(name) || name.Contains("/") || name.Contains("\\") || name == "..")
            {
                return request.Respond(400, "text/plain", "Invalid Slug.");
            }
            m_server.Keep("picasa/" + album + "/" + name, request.Body);
            XElement entry = new XElement(Atom + "entry", new XAttribute(XNamespace.Xmlns + "gphoto", GPhoto.NamespaceName),
                new XElement(Atom + "title", name),
                new XElement(Atom + "content", new XAttribute("type", request.Header("Content-Type") ?? ""), new XAttribute("src", AlbumPage(album) + "#" + name)),
                new XElement(GPhoto + "albumid", albumId),
                new XElement(GPhoto + "size", request.Body.Length));
            return request.Respond(201, "application/atom+xml", entry.ToString());
        }
    }
}
