using System;
using System.Configuration;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Utils;

namespace Evernote.UI.Tasks
{
    /// <summary>
    /// Finds the place names of a note's position (reverse geocoding): the country and three
    /// levels of administrative areas. It asks the geocoding service at the "GeoLocationServer"
    /// setting (default http://localhost) in the form of OpenStreetMap's Nominatim,
    /// GET {server}/reverse?format=xml&amp;lat=..&amp;lon=.., and reads the answer's addressparts.
    /// A failed lookup is logged and ExecuteCompleted is not raised.
    /// </summary>
    public class GeoLocationTask : Task
    {
        private const string DefaultServer = "http://localhost";

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// The note the position belongs to.
        /// </summary>
        public int Uid { get; set; }

        public string GeoCountry { get; private set; }

        public string GeoAdminLevel1 { get; private set; }

        public string GeoAdminLevel2 { get; private set; }

        public string GeoAdminLevel3 { get; private set; }

        private static string Server
        {
            get { return (ConfigurationManager.AppSettings["GeoLocationServer"] ?? DefaultServer).TrimEnd('/'); }
        }

        protected override object ExecuteInternal()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}/reverse?format=xml&lat={1}&lon={2}",
                Server, Latitude, Longitude);
            string answer;
            using (var client = new CustomWebClient { Encoding = Encoding.UTF8 })
            {
                answer = client.DownloadString(url);
            }

            XElement parts = XDocument.Parse(answer).Root.Element("addressparts");
            if (parts != null)
            {
                GeoCountry = Part(parts, "country");
                GeoAdminLevel1 = Part(parts, "state");
                GeoAdminLevel2 = Part(parts, "county");
                // The smallest named place: a city, else a town, else a village.
                GeoAdminLevel3 = Part(parts, "city") ?? Part(parts, "town") ?? Part(parts, "village");
            }
            return null;
        }

        private static string Part(XElement parts, string name)
        {
            XElement part = parts.Element(name);
            return part == null ? null : part.Value;
        }
    }
}
