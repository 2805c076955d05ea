using System;
using System.Configuration;
using System.Reflection;

namespace Evernote.Common.Constants
{
    /// <summary>
    /// Paths, limits and addresses the program shares. The web server comes from the
    /// "EvernoteWebServer" application setting.
    /// </summary>
    public class ApplicationConstants
    {
        private const string DefaultWebServer = "https://localhost";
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
            return Instance.EvernoteWebServer + "/Checkout.action?auth=" + Uri.EscapeDataString(context.AuthToken ?? string.Empty);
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
    }
}
