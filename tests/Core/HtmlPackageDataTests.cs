/*
 * Checks how HtmlPackageData reads a clip package. The header's key lines are read first, then the
 * HTML with its fragment markers and title, and then the resource parts that HTMLPart byte ranges
 * point at. It also covers the fallbacks for a broken header, the Outlook note flag, building from
 * RTF and turning plain text into HTML.
 */
using System;
using System.Linq;
using System.Text;
using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    public class HtmlPackageDataTests
    {
        /// <summary>
        /// The fragment markers split this HTML into the Fragment and are removed from Html.
        /// </summary>
        const string Html = "<HTML><HEAD><TITLE>My clip</TITLE></HEAD><BODY>pre<!--StartFragment--><b>Hi</b><!--EndFragment--></BODY></HTML>";

        // Header + HTML, then one resource part "url\0content\0" addressed by an HTMLPart line.
        static byte[] Package(string url, string content)
        {
            // The offsets are fixed text, and only the HTMLPart numbers vary. D6 pads them to six
            // digits, so the header has the same length for any values below a million.
            string Header(int s, int e) =>
                "Version:1.0\r\nStartHTML:0000000171\r\nEndHTML:0000000290\r\nStartFragment:0000000230\r\nEndFragment:0000000245\r\n" +
                "SourceURL:http://example.com/page\r\nENCreationDate:2.5\r\n" +
                $"HTMLPart:{s:D6},{e:D6}\r\nHTMLPart:000010,999999\r\n";
            var partLen = Encoding.UTF8.GetByteCount(url + "\0" + content + "\0");
            // Since the header's length does not depend on its numbers, Header(0, 0) measures
            // where the resource part starts in the final bytes.
            var start = Encoding.UTF8.GetByteCount(Header(0, 0) + Html);
            return Encoding.UTF8.GetBytes(Header(start, start + partLen) + Html + url + "\0" + content + "\0");
        }

        [Fact]
        public void ClipPackage_ParsesHeaderHtmlFragmentTitleAndResources()
        {
            var data = new HtmlPackageData(Package("http://example.com/a.png", "PNGDATA"));

            Assert.Equal("1.0", data.Version);
            // The offsets are taken as written in the header; nothing here checks them against the
            // HTML.
            Assert.Equal(171, data.StartHTML);
            Assert.Equal(290, data.EndHTML);
            Assert.Equal(230, data.StartFragment);
            Assert.Equal(245, data.EndFragment);
            Assert.Equal("http://example.com/page", data.SourceURL);
            // The assertion expects "2.5" to give day 2 of year 1 at noon, the .5 being half a
            // day.
            Assert.Equal(new DateTime(1, 1, 2, 12, 0, 0), data.ENCreationDate);
            Assert.Equal("My clip", data.Title);
            Assert.Equal("<b>Hi</b>", data.Fragment);
            Assert.Equal(Html.Replace("<!--StartFragment-->", "").Replace("<!--EndFragment-->", ""), data.Html);
            Assert.Equal(HtmlPackageData.ClipType.Web, data.ClipperType);
            // The second, out-of-range HTMLPart is skipped.
            var res = Assert.Single(data.Resources);
            Assert.Equal("http://example.com/a.png", res.Key);
            // The content is the bytes between the null after the URL and the next null.
            Assert.Equal("PNGDATA", Encoding.UTF8.GetString(res.Value.Content));
        }

        [Fact]
        public void MalformedHeader_FallsBackToDefaults()
        {
            // A non-numeric StartHTML gives 0. about:blank gives an empty SourceURL, a missing
            // ENCreationDate gives DateTime.MinValue, and text without an HTML tag leaves Html and
            // Title null with no resources.
            var data = new HtmlPackageData("Version:0.9\r\nStartHTML:abc\r\nSourceURL:about:blank\r\nno html here");

            Assert.Equal("0.9", data.Version);
            Assert.Equal(0, data.StartHTML);
            Assert.Equal(string.Empty, data.SourceURL);
            Assert.Equal(DateTime.MinValue, data.ENCreationDate);
            Assert.Null(data.Html);
            Assert.Null(data.Title);
            Assert.Empty(data.Resources);
        }

        [Fact]
        public void OutlookNoteFlag_CollapsesDoubleBreaks()
        {
            // With EnNoteFlag:1, the pair "<BR><br/>" becomes the single "<BR/>", keeping the
            // first tag's case.
            var data = new HtmlPackageData("EnNoteFlag:1\r\n<HTML><!--StartFragment-->a<BR><br/>b<!--EndFragment--></HTML>");

            Assert.Equal("a<BR/>b", data.Fragment);
        }

        [Fact]
        public void CreateFromRtf_GivesHtmlFragmentWithTheText()
        {
            // RTF with no pictures gives no resources, and the result is a fragment with no html
            // wrapper.
            var data = HtmlPackageData.CreateFromRtf(@"{\rtf1\ansi{\fonttbl\f0\fswiss Helvetica;}\f0\pard Hello \b bold world\b0.\par}");

            Assert.Contains("Hello", data.Html);
            Assert.Contains("bold world", data.Html);
            Assert.DoesNotContain("<html", data.Html, StringComparison.OrdinalIgnoreCase);
            Assert.Empty(data.Resources);
        }

        // Paste as plain text: the clipboard text goes in as HTML that keeps its markup characters,
        // runs of spaces, tabs and line breaks.
        [Fact]
        public void PlainTextPaste_KeepsSpacesTabsAndBreaks()
        {
            // Traced: the second of two spaces becomes &nbsp;, and the tab five &nbsp;. <, > and &
            // are escaped, the newline becomes <br/>, and é becomes &#233;.
            Assert.Equal("a &nbsp;&lt;b&gt;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&amp;<br/>&#233;",
                HtmlPackageData.NormalizeSimpleText("a  <b>\t&\n\u00e9"));
            // Empty input gives null, not an empty string.
            Assert.Null(HtmlPackageData.NormalizeSimpleText(""));
        }
    }
}
