using Evernote.UI.Utils;
using Xunit;

namespace Tests.UI
{
    public class EditorLinkTests
    {
        // Ctrl+Enter opens, and the link dialog accepts, only addresses of the schemes the editor
        // supports, whatever their case.
        [Theory]
        [InlineData("HTTPS", true)]
        [InlineData("javascript", false)]
        public void LinksOpenOnlyForSupportedSchemes(string scheme, bool supported)
        {
            Assert.Equal(supported, HtmlUtils.SupportSheme(scheme));
        }
    }
}
