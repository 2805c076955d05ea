// The example host program: loads an upload plug-in, signs in as a user would and uploads the files
// given on the command line through it, against the server that SNS_SERVICES_URL names.
//   ExampleHost.exe PLUGIN.dll [--open URL]... FILE...
// Each --open address is shown, in order, after the pages the plug-in asked for (the user opening a
// page: a sign-in page, a folder or an album).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using EDCSender;
using EasyDocumentCreator.SNS.Utility;

namespace ExampleHost
{
    public static class Program
    {
        private const int IdleMs = 2000;

        [STAThread]
        public static int Main(string[] args)
        {
            List<string> open = new List<string>();
            List<string> files = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--open" && i + 1 < args.Length)
                {
                    open.Add(args[++i]);
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            if (files.Count == 0 || string.IsNullOrEmpty(Environment.GetEnvironmentVariable(HttpAPILayer.ServicesSetting)))
            {
                Console.Error.WriteLine("usage: {0}=http://127.0.0.1:PORT ExampleHost.exe PLUGIN.dll [--open URL]... FILE...", HttpAPILayer.ServicesSetting);
                return 2;
            }

            Type type = Assembly.LoadFrom(args[0]).GetTypes().First(t => t.IsSubclassOf(typeof(snsBaseUploader)) && !t.IsAbstract);
            using (HostSession session = new HostSession((snsBaseUploader)Activator.CreateInstance(type)))
            {
                session.Logged += Console.WriteLine;
                Bitmap icon = session.Plugin.GetSNSIcon();
                Console.WriteLine("{0}: {1} (icon {2}x{3})", session.Plugin.GetSNSName(), session.Plugin.GetSNSDescription(), icon.Width, icon.Height);

                session.Init(files.ToArray());
                session.ShowPages(IdleMs);
                foreach (string url in open)
                {
                    session.Show(url);
                    session.ShowPages(IdleMs);
                }
                if (!session.Plugin.IsUploadAvailable())
                {
                    Console.WriteLine("not signed in: nothing uploaded");
                    return 1;
                }

                bool finished = session.Upload(120000);
                session.ShowPages(IdleMs);
                Console.WriteLine("upload of {0} file(s) {1}, {2} error(s)", files.Count, finished ? "finished" : "did not finish", session.ErrorsReported.Count);
                return finished && session.ErrorsReported.Count == 0 ? 0 : 1;
            }
        }
    }
}
