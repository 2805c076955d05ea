/*
 * Checks how FontSizes.GetFontSize maps point, pixel and named CSS sizes onto its size table. It
 * covers the Exact, Lower, Upper and Near choices, the clamping at the table's ends and
 * culture-independent parsing, and how pixels scale with dpi and text size.
 */
using System.Globalization;
using Evernote.Core.Entities;
using Xunit;
using R = Evernote.Core.Entities.FontSizes.RetValue;

namespace Tests.Core
{
    public class FontSizesTests
    {
        /// <summary>
        /// 13pt falls between the entries 12 and 14: Lower gives 12 and Upper gives 14. Exact on a
        /// string keeps 13 as a new size, but values below 8 or above 72 become 8 or 72. Named
        /// sizes are matched case-insensitively. An unknown name or a non-numeric number gives
        /// null.
        /// </summary>
        [Theory]
        [InlineData("12pt", R.Exact, 12d)]
        [InlineData("13pt", R.Lower, 12d)]
        [InlineData("13pt", R.Upper, 14d)]
        [InlineData("13pt", R.Near, 14d)]   // a tie goes up
        [InlineData("20pt", R.Near, 18d)]
        [InlineData("13pt", R.Exact, 13d)]  // no table entry: a new size
        [InlineData("5pt", R.Exact, 8d)]
        [InlineData("100pt", R.Exact, 72d)]
        [InlineData("24px", R.Exact, 24d)]
        [InlineData("X-SMALL", R.Exact, 8d)]
        [InlineData("huge", R.Exact, null)]
        [InlineData("bigpt", R.Exact, null)]
        public void GetFontSize_FromAnyFormat(string size, R ret, double? pt)
        {
            Assert.Equal(pt, new FontSizes().GetFontSize(size, ret)?.Pt);
        }

        // The editor's CSS sizes use a decimal point, whatever the user's culture.
        [Fact]
        public void GetFontSize_ReadsCssDecimalPointUnderACommaCulture()
        {
            var old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // 13.6pt is read as 13.6 and rounded to 14; read with the comma culture, "13.6"
                // would not give 13.6.
                Assert.Equal(14d, new FontSizes().GetFontSize("13.6pt", R.Exact).Pt);
            }
            finally
            {
                // The culture is restored in finally so that later tests on this thread are not
                // parsed under de-DE.
                CultureInfo.CurrentCulture = old;
            }
        }

        /// <summary>
        /// Both pairs have the same product of dpi and text size, 2304, and both give 14pt for
        /// 28px.
        /// </summary>
        [Theory]
        [InlineData(192f, 12f, "28px", 14d)]
        [InlineData(96f, 24f, "28px", 14d)]
        public void GetFontSize_PixelsScaleByDpiAndTextSize(float dpi, float textSize, string size, double pt)
        {
            Assert.Equal(pt, new FontSizes(dpi, textSize).GetFontSize(size, R.Exact).Pt);
        }

        [Theory]
        [InlineData(12.4f, 12d)]
        [InlineData(13.6f, 14d)]
        public void GetFontSize_ExactRoundsOntoNeighbour(float pt, double expected)
        {
            // Unlike the string form, where Exact keeps 13pt, a float with Exact is rounded onto
            // the nearest table entry: 12.4 gives 12 and 13.6 gives 14.
            var result = new FontSizes().GetFontSize(pt, R.Exact);
            Assert.Equal(expected, result.Pt);
            Assert.NotEqual(0, result.Size);
        }
    }
}
