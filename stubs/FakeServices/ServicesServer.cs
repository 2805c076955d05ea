// Replacement server for the web services the upload plug-ins talk to, which can't be had here (see
// DropboxService and GoogleService). It listens on 127.0.0.1 and takes requests whose path starts with
// the original host name, as the host stand-in sends them when SNS_SERVICES_URL points here:
// https://api.dropbox.com/1/account/info arrives as http://127.0.0.1:PORT/api.dropbox.com/1/account/info.
// Uploaded files are kept under the store folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace FakeServices
{
    public class ServicesServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<Func<ServiceRequest, bool>> m_services = new List<Func<ServiceRequest, bool>>();

        /// <summary>Listens on the given port of 127.0.0.1, or on a free one when port is 0.</summary>
        public ServicesServer(int port, string storeFolder)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseURL = "http://127.0.0.1:" + port;
            StoreFolder = storeFolder;
            Dropbox = new DropboxService(this);
            Google = new GoogleService(this);
            m_services.Add(Dropbox.Handle);
            m_services.Add(Google.Handle);
        }

        public string BaseURL { get; }
        public string StoreFolder { get; }
        public DropboxService Dropbox { get; }
        public GoogleService Google { get; }

        public void Start()
        {
            m_listener.Prefixes.Add(BaseURL + "/");
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        /// <summary>Saves an uploaded file under the store folder and returns its full path.</summary>
        internal string Keep(string relativePath, byte[] data)
        {
            string path = Path.Combine(StoreFolder, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    ServiceRequest request = new ServiceRequest(context);
                    lock (this)
                    {
                        if (!m_services.Any(handle => handle(request)))
                        {
                            request.Respond(404, "text/plain", "not found");
                        }
                    }
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }
    }

    /// <summary>One request, taken apart into the original host, path, query and body.</summary>
    public class ServiceRequest
    {
        private readonly HttpListenerContext m_context;

        public ServiceRequest(HttpListenerContext context)
        {
            m_context = context;
            Method = context.Request.HttpMethod;
            string raw = context.Request.RawUrl;
            int queryStart = raw.IndexOf('?');
            string path = queryStart < 0 ? raw : raw.Substring(0, queryStart);
            Query = HttpUtility.ParseQueryString(queryStart < 0 ? "" : raw.Substring(queryStart + 1));
            int hostEnd = path.IndexOf('/', 1);
            Host = hostEnd < 0 ? path.Substring(1) : path.Substring(1, hostEnd - 1);
            Path = hostEnd < 0 ? "/" : path.Substring(hostEnd);
            using (MemoryStream body = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(body);
                Body = body.ToArray();
            }
        }

        public string Method { get; }
        public string Host { get; }
        /// <summary>The path on the original host, still percent-encoded.</summary>
        public string Path { get; }
        public NameValueCollection Query { get; }
        public byte[] Body { get; }

        /// <summary>The address the client meant, without its query.</summary>
        public string OriginalURL
        {
            get { return "https://" + Host + Path; }
        }

        public string Header(string name)
        {
            return m_context.Request.Headers[name];
        }

        public NameValueCollection Form()
        {
            return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body));
        }

        public bool Respond(int status, string contentType, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            m_context.Response.StatusCode = status;
            m_context.Response.ContentType = contentType + "; charset=utf-8";
            m_context.Response.ContentLength64 = data.Length;
            m_context.Response.OutputStream.Write(data, 0, data.Length);
            m_context.Response.Close();
            return true;
        }

        public bool Redirect(string location)
        {
            m_context.Response.StatusCode = 302;
            m_context.Response.RedirectLocation = location;
            m_context.Response.Close();
            return true;
        }
    }
}
