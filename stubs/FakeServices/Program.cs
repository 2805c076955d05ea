// Starts the replacement server (ServicesServer) until the process is stopped.
// FakeServices.exe --port 8790 --store DIR [--dropbox-app KEY:SECRET]... [--google-client ID:SECRET]... [--album NAME]...
using System;
using System.IO;
using System.Threading;

namespace FakeServices
{
    /// <summary>
    /// Reads the options in pairs, ignoring a lone last one, and defers each registration until the
    /// server exists; it then blocks forever while the listener thread serves.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8790;
            string store = Path.Combine(Path.GetTempPath(), "sns-services");
            Action<ServicesServer> register = s => { };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                string[] pair = value.Split(new[] { ':' }, 2);
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--store": store = value; break;
                    case "--dropbox-app": register += s => s.Dropbox.AddApp(pair[0], pair[1]); break;
                    case "--google-client": register += s => s.Google.AddClient(pair[0], pair[1]); break;
                    case "--album": register += s => Console.WriteLine("album {0}: {1}", s.Google.AddAlbum(value), GoogleService.AlbumPage(value)); break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            ServicesServer server = new ServicesServer(port, store);
            register(server);
            server.Start();
            Console.WriteLine("serving on {0}, keeping uploads in {1}", server.BaseURL, store);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
