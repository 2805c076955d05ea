/*
 * Checks three editor rules. An encrypted block gets the lowest unused number, and an image source
 * is recognised as an encrypted block only by its pprotect segment. Inserted HTML is cut down to
 * what its outer body holds.
 */
using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// The rules the text editor's encrypted blocks and inserted content rest on.
    /// </summary>
    public class EditorBlockTests
    {
        [Theory]
        [InlineData(new int[0], 1)]
        [InlineData(new[] { 1, 2 }, 3)]
        [InlineData(new[] { 1, 3 }, 2)]    // a number freed by a decrypted block is taken again
        public void EncryptedBlockGetsLowestFreeNumber(int[] taken, int expected)
        {
            var note = new Note(1);
            foreach (int id in taken)
            {
                // Only the id differs between the added blocks; the other arguments are the same
                // for each.
                note.CryptedContents.Add(new CryptedContent(id, "crypted", "RC2", "64", null));
            }

            // With {1, 3} taken, 1 and 3 are used and 2 is the lowest free number, so the answer
            // is 2.
            Assert.Equal(expected, note.GetCryptedContentsFreeIndex());
        }

        /// <summary>
        /// A pprotect source with no number still counts as encrypted, with index 0; any other
        /// source gives false and -1.
        /// </summary>
        [Theory]
        [InlineData("en-resource://database/pprotect:3", true, 3)]
        [InlineData("en-resource://database/pprotect", true, 0)]
        [InlineData("en-resource://database/check1:4", false, -1)]   // a to-do box is no encrypted block
        [InlineData(null, false, -1)]
        public void EncryptedBlockImageIsKnownBySource(string src, bool isCrypt, int index)
        {
            int found;
            Assert.Equal(isCrypt, Resource.IsCrypt(src, out found));
            Assert.Equal(index, found);
        }

        /// <summary>
        /// The first body tag is matched case-insensitively and dropped with its attributes and the
        /// line break after it, and the content runs to the last closing body tag, so the inner
        /// body pair stays. HTML with no body comes back unchanged, and null gives null.
        /// </summary>
        [Theory]
        [InlineData("<html><BODY class=\"x\">\r\n<p>a</p><body>b</body></body></html>", "<p>a</p><body>b</body>")]
        [InlineData("<html><img src=\"a.png\"/></html>", "<html><img src=\"a.png\"/></html>")]
        [InlineData(null, null)]
        public void InsertedHtmlIsTheBodysContent(string html, string expected)
        {
            Assert.Equal(expected, HtmlPackageData.GetBodyContents(html));
        }
    }
}
