/*
 * Tests how dropped files become note content. A text file goes to the text reader and is escaped
 * to HTML with line breaks. An HTML page is decoded in the charset its meta tag names. A free
 * account accepts only some extensions, regardless of case.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.UI.Controllers;
using Xunit;

namespace Tests.UI
{
    public class NoteFromFileTests
    {
        // A dropped text file becomes the new note's content, as HTML text.
        [Fact]
        public void DroppedTextFileBecomesTheNotesText()
        {
            // The upper-case .TXT checks that the extension match ignores case; the GUID name
            // keeps the file unique in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".TXT");
            File.WriteAllText(file, "a<b\nsecond  line");
            try
            {
                Assert.True(AttachmentProcessor.ShouldBeCustomProcessed(Path.GetExtension(file), AttachType.DropIntoApp));
                var reader = AttachmentProcessor.GetAttachmentsReader(file, AttachType.DropIntoApp);

                AttachmentReadData read = reader.ProcessAttachment(new Note(1), null, 0);

                Assert.IsType<TextAttachementsReader>(reader);
                Assert.False(read.WillExceedNoteSize);
                // '<' becomes &lt; and the newline becomes <br/>. Of the two spaces, the second
                // becomes &nbsp;, so the run survives HTML whitespace collapsing.
                Assert.Equal("a&lt;b<br/>second &nbsp;line", read.Contents);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A dropped HTML page is read in the charset its <meta charset="..."> names.
        [Fact]
        public void DroppedHtmlPageIsReadInTheCharsetOfItsMetaTag()
        {
            byte[] page = Encoding.GetEncoding("iso-8859-1").GetBytes(
                "<html><head><meta charset=\"iso-8859-1\"></head><body>caf\u00e9</body></html>");
            var reader = new HtmlAttachementsReader("page.html", AttachType.DropIntoApp);

            // GetPageEncoding is private, so it is called through reflection with the raw page
            // bytes.
            var text = (string)typeof(HtmlAttachementsReader)
                .GetMethod("GetPageEncoding", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(reader, new object[] { page });

            // é is a single byte in iso-8859-1, so café only comes back whole if that charset was
            // used.
            Assert.Contains("caf\u00e9", text);
        }

        // A free account keeps only the attachment kinds it may store; the case does not matter.
        [Theory]
        [InlineData(".PNG", true)]
        [InlineData(".docx", false)]
        [InlineData(null, false)]
        public void FreeAccountStoresOnlyItsAttachmentKinds(string extension, bool allowed)
        {
            // A null extension must give false.
            Assert.Equal(allowed, AccountDetailsManager.IsFreeAccountAttachment(extension));
        }
    }
}
