// Replacement for the Google Data API client's Picasa part (Google.GData.Photos, Google.Picasa); see
// GDataClient.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Photos;

namespace Google.GData.Photos
{
    /// <summary>
    /// Query fetches an Atom feed with the bearer token and keeps each entry's alternate link,
    /// summary and gphoto values, which Album.Id reads. InsertAsync posts the media with a
    /// WebClient kept in m_running under userData, so CancelAsync can find it until completion
    /// removes it.
    /// </summary>
    public class PicasaQuery
    {
        public PicasaQuery(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }

        public static string CreatePicasaUri(string user)
        {
            return "https://picasaweb.google.com/data/feed/api/user/" + user;
        }

        public static string CreatePicasaUri(string user, string albumId)
        {
            return CreatePicasaUri(user) + "/albumid/" + albumId;
        }
    }

    public class AlbumQuery : PicasaQuery
    {
        public AlbumQuery(string uri) : base(uri)
        {
        }
    }

    public class PicasaEntry : AtomEntry
    {
        /// <summary>The gphoto: values of the entry, by local name.</summary>
        internal Dictionary<string, string> PhotoValues { get; } = new Dictionary<string, string>();
    }

    public class PhotoEntry : PicasaEntry
    {
    }

    public class PicasaFeed
    {
        public List<PicasaEntry> Entries { get; } = new List<PicasaEntry>();
    }

    public class PicasaService
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace GPhoto = "http://schemas.google.com/photos/2007";
        private readonly Dictionary<object, WebClient> m_running = new Dictionary<object, WebClient>();

        public PicasaService(string applicationName)
        {
        }

        public GOAuth2RequestFactory RequestFactory { get; set; }

        public event AsyncOperationCompletedEventHandler AsyncOperationCompleted;
        public event AsyncOperationProgressEventHandler AsyncOperationProgress;

        /// <summary>GETs the feed and reads its entries; an HTTP error throws GDataRequestException.</summary>
        public PicasaFeed Query(PicasaQuery query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GOAuth2RequestFactory.Local(new Uri(query.Uri)));
            request.Timeout = RequestFactory.Timeout;
            RequestFactory.Authorize(request.Headers);
            XDocument document;
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    document = XDocument.Load(response.GetResponseStream());
                }
            }
            catch (WebException ex)
            {
                throw new GDataRequestException("Execution of request failed: " + query.Uri, ex);
            }

            PicasaFeed feed = new PicasaFeed();
            foreach (XElement element in document.Root.Elements(Atom + "entry"))
            {
                PicasaEntry entry = new PicasaEntry();
                XElement alternate = element.Elements(Atom + "link").FirstOrDefault(l => (string)l.Attribute("rel") == "alternate");
                entry.AlternateUri = alternate == null ? null : new AtomUri((string)alternate.Attribute("href"));
                entry.Summary.Text = (string)element.Element(Atom + "summary");
                foreach (XElement value in element.Elements().Where(e => e.Name.Namespace == GPhoto))
                {
                    entry.PhotoValues[value.Name.LocalName] = value.Value;
                }
                feed.Entries.Add(entry);
            }
            return feed;
        }

        /// <summary>
        /// POSTs the entry's media to uri in the background; AsyncOperationProgress and then
        /// AsyncOperationCompleted report on it with userData as their UserState.
        /// </summary>
        public void InsertAsync(Uri uri, AtomEntry entry, object userData)
        {
            // Only the media bytes are posted, with the name sent as Slug; the entry's Summary and
            // other fields are not sent, unlike the Google Data client, which sends the entry's
            // Atom metadata together with the media.
            MemoryStream data = new MemoryStream();
            entry.MediaSource.Data.CopyTo(data);
            WebClient client = new WebClient();
            RequestFactory.Authorize(client.Headers);
            client.Headers[HttpRequestHeader.ContentType] = entry.MediaSource.ContentType;
            client.Headers["Slug"] = entry.MediaSource.Name;
            client.UploadProgressChanged += (sender, e) => AsyncOperationProgress?.Invoke(this,
                new AsyncOperationProgressEventArgs(e.TotalBytesToSend > 0 ? (int)(e.BytesSent * 100 / e.TotalBytesToSend) : 0, userData));
            client.UploadDataCompleted += (sender, e) =>
            {
                lock (m_running)
                {
                    m_running.Remove(userData);
                }
                WebException failure = e.Cancelled ? null : e.Error as WebException;
                Exception error = failure != null ? new GDataRequestException("Execution of request failed: " + uri, failure) : e.Cancelled ? null : e.Error;
                client.Dispose();
                AsyncOperationCompleted?.Invoke(this, new AsyncOperationCompletedEventArgs(error, e.Cancelled, userData));
            };
            lock (m_running)
            {
                m_running[userData] = client;
            }
            client.UploadDataAsync(GOAuth2RequestFactory.Local(uri), "POST", data.ToArray());
        }

        /// <summary>Cancels the insert started with userData, if it is still running.</summary>
        public void CancelAsync(object userData)
        {
            WebClient client;
            lock (m_running)
            {
                m_running.TryGetValue(userData, out client);
            }
            client?.CancelAsync();
        }
    }
}

namespace Google.Picasa
{
    public class Album
    {
        public PicasaEntry AtomEntry { get; set; }

        public string Id
        {
            get
            {
                string id;
                return AtomEntry.PhotoValues.TryGetValue("id", out id) ? id : null;
            }
        }
    }
}
