using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace Evernote.Common.Constants
{
    /// <summary>
    /// Paths, limits and addresses the program shares. The web server is a host name (with a port
    /// when needed) read from the "EvernoteWebServer" application setting; the web links are
    /// "https://" + that host + a path.
    /// </summary>
    public class ApplicationConstants
    {
        private const string DefaultWebServer = "localhost";
        private const int WM_USER = 0x0400;
        private static readonly ApplicationConstants _instance = new ApplicationConstants();
        private static int _maxNoteSize = 25 * 1024 * 1024;
        private static int _maxPremiumNoteSize = 50 * 1024 * 1024;

        public static ApplicationConstants Instance
        {
            get { return _instance; }
        }

        public int Revision
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return Math.Max(assembly.GetName().Version.Revision, 0);
            }
        }

        public string EvernoteWebServer
        {
            get { return (ConfigurationManager.AppSettings["EvernoteWebServer"] ?? DefaultWebServer).TrimEnd('/'); }
        }

        /// <summary>
        /// The program's version without the revision (major.minor.build), which update manifests
        /// are compared with; the revision is Revision.
        /// </summary>
        public Version Version
        {
            get
            {
                var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                return new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
            }
        }

        /// <summary>
        /// Text shown after the window title (such as "Beta"); the "AppStatus" application setting,
        /// empty when unset.
        /// </summary>
        public string AppStatus
        {
            get { return ConfigurationManager.AppSettings["AppStatus"] ?? string.Empty; }
        }

        /// <summary>
        /// Minutes between two automatic update checks.
        /// </summary>
        public int ApplicationUpdateCheckInterval
        {
            get { return 24 * 60; }
        }

        /// <summary>
        /// Milliseconds between two commits of the open notes' edits.
        /// </summary>
        public int NoteChangesTriggerTimeInterval
        {
            get { return 5000; }
        }

        /// <summary>
        /// The update manifest of the given channel on the web server.
        /// </summary>
        public string GetUpdaterUrl(UpdaterUrlType type)
        {
            return WebLink("/update/" + type.ToString().ToLowerInvariant() + "/update.xml");
        }

        /// <summary>
        /// Messages the browser clipper sends to the clipper window: EN_CLIPPER_DATA announces a
        /// clip, ENM_GETLOCALSERVERPORT precedes the WM_COPYDATA that carries it, and ENM_SHOWAPP
        /// brings the main window forward.
        /// </summary>
        public const int ENM_SHOWAPP = WM_USER + 1;
        public const int ENM_GETLOCALSERVERPORT = WM_USER + 2;
        public const int EN_CLIPPER_DATA = WM_USER + 3;

        /// <summary>
        /// What separates the addresses typed in an e-mail's To field.
        /// </summary>
        public static readonly char[] EmailDelimiters = { ',', ';' };

        /// <summary>
        /// The language the user picked for the program (set at start-up).
        /// </summary>
        public static CultureInfo Language { get; set; }

        public enum EvernoteLink
        {
            EvernoteWebsite,
            Account,
            Support,
            TechSupport,
            EVERNOTE_AD
        }

        public static string ApplicationExecutable
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                return assembly != null ? assembly.Location : Process.GetCurrentProcess().MainModule.FileName;
            }
        }

        /// <summary>
        /// Where the ads shown in the program are kept while shown.
        /// </summary>
        public static string TempAdsBufferDir
        {
            get { return Path.Combine(Path.GetTempPath(), "AdsBuffer"); }
        }

        public static string CreateAccountUri
        {
            get { return WebLink("/register"); }
        }

        public static string ForgotPasswordUri
        {
            get { return WebLink("/ForgotPassword.action"); }
        }

        public static string TrunkUri
        {
            get { return WebLink("/trunk"); }
        }

        public static Uri WelcomeEvernoteVideoLink
        {
            get { return new Uri(WebLink("/video/welcome")); }
        }

        public static string GetEvernoteLink(EvernoteLink link)
        {
            return GetEvernoteLink(link, new LinkBuilderContext());
        }

        /// <summary>
        /// The page on the web server; what the context knows about the account goes along as query
        /// parameters (auth, username, email, premium), so the page can open for that account.
        /// </summary>
        public static string GetEvernoteLink(EvernoteLink link, LinkBuilderContext context)
        {
            string path;
            switch (link)
            {
                case EvernoteLink.Account:
                    path = "/account";
                    break;
                case EvernoteLink.Support:
                case EvernoteLink.TechSupport:
                    path = "/support";
                    break;
                case EvernoteLink.EVERNOTE_AD:
                    path = "/ad";
                    break;
                default:
                    path = "/";
                    break;
            }
            var query = new StringBuilder();
            if (context != null)
            {
                AddParameter(query, "auth", context.AuthToken);
                AddParameter(query, "username", context.UserName);
                AddParameter(query, "email", context.Email);
                if (context.IsPremium)
                    AddParameter(query, "premium", "1");
            }
            return WebLink(path) + query;
        }

        public static string GetSharingLink(string authToken, Guid notebookGuid)
        {
            return WebLink("/share/notebook/" + notebookGuid) + "?auth=" + Uri.EscapeDataString(authToken ?? string.Empty);
        }

        public static string GetNoteHistoryLink(Guid noteGuid)
        {
            return WebLink("/note/" + noteGuid + "/history");
        }

        /// <summary>
        /// What is asked before the note history is opened, to see the web server answers.
        /// </summary>
        public static string GetNoteHistoryLinkToCheckConnection(Guid noteGuid)
        {
            return WebLink("/");
        }

        public static string OnViewOnMap(double latitude, double longitude)
        {
            return WebLink(string.Format(CultureInfo.InvariantCulture, "/map?lat={0}&lon={1}", latitude, longitude));
        }

        private static string WebLink(string path)
        {
            return "https://" + Instance.EvernoteWebServer + path;
        }

        private static void AddParameter(StringBuilder query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                query.Append(query.Length == 0 ? '?' : '&').Append(name).Append('=').Append(Uri.EscapeDataString(value));
        }

        public static string ApplicationDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string AttributesDefinitionFile
        {
            get { return "Attributes.xml"; }
        }

        /// <summary>
        /// Largest note of a free account, in bytes; the account's real limit is set once the
        /// database is open.
        /// </summary>
        public static int MaxNoteSize
        {
            get { return _maxNoteSize; }
        }

        public static int MaxPremiumNoteSize
        {
            get { return _maxPremiumNoteSize; }
        }

        public static void SetMaxFreeNoteSize(int size)
        {
            _maxNoteSize = size;
        }

        public static void SetMaxPremiumNoteSize(int size)
        {
            _maxPremiumNoteSize = size;
        }

        public static string GetUpgradeAccountLink(LinkBuilderContext context)
        {
            return WebLink("/Checkout.action?auth=" + Uri.EscapeDataString(context.AuthToken ?? string.Empty));
        }

        /// <summary>
        /// The address the editor uses for a resource: "en-resource://database/12:3.png".
        /// </summary>
        public static string GetResourceUrl(int uid, string page, string extension)
        {
            return string.Format("en-resource://database/{0}:{1}.{2}", uid, page, extension);
        }

        /// <summary>
        /// The address of one page of a resource: "en-resource://database/12:3.page2.png", which
        /// Resource.GetResourceIdFromUrl reads back.
        /// </summary>
        public static string GetResourceUrl(int uid, int index, int pageIndex, string extension)
        {
            return string.Format("en-resource://database/{0}:{1}.page{2}.{3}", uid, index, pageIndex, extension);
        }
    }

    /// <summary>
    /// What a link to the web site carries about the signed-in account.
    /// </summary>
    public class LinkBuilderContext
    {
        public string AuthToken { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public bool IsPremium { get; set; }
    }
}
