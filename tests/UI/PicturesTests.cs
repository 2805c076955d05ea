/*
 * Checks that the pictures and native resource sections the program loads by name exist and are
 * well formed. Built-in pictures are read from the assembly's compiled WPF resource stream into a
 * table keyed by lower-cased path, then opened as icons and bitmaps. Two private
 * NativeResourcesComposer methods are invoked through reflection to write the string and HTML
 * sections into a StringBuilder. The output is then checked for given entries and for empty
 * elements.
 */
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using Evernote.UI.Utils;
using Xunit;

namespace Tests.UI
{
    public class PicturesTests
    {
        // WPF finds a pack name (LocalResources/X.png) among the assembly's built-in resources, lower-cased.
        [Fact]
        public void EveryPictureTheCodeLoadsByName_IsBuiltInAndReadable()
        {
            Hashtable pictures = new Hashtable();
            using (var reader = new ResourceReader(typeof(ImageUtils).Assembly.GetManifestResourceStream("Evernote.g.resources")))
                foreach (DictionaryEntry entry in reader)
                    pictures[entry.Key] = entry.Value;
            // Looks the name up lower-cased, as the resource keys are, and fails unless the value
            // is a stream.
            Stream Picture(string name) => Assert.IsAssignableFrom<Stream>(pictures[name.ToLowerInvariant()]);

            // Icon takes the image nearest the requested size, so the width checks require
            // 48-pixel and 16-pixel images in the files.
            using (var icon = new Icon(Picture(ImageUtils.ApplicationIconPath), 48, 48)) Assert.Equal(48, icon.Width);
            using (var icon = new Icon(Picture(ImageUtils.ApplicationTrayIconPath), 16, 16)) Assert.Equal(16, icon.Width);
            // The PDF controls are strips of six frames (ImageStrip).
            foreach (var strip in new[] { "PDFIcon", "PrevPage", "NextPage" })
                using (var bitmap = new Bitmap(Picture("LocalResources/PDFCtrl_" + strip + ".png")))
                    Assert.True(bitmap.Width > 0 && bitmap.Width % 6 == 0, strip);
            // The badge paths are ThumbnailBadger's private constant strings; exactly nine are
            // expected, and each must load as a bitmap with some width.
            var badges = typeof(Evernote.UI.Controllers.ThumbnailBadger).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()).ToList();
            Assert.Equal(9, badges.Count);
            foreach (var badge in badges)
                using (var bitmap = new Bitmap(Picture(badge))) Assert.True(bitmap.Width > 0, badge);
        }

        [Fact]
        public void NativeStringSection_GivesEveryStringItsText()
        {
            var builder = new StringBuilder();
            typeof(NativeResourcesComposer).GetMethod("PrepareStringSection", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { builder, CultureInfo.InvariantCulture });

            Assert.Contains("<SCREENCAPTURE_WINDOWTITLE>Screen capture</SCREENCAPTURE_WINDOWTITLE>", builder.ToString());
            // The backreference matches an element closed right after it opens, such as <A></A>,
            // so any string left without text fails.
            Assert.DoesNotMatch(new Regex(@"<(\w+)></\1>"), builder.ToString());
        }

        // Export hands the native engine a template for the page and one for each note.
        [Fact]
        public void NativeHtmlSection_GivesTheExportNoteTemplate()
        {
            var builder = new StringBuilder();
            typeof(NativeResourcesComposer).GetMethod("PrepareHtmlSection", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { builder, CultureInfo.InvariantCulture });

            // The per-note template must be exactly an empty div of class note, wrapped in CDATA.
            Assert.Contains("<HTMLTEMPLATE_EXPORT_NOTE><![CDATA[<div class=\"note\"></div>]]></HTMLTEMPLATE_EXPORT_NOTE>", builder.ToString());
        }
    }
}
