/*
 * Drives the Dropbox uploader plug-in through a HostSession against the fixture's replacement
 * server. The sign-in test shows the first page the plug-in asks for, lets the following pages
 * run, and opens a folder page, which sets where uploads go. It then uploads twice and checks the
 * stored bytes and the saved token and secret. The decline test answers the callback with a
 * refusal. Each session is initialised with its files before any page is shown and is disposed
 * when its using block ends.
 */
using System;
using System.IO;
using EDCSender;
using ExampleHost;
using edcPlugins;
using Xunit;

namespace Tests.Plugins
{
    [Collection("Plugins")]
    public class DropboxUploadTests
    {
        /// <summary>
        /// A shorter wait than the 10000 and 30000 used for the first page and for uploads. It is
        /// passed where the test only lets the plug-in's follow-up pages run.
        /// </summary>
        private const int Idle = 1500;
        /// <summary>
        /// The decline test sends the plug-in back here with the not_approved query appended.
        /// </summary>
        private const string Callback = "http://www.callback.example/edc";
        private readonly ServicesFixture m_services;

        public DropboxUploadTests(ServicesFixture services)
        {
            m_services = services;
        }

        [Fact]
        public void SignsInAndUploadsTheFilesIntoTheOpenedFolder()
        {
            string[] files = m_services.MakeFiles("first.png", "second.jpg");
            using (HostSession session = new HostSession(new snsDropboxUploader()))
            {
                session.Init(files);
                // Showing the first requested page and then the pages that follow completes
                // sign-in before any folder is opened.
                session.Show(session.NextPage(10000));
                session.ShowPages(Idle);
                // The folder in this page's address (trip) becomes the upload target, so files are
                // expected under dropbox/trip.
                session.Show("https://www.dropbox.com/home#!/home/trip");
                Assert.True(session.Plugin.IsUploadAvailable());

                Assert.True(session.Upload(30000));
                session.ShowPages(Idle);
                Assert.Equal(File.ReadAllBytes(files[0]), File.ReadAllBytes(m_services.Stored("dropbox/trip/first.png")));
                Assert.Equal(File.ReadAllBytes(files[1]), File.ReadAllBytes(m_services.Stored("dropbox/trip/second.jpg")));
                object token, secret;
                // Sign-in must have saved both values under these keys, and the test requires both
                // to be non-empty.
                session.Sender.Read("boot.save.dropbox.token", out token, IntPtr.Zero);
                session.Sender.Read("boot.save.dropbox.secret", out secret, IntPtr.Zero);
                Assert.False(string.IsNullOrEmpty((string)token) || string.IsNullOrEmpty((string)secret));

                // After the batch the plug-in shows the folder again, so the next batch lands there too.
                File.Delete(m_services.Stored("dropbox/trip/first.png"));
                Assert.True(session.Upload(30000));
                Assert.True(File.Exists(m_services.Stored("dropbox/trip/first.png")));
                Assert.Empty(session.ErrorsReported);
            }
        }

        [Fact]
        public void DecliningAtTheCallbackLeavesThePlugInSignedOut()
        {
            using (HostSession session = new HostSession(new snsDropboxUploader()))
            {
                session.Init(m_services.MakeFiles("declined.png"));
                // Sign-in starts at Dropbox's authorize page, so the callback is only shown after
                // this request.
                Assert.StartsWith("https://www.dropbox.com/1/oauth/authorize?", session.NextPage(10000));

                session.Show(Callback + "?not_approved=true");
                // A refusal sends the plug-in to its blank page instead of a folder, and upload
                // stays unavailable.
                Assert.Equal(snsBaseUploader.BlankPage, session.NextPage(Idle));
                Assert.False(session.Plugin.IsUploadAvailable());
            }
        }
    }
}
