/*
 * Checks that NumeralsFormatter picks the plural form from a list given in the format string and
 * puts the count in front of it.
 */
using System.Globalization;
using Evernote.UI.Entities.Localization;
using Xunit;

namespace Tests.UI
{
    public class LocalizedCountsTests
    {
        // Counts shown to the user take the plural form their language asks for.
        [Theory]
        [InlineData("ru-RU", 1, "1 заметка")]
        [InlineData("ru-RU", 3, "3 заметки")]
        [InlineData("ru-RU", 12, "12 заметок")]
        [InlineData("pl-PL", 22, "22 notatki")]
        [InlineData("pl-PL", 12, "12 notatek")]
        [InlineData("en-US", 0, "0 notes")]
        [InlineData("ja-JP", 1, "1 note")]
        public void CountsTakeTheirLanguagesPluralForm(string culture, int count, string expected)
        {
            // Forms are listed from the singular upward. Russian and Polish have three; for
            // example, Polish 22 takes the second form and 12 the third. English and Japanese get
            // two.
            string forms = culture == "ru-RU" ? "(заметка,заметки,заметок)" : culture == "pl-PL" ? "(notatka,notatki,notatek)" : "(note,notes)";

            // In the W format, %v% is replaced by the count and the parenthesised list supplies
            // the word.
            Assert.Equal(expected, string.Format(new NumeralsFormatter(new CultureInfo(culture)), "{0:W|%v% " + forms + "}", count));
        }
    }
}
