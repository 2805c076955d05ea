using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using Xunit;

namespace Tests.UI
{
    public class EditorLinkTests
    {
        [Theory]
        [InlineData("some text", null, true, false)]          // selected text can become a link
        [InlineData(null, "http://example.org/", false, true)] // the caret in a link can edit or remove it
        [InlineData("some text", "http://example.org/", true, true)]
        [InlineData("", "", false, false)]                     // nothing selected outside a link
        public void LinkCommandsFollowSelectionAndLink(string selectedText, string href, bool canAdd, bool inLink)
        {
            var link = new HtmlLinkHelper(selectedText, href);

            Assert.Equal(canAdd, link.CanAdd);
            Assert.Equal(inLink, link.CanEdit);
            Assert.Equal(inLink, link.CanRemove);
            Assert.Equal(canAdd || inLink, link.CanDoLinkOperation);
            Assert.Equal(inLink ? href : null, link.Href);
        }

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
