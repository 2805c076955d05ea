/*
 * Tests the Picasa uploader plug-in against the fixture's fake Google service. SignedIn builds
 * every session by showing the sign-in page and running the consent and callback pages. The tests
 * then show an album page, a sign-out page or a completion page. The album a batch lands in
 * follows the page shown last: a named album page gives that album, and the plain photos page
 * gives "default". Each test owns the session SignedIn returns and disposes it through using.
 */
using System.IO;
using ExampleHost;
using FakeServices;
using snsPlugins;
using Xunit;

namespace Tests.Plugins
{
    [Collection("Plugins")]
    public class PicasaUploadTests
    {
        /// <summary>
        /// The sign-in start page, shown by SignedIn and again after sign-out to check that the
        /// flow restarts.
        /// </summary>
        private const string SignInPage = "https://accounts.google.com/ServiceLogin?elo=1";
        private readonly ServicesFixture m_services;

        public PicasaUploadTests(ServicesFixture services)
        {
            m_services = services;
        }

        [Theory]
        [InlineData("https://picasaweb.google.com/localuser/Holidays", "Holidays")]
        [InlineData("https://picasaweb.google.com/lh/myphotos?noredirect=1", "default")]
        public void SignsInAndUploadsThePicturesIntoTheAlbumOpened(string page, string album)
        {
            // The album prefix keeps the files of the two theory cases apart in the fixture's
            // shared files folder.
            string[] files = m_services.MakeFiles(album + "-beach.png", album + "-hill.jpg");
            using (HostSession session = SignedIn(files))
            {
                session.Show(page);
                Assert.True(session.Plugin.IsUploadAvailable());

                Assert.True(session.Upload(30000));
                foreach (string file in files)
                {
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(m_services.Stored("picasa/" + album + "/" + Path.GetFileName(file))));
                }
                Assert.Empty(session.ErrorsReported);
            }
        }

        [Fact]
        public void SigningOutDropsTheTokenAndTheSignInPageStartsAnew()
        {
            using (HostSession session = SignedIn(m_services.MakeFiles("after-logout.png")))
            {
                session.Show(GoogleService.AlbumPage("Holidays"));
                session.Show("https://www.google.com/accounts/Logout");
                Assert.False(session.Plugin.IsUploadAvailable());
                // Once signed out, Upload must report failure.
                Assert.False(session.Upload(1000));

                session.Show(SignInPage);
                // NextPage(0) must already give a fresh authorization request, so no token
                // survives sign-out.
                Assert.StartsWith("https://accounts.google.com/o/oauth2/auth?", session.NextPage(0));
            }
        }

        // After the code exchange the plug-in is still signing in; the page the browser shows next decides.
        [Theory]
        [InlineData("https://accounts.google.com/o/oauth2/postmessageRelay?parent=https://picasaweb.google.com", true)]
        [InlineData("https://accounts.google.com/o/oauth2/approval", false)]
        public void APageAfterTheCodeExchangeCompletesTheSignIn(string page, bool signedIn)
        {
            using (HostSession session = SignedIn(m_services.MakeFiles("relay.png")))
            {
                // SignedIn stops before any completion page, so upload is not yet available.
                Assert.False(session.Plugin.IsUploadAvailable());
                session.Show(page);
                Assert.Equal(signedIn, session.Plugin.IsUploadAvailable());
            }
        }

        // Opens Google's sign-in page; the consent page the plug-in asks for approves at once, and the
        // callback's code is exchanged for tokens.
        private static HostSession SignedIn(string[] files)
        {
            HostSession session = new HostSession(new snsPicasaUploader());
            session.Init(files);
            session.Show(SignInPage);
            // Runs the consent and callback pages with a wait of 0. The session is left mid
            // sign-in until a completion page is shown, as the theory above checks.
            session.ShowPages(0);
            return session;
        }
    }
}
