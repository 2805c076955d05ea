/*
 * A fixed update manifest with a version placeholder is parsed by EvernoteUpdaterManifest, and
 * each value read from it is checked: version, revision, file base, file entry, release note and
 * activation parameters.
 */
using Evernote.UI.UpdaterBlock;
using Xunit;

namespace Tests.UI
{
    public class UpdaterManifestTests
    {
        /// <summary>
        /// {0} is filled by string.Format with the version under test.
        /// </summary>
        private const string Manifest =
            "<update><application version=\"{0}\" revision=\"1234\" />" +
            "<releaseNotes><releaseNote lang=\"en\">Fixes</releaseNote></releaseNotes>" +
            "<files base=\"https://localhost/files/\"><file source=\"setup.exe\" checksum=\"abc=\" /></files>" +
            "<activationParameters>/quiet</activationParameters></update>";

        [Fact]
        public void ReadsVersionFilesNotesAndParameters()
        {
            var manifest = new EvernoteUpdaterManifest(string.Format(Manifest, "4.6.2"));

            // "4.6.2" has three parts, so it equals a Version built from three components.
            Assert.Equal(new System.Version(4, 6, 2), manifest.Version);
            Assert.Equal(1234, manifest.Revision);
            Assert.Equal("https://localhost/files/", manifest.FileBase);
            Assert.Equal("setup.exe", Assert.Single(manifest.Files).FileName);
            // Files[0] is the single entry that Assert.Single confirmed above.
            Assert.Equal("abc=", manifest.Files[0].CheckSum);
            // Release notes are keyed by each note's lang attribute.
            Assert.Equal("Fixes", manifest.ReleaseNotes["en"]);
            Assert.Equal("/quiet", manifest.ActivationParameters);
        }
    }
}
