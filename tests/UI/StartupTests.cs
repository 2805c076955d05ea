/*
 * The first test starts the application once on a helper thread and a second time on the test
 * thread, then sends a show request and start arguments through IPCServer and IPCClient. These
 * reach the static IPCTransferObject events. The second test enqueues two clips on ClipQueue and
 * checks that NewClip is raised per clip and that Dequeue returns the clips first in, first out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Evernote.Core.IPC;
using Evernote.UI.Controllers;
using Xunit;

namespace Tests.UI
{
    public class StartupTests
    {
        // App.CheckForSingletone: a second start finds the first one's mutex taken, then hands its
        // arguments to the IPCTransferObject the first start registered (App's constructor).
        [Fact]
        public void SecondStartHandsItsArgumentsToTheFirst()
        {
            bool first = false;
            var held = new ManualResetEvent(false);
            var done = new ManualResetEvent(false);
            // The helper thread stays alive until done is set, so whatever its check acquired is
            // still held while the second check runs.
            var firstStart = new Thread(() => { first = ApplicationController.CheckApplicationSingletone(); held.Set(); done.WaitOne(); });
            firstStart.Start();
            // Waits until the first check has returned before the second one starts.
            held.WaitOne();
            bool second = ApplicationController.CheckApplicationSingletone();
            // Lets the helper thread end only after the second result is known, then joins it.
            done.Set();
            firstStart.Join();

            var calls = new List<string>();
            Action show = () => calls.Add("show");
            Action<string[], string> pass = (args, dir) => calls.Add(string.Join("|", args) + " in " + dir);
            // The handlers go on static events, so they are attached before the remote calls and
            // detached in finally.
            IPCTransferObject.ShouldShowForm += show;
            IPCTransferObject.ProcessStartParams += pass;
            var server = new IPCServer();
            try
            {
                server.RegisterServer();
                // The object is registered at the same location the client activates below.
                server.RegisterObject(typeof(IPCTransferObject), IPCServer.IPCTransferObjectLocation);
                using (var client = new IPCClient())
                {
                    var remote = client.ActivateObject<IPCTransferObject>(IPCServer.IPCTransferObjectLocation);
                    remote.ShowForm();
                    // The arguments are joined with "|" in the recorder, so "a b.txt" reaching it
                    // whole shows the space did not split it.
                    remote.PassParamerters(new[] { "/newnote", "a b.txt" }, "/home/u");
                }
            }
            finally
            {
                // The server is disposed before the handlers are detached.
                server.Dispose();
                IPCTransferObject.ShouldShowForm -= show;
                IPCTransferObject.ProcessStartParams -= pass;
            }

            Assert.True(first);
            Assert.False(second);
            Assert.Equal(new[] { "show", "/newnote|a b.txt in /home/u" }, calls);
        }

        // The clipper window, the screen capture and the clipboard fill ClipQueue; the pump
        // (MainFormController.StartClipperPump) takes the clips out in the order they came.
        [Fact]
        public void ClipsLeaveTheQueueInTheOrderTheyCame()
        {
            var screen = new ScreenClipItem(new byte[] { 1, 2 }, "Screen");
            // The clipboard HTML format header precedes the markup, and the Title asserted below
            // comes from its TITLE element.
            var web = new BrowserClipItem(Encoding.UTF8.GetBytes("Version:1.0\r\nSourceURL:http://example.com/\r\n<HTML><HEAD><TITLE>Page</TITLE></HEAD><BODY>x</BODY></HTML>"));
            var told = new List<ClipItem>();
            Action<ClipItem> newClip = told.Add;
            ClipQueue.Instance.NewClip += newClip;
            try
            {
                ClipQueue.Instance.Enqueue(screen);
                ClipQueue.Instance.Enqueue(web);

                // NewClip has already fired for both clips, in order, by the time Enqueue returns.
                Assert.Equal(new ClipItem[] { screen, web }, told);
                Assert.Same(screen, ClipQueue.Instance.Dequeue());
                Assert.Same(web, ClipQueue.Instance.Dequeue());
                // An empty queue returns null rather than throwing.
                Assert.Null(ClipQueue.Instance.Dequeue());
                Assert.Equal("Page", web.Title);
            }
            finally
            {
                ClipQueue.Instance.NewClip -= newClip;
            }
        }
    }
}
