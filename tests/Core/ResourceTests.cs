/*
 * Checks Resource's static helpers. They parse and build en-resource URLs, map extensions to MIME
 * types, classify file names and MIME types, and read to-do check sources.
 */
using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    public class ResourceTests
    {
        /// <summary>
        /// The database segment is matched case-insensitively, and a file path containing
        /// \database\ parses too. "12:3.page2.png" gives id 12, index 3 and page 2, and a missing
        /// page gives 0. Without a database segment, or for null, the result is 0 with index and
        /// page -1.
        /// </summary>
        [Theory]
        [InlineData("en-resource://DATABASE/12:3.page2.png", 12, 3, 2)]
        [InlineData(@"C:\Data\database\7:1.jpg", 7, 1, 0)]
        [InlineData("http://example.com/12:3.png", 0, -1, -1)]
        [InlineData(null, 0, -1, -1)]
        public void GetResourceIdFromUrl_ReadsIdIndexAndPage(string url, int id, int index, int page)
        {
            Assert.Equal(id, Resource.GetResourceIdFromUrl(url, out var i, out var p));
            Assert.Equal(index, i);
            Assert.Equal(page, p);
        }

        [Fact]
        public void GetResourceUrl_RoundTripsThroughGetResourceIdFromUrl()
        {
            var res = new Resource(42) { MimeType = "image/png", HtmlResourceIndex = 5 };

            var url = Resource.GetResourceUrl(res);
            // The URL has the form database/{id}:{index} followed by the extension from the MIME
            // type.
            Assert.Equal("en-resource://database/42:5.png", url);
            Assert.Equal(42, Resource.GetResourceIdFromUrl(url, out var index));
            Assert.Equal(5, index);

            // This overload's arguments replace the stored index with 6 and add page 3, and both
            // read back.
            Assert.Equal(42, Resource.GetResourceIdFromUrl(Resource.GetResourceUrl(res, 6, 3), out index, out var page));
            Assert.Equal((6, 3), (index, page));
        }

        [Theory]
        [InlineData(".PNG", "image/png")]
        [InlineData(".unknownext", "application/octet-stream")]
        public void GetMimeType_MapsExtension(string extension, string mime)
        {
            // The extension is matched case-insensitively, and an unknown one gives
            // application/octet-stream.
            Assert.Equal(mime, Resource.GetMimeType(extension));
        }

        [Theory]
        [InlineData("photo.JPG", true, false, false)]
        [InlineData("paper.pdf", false, true, false)]
        [InlineData("notes.txt", false, false, true)]
        [InlineData(null, false, false, true)]
        public void FileNameRules(string name, bool image, bool pdf, bool attachment)
        {
            // A null name is neither image nor PDF, and it counts as an attachment.
            Assert.Equal(image, Resource.IsImage(name));
            Assert.Equal(pdf, Resource.IsPdf(name));
            Assert.Equal(attachment, Resource.IsAttachmentByDefault(name));
        }

        [Theory]
        [InlineData("image/gif", "image")]
        [InlineData("application/x-pdf", "pdf")]
        [InlineData("audio/wav", "audio")]
        [InlineData("application/vnd.ms-excel", "excel")]
        [InlineData("application/msword", "word")]
        [InlineData("application/vnd.ms-powerpoint", "powerpoint")]
        [InlineData("text/plain", "")]
        [InlineData(null, "")]
        public void MimeTypeRules_OnResource(string mime, string kind)
        {
            var r = new Resource { MimeType = mime };
            // Joining the names checks that at most one predicate holds per MIME type:
            // application/x-pdf counts as PDF, while text/plain and null match none.
            var kinds = (r.IsImage() ? "image" : "") + (r.IsPdf() ? "pdf" : "") + (r.IsAudio() ? "audio" : "") +
                        (r.IsExcel() ? "excel" : "") + (r.IsWord() ? "word" : "") + (r.IsPowerPoint() ? "powerpoint" : "");
            Assert.Equal(kind, kinds);
        }

        [Theory]
        [InlineData("en-resource://database/check1:4", true, 1, 4)]
        [InlineData("check1:4", false, 0, 0)]
        public void IsTodoItem_NeedsDatabaseSegment(string src, bool todo, int isChecked, int index)
        {
            // check1:4 gives checked 1 and index 4. Without the database segment the result is
            // false, with both outputs 0 rather than the -1 that GetResourceIdFromUrl gives.
            Assert.Equal(todo, Resource.IsTodoItem(src, out var c, out var i));
            Assert.Equal((isChecked, index), (c, i));
        }
    }
}
