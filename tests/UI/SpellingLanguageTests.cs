using System.Collections.Generic;
using System.Globalization;
using Evernote.UI.Controllers;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// How Options, Spelling names a spelling language among the others listed.
    /// </summary>
    public class SpellingLanguageTests
    {
        [Theory]
        [InlineData("fr-FR", new string[0], "Français")]                  // by its language, capitalised
        [InlineData("fr-FR", new[] { "fr-CA" }, "Français (France)")]     // two of one language: by culture
        [InlineData("en-GB", new[] { "de-DE" }, "English (United Kingdom)")] // English always by culture
        public void LanguageIsNamedByItsLanguageUnlessItsLanguageIsListedTwiceOrEnglish(string culture, string[] others, string expected)
        {
            var listed = new List<ActiveDictionary>();
            var dictionary = new ActiveDictionary(listed) { Culture = CultureInfo.GetCultureInfo(culture) };
            listed.Add(dictionary);
            foreach (string other in others)
            {
                listed.Add(new ActiveDictionary(listed) { Culture = CultureInfo.GetCultureInfo(other) });
            }

            Assert.Equal(expected, dictionary.DisplayName);
        }
    }
}
