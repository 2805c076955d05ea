// The host program's part for one plug-in, played without a browser engine: every address the plug-in
// asks its browser for is loaded from the server SNS_SERVICES_URL names (a redirect is followed as a
// browser would), handed to ProcessAutorizedURL and raised as the browser's Navigated event; then the
// upload is started and the end of the batch awaited.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using EDCSender;
using EasyDocumentCreator.SNS.Utility;

namespace ExampleHost
{
    public sealed class HostSession : IDisposable
    {
        private readonly BlockingCollection<string> m_pages = new BlockingCollection<string>();
        private readonly ManualResetEventSlim m_finished = new ManualResetEventSlim();
        private readonly EventQueue m_events;
        private bool m_finishedWell;

        public HostSession(snsBaseUploader plugin)
        {
            Plugin = plugin;
            // Without a message loop here, a WinForms synchronization context would hold back the
            // upload's events.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Browser = new PageBrowser();
            m_events = new EventQueue(ex => Errors.ReportError(plugin, ex));
            plugin.NavigationRequested += m_pages.Add;
            plugin.UploadFinished += wellFinished =>
            {
                m_finishedWell = wellFinished;
                m_finished.Set();
            };
            Errors.ErrorReported += message =>
            {
                lock (ErrorsReported)
                {
                    ErrorsReported.Add(message);
                }
                Log("error: " + message);
            };
            Sender.Changed += (key, value) => Log(key + " = " + value);
        }

        public event Action<string> Logged;

        public snsBaseUploader Plugin { get; }
        public PageBrowser Browser { get; }
        public CEDCSender Sender { get; } = new CEDCSender();
        public ErrorHandler Errors { get; } = new ErrorHandler();
        public List<string> ErrorsReported { get; } = new List<string>();

        public void Init(params string[] files)
        {
            Plugin.Init(Browser, Sender, Errors, files, "");
        }

        /// <summary>The next address the plug-in asks its browser for, not yet shown; null when none comes in time.</summary>
        public string NextPage(int timeoutMs)
        {
            string url;
            return m_pages.TryTake(out url, timeoutMs) ? url : null;
        }

        /// <summary>Shows the addresses the plug-in asks for until it asks for none within idleMs.</summary>
        public void ShowPages(int idleMs)
        {
            for (string url = NextPage(idleMs); url != null; url = NextPage(idleMs))
            {
                Show(url);
            }
        }

        /// <summary>Shows one address as the browser would, and then the one a redirect leads to.</summary>
        public void Show(string url)
        {
            Log("page: " + url);
            string next = Load(url);
            Plugin.ProcessAutorizedURL(url);
            Browser.Show(url);
            if (next != null)
            {
                Show(next);
            }
        }

        /// <summary>Starts the batch and waits for its end; true when it ran to its end.</summary>
        public bool Upload(int timeoutMs)
        {
            m_finished.Reset();
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(m_events);
            try
            {
                if (!Plugin.StartUpload())
                {
                    return false;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            return m_finished.Wait(timeoutMs) && m_finishedWell;
        }

        public void Dispose()
        {
            Browser.Dispose();
            m_events.Dispose();
        }

        private void Log(string line)
        {
            Logged?.Invoke(line);
        }

        // Loads an address from the replacement server only; returns where a redirect leads, if anywhere.
        private static string Load(string url)
        {
            string local = url.StartsWith("http") ? HttpAPILayer.MapURL(url) : url;
            if (local == url)
            {
                return null;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(local);
            request.AllowAutoRedirect = false;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode / 100 == 3 ? response.Headers[HttpResponseHeader.Location] : null;
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Runs the upload's events one after another on one thread, in the order they were raised, as the
    /// host's window thread would.
    /// </summary>
    public sealed class EventQueue : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly Action<Exception> m_failed;

        public EventQueue(Action<Exception> failed)
        {
            m_failed = failed;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            m_queue.Add(() => d(state));
        }

        public void Dispose()
        {
            m_queue.CompleteAdding();
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in m_queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    m_failed(ex);
                }
            }
        }
    }

    /// <summary>A WebBrowser whose Navigated event the host raises for the pages it shows.</summary>
    public class PageBrowser : WebBrowser
    {
        public void Show(string url)
        {
            OnNavigated(new WebBrowserNavigatedEventArgs(new Uri(url)));
        }
    }
}
