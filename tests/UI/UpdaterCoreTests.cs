using System;
using System.Reflection;
using Evernote.Common.Constants;
using Evernote.UI.UpdaterBlock;
using Xunit;

namespace Tests.UI
{
    public class UpdaterCoreTests
    {
        // An update is offered when the manifest's version is newer than the program's (its
        // revision then does not count); a manifest without a readable version is judged by its
        // revision alone.
        [Theory]
        [InlineData(true, 1, 0, true)]
        [InlineData(true, 0, 1, false)]
        [InlineData(false, 0, 1, true)]
        [InlineData(false, 0, 0, false)]
        public void ANewerVersionOrElseANewerRevisionIsAnUpdate(bool readable, int buildsAhead, int revisionsAhead, bool update)
        {
            Version current = ApplicationConstants.Instance.Version;
            string version = readable ? new Version(current.Major, current.Minor, current.Build + buildsAhead).ToString() : "x.y";
            var manifest = new EvernoteUpdaterManifest(string.Format(
                "<update><application version=\"{0}\" revision=\"{1}\" /></update>",
                version, ApplicationConstants.Instance.Revision + revisionsAhead));

            using (var core = new UpdaterCore())
            {
                MethodInfo checkVersion = typeof(UpdaterCore).GetMethod("CheckVersion", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(update, checkVersion.Invoke(core, new object[] { manifest }));
            }
        }
    }
}
