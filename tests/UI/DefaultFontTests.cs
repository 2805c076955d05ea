/*
 * Tests how a font-family string is reduced to one family name and how the marked default entries
 * for font and size are told apart from plain values.
 */
using Evernote.UI.Entities;
using Xunit;

namespace Tests.UI
{
    public class DefaultFontTests
    {
        [Theory]
        [InlineData("Arial", "Arial")]
        [InlineData("'Times New Roman', serif", "Times New Roman")]
        [InlineData("\"Courier New\"", "Courier New")]
        [InlineData("Arial (Default)", "Arial")]
        public void NormalizDescrGivesTheFamilyName(string fontFamily, string expected)
        {
            // Quotes, everything from the first comma on, and a " (Default)" suffix are expected
            // to go; for example, "'Times New Roman', serif" gives Times New Roman.
            Assert.Equal(expected, DefaultFont.NormalizDescr(fontFamily));
        }

        [Fact]
        public void OnlyTheDefaultEntryIsTheDefaultFont()
        {
            var font = new DefaultFont("Arial");
            var size = new DefaultFontSize("14");

            Assert.True(DefaultFont.IsMatch(font.Descr));
            // Matching against the marked entry ignores case ("arial" against "Arial"), while the
            // plain name is not the default entry.
            Assert.True(font.IsDefaultFont(DefaultFont.MakeDescr("arial")));
            Assert.False(font.IsDefaultFont("Arial"));
            Assert.False(DefaultFont.IsMatch("Arial"));
            Assert.Equal("Arial", font.GetStyle(font.Descr));
            Assert.True(size.IsDefaultFont(DefaultFontSize.MakeDescr("14")));
            // A plain size is not a default-size entry, and GetStyle gives the bare size back.
            Assert.False(DefaultFontSize.IsMatch("14"));
            Assert.Equal("14", size.GetStyle());
        }
    }
}
