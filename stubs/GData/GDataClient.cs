// Replacement for the Google Data API .NET client (Google.GData.Client, Google.GData.Photos,
// Google.Picasa), which is not served as a package; only the members the Picasa plug-in calls. It does
// real HTTP: the album feed query (GET, Atom), the photo insert (a POST of the picture with its Slug,
// in the background, with progress and completion events) and its cancelling, each request carrying the
// OAuth2 access token. Like the host stand-in, it sends requests to the server that the SNS_SERVICES_URL
// environment variable names, when set: https://host/path goes to $SNS_SERVICES_URL/host/path.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Google.GData.Client
{
    public class OAuth2Parameters
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessType { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime TokenExpiry { get; set; }
        public string TokenType { get; set; }
    }

    /// <summary>Makes the requests of a service carry the OAuth2 access token.</summary>
    public class GOAuth2RequestFactory
    {
        public GOAuth2RequestFactory(string service, string applicationName, OAuth2Parameters parameters)
        {
            Parameters = parameters;
        }

        public OAuth2Parameters Parameters { get; }
        public string AccountType { get; set; }
        public bool UseSSL { get; set; }
        /// <summary>The time a request may take, in milliseconds.</summary>
        public int Timeout { get; set; } = 100000;

        internal void Authorize(WebHeaderCollection headers)
        {
            headers[HttpRequestHeader.Authorization] = "Bearer " + Parameters.AccessToken;
            headers["GData-Version"] = "2";
        }

        internal static Uri Local(Uri uri)
        {
            string server = Environment.GetEnvironmentVariable("SNS_SERVICES_URL");
            return string.IsNullOrEmpty(server) ? uri : new Uri(server.TrimEnd('/') + "/" + uri.Authority + uri.PathAndQuery);
        }
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message, WebException inner) : base(message + ": " + inner.Message, inner)
        {
        }
    }

    public class MediaFileSource
    {
        public MediaFileSource(Stream data, string fileName, string contentType)
        {
            Data = data;
            Name = fileName;
            ContentType = contentType;
        }

        public Stream Data { get; }
        public string Name { get; }
        public string ContentType { get; }
    }

    public class AtomUri
    {
        private readonly string m_content;

        public AtomUri(string content)
        {
            m_content = content;
        }

        public override string ToString()
        {
            return m_content;
        }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomEntry
    {
        public AtomUri AlternateUri { get; set; }
        public AtomTextConstruct Summary { get; } = new AtomTextConstruct();
        public MediaFileSource MediaSource { get; set; }
    }

    public delegate void AsyncOperationCompletedEventHandler(object sender, AsyncOperationCompletedEventArgs e);

    public delegate void AsyncOperationProgressEventHandler(object sender, AsyncOperationProgressEventArgs e);

    public class AsyncOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public AsyncOperationCompletedEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
        }
    }

    public class AsyncOperationProgressEventArgs : ProgressChangedEventArgs
    {
        public AsyncOperationProgressEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState)
        {
        }
    }
}
