/*
 * Checks the UI resource table against the code that reads it: each name constant has a non-empty
 * entry, the export filter lists three patterns, and each format helper puts every argument into
 * its text. Reflection finds the names and helpers, so new ones are checked without editing the
 * tests.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Evernote.UI.Properties;
using Xunit;

namespace Tests.UI
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryResourceName_HasAnEntry()
        {
            var entries = Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true)
                .Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => e.Value);
            var names = typeof(Resources.ResourceNames).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral).Select(f => (string)f.GetRawConstantValue()).ToList();

            // Pins the count of name constants, so adding or removing one means updating this
            // number.
            Assert.Equal(906, names.Count);
            var missing = names.Where(n => !entries.ContainsKey(n) || entries[n] == null || "".Equals(entries[n])).ToList();
            Assert.Empty(missing);
            Assert.IsType<Bitmap>(Resources.ScreenCapture_XHairTip);
            Assert.IsType<Bitmap>(Resources.AdBrowser_Default);
        }

        // Export writes ENEX, HTML or MHT by the file's extension, so its save dialog offers the three.
        [Fact]
        public void ExportFilter_OffersEveryFormatTheExportWrites()
        {
            // The filter alternates descriptions and patterns, so the odd positions hold the
            // patterns: "ENEX|*.enex" gives "*.enex".
            var patterns = Resources.ExportController_Filter.Split('|').Where((part, i) => i % 2 == 1);
            Assert.Equal(new[] { "*.enex", "*.html", "*.mht" }, patterns);
        }

        // A template with a placeholder beyond the helper's arguments throws FormatException; one
        // without a placeholder drops the argument.
        [Fact]
        public void EveryFormatHelper_FillsEachArgument()
        {
            // IsSpecialName drops property getters, which also end in "Format" by name.
            var helpers = typeof(Resources).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => m.Name.EndsWith("Format") && !m.IsSpecialName).ToList();
            Assert.NotEmpty(helpers);
            foreach (var helper in helpers)
            {
                // Distinct markers such as "<0>" and "<1>" let a dropped argument be found.
                var args = helper.GetParameters().Select((p, i) => (object)("<" + i + ">")).ToArray();
                var text = (string)helper.Invoke(null, args);
                Assert.True(args.All(a => text.Contains((string)a)), helper.Name + ": " + text);
            }
        }
    }
}
