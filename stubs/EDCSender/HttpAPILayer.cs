// Stand-in for the host program's HTTP helper (EasyDocumentCreator.SNS.Utility.HttpAPILayer): real GETs
// and POSTs through WebClient. The SNS_SERVICES_URL environment variable, when set (for example to
// http://127.0.0.1:8790), points every request at that server: https://host/path?query is sent to
// http://127.0.0.1:8790/host/path?query (stubs/FakeServices answers there).
using System;
using System.Net;
using System.Text;
using System.Web;
using EasyDocumentCreator.SNS.Logger;

namespace EasyDocumentCreator.SNS.Utility
{
    public class HttpAPILayer
    {
        public const string ServicesSetting = "SNS_SERVICES_URL";

        /// <summary>The address a request for url goes to under the SNS_SERVICES_URL setting.</summary>
        public static string MapURL(string url)
        {
            string server = Environment.GetEnvironmentVariable(ServicesSetting);
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }
            Uri uri = new Uri(url);
            return server.TrimEnd('/') + "/" + uri.Authority + uri.PathAndQuery;
        }

        // The stand-in host takes the network as there; the setting above decides where requests go.
        public static bool IsConnectionAvailable(string host)
        {
            return true;
        }

        public static bool IsConnectionAccessible(string host)
        {
            return true;
        }

        /// <summary>
        /// The decoded value of name=value in an address or a form body, looked for from startIndex;
        /// the name must stand at the start or after '?', '&amp;' or '#'. Empty when it is absent.
        /// </summary>
        public static string ExtractParameterFromURL(string url, string name, int startIndex)
        {
            string key = name + "=";
            if (startIndex > url.Length)
            {
                return string.Empty;
            }
            for (int i = url.IndexOf(key, startIndex, StringComparison.Ordinal); i >= 0; i = url.IndexOf(key, i + 1, StringComparison.Ordinal))
            {
                if (i == 0 || "?&#".IndexOf(url[i - 1]) >= 0)
                {
                    int start = i + key.Length;
                    int end = url.IndexOfAny(new[] { '&', '#' }, start);
                    return HttpUtility.UrlDecode(end < 0 ? url.Substring(start) : url.Substring(start, end - start));
                }
            }
            return string.Empty;
        }

        /// <summary>GETs url?query and returns the body, or an empty string when the request fails.</summary>
        public static string CallFunctionGetSync(string url, string query)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(MapURL(url) + "?" + query);
                }
            }
            catch (WebException ex)
            {
                LOG.Debug("HttpAPILayer.CallFunctionGetSync {0}: {1}", url, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>POSTs a form body to url and returns the answer, or an empty string when the request fails.</summary>
        public static string CallFunctionPostSync(string url, string body)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return client.UploadString(MapURL(url), body);
                }
            }
            catch (WebException ex)
            {
                LOG.Debug("HttpAPILayer.CallFunctionPostSync {0}: {1}", url, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// A POST of a block of bytes that runs in the background and reports through WebClient's events.
        /// </summary>
        public class EDCWebRequest
        {
            private string m_url;
            private byte[] m_blob = new byte[0];

            public void Construct(string url)
            {
                m_url = url;
            }

            public void AddBlob(byte[] blob)
            {
                m_blob = blob;
            }

            public void InvokePostAsync(string query, UploadProgressChangedEventHandler progressHandler, UploadDataCompletedEventHandler completeHandler)
            {
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
                if (progressHandler != null)
                {
                    client.UploadProgressChanged += progressHandler;
                }
                if (completeHandler != null)
                {
                    client.UploadDataCompleted += completeHandler;
                }
                client.UploadDataCompleted += (sender, e) => client.Dispose();
                client.UploadDataAsync(new Uri(MapURL(m_url) + "?" + query), "POST", m_blob);
            }
        }
    }
}
