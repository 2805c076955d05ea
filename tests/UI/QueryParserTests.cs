/*
 * These tests check QueryStringParser.ParseQuery and the QueryToken factories: which tokens
 * survive parsing, which raw tokens are judged invalid, and how term values are quoted, escaped
 * and read back without quotes or wildcards.
 */
using System.Linq;
using Evernote.UI.Entities;
using Xunit;

namespace Tests.UI
{
    public class QueryParserTests
    {
        [Fact]
        public void ParseQueryKeepsOneNotebookAndDropsRepeats()
        {
            var tokens = QueryStringParser.ParseQuery("notebook:Work tag:\"two words\" apple apple notebook:Home");

            // The repeated "apple" is kept once. Of the two notebooks only the later one,
            // "notebook:Home", remains, at its own position.
            Assert.Equal(new[] { "tag:\"two words\"", "apple", "notebook:Home" }, tokens.Tokens.Select(t => t.tokenString).ToArray());
            var tag = tokens.Tokens.First();
            Assert.True(tag.hasExactMatchTagOperator);
            // ClearTermValue gives the term with its quotes removed.
            Assert.Equal("two words", tag.ClearTermValue);
        }

        [Theory]
        [InlineData("-notebook:Work")] // notebook and any cannot be negated
        [InlineData("any:apple")]      // any takes no term
        [InlineData("tag:")]           // an operator without its term
        [InlineData("colour:red")]     // an unknown operator
        public void MistypedTokensAreInvalid(string raw)
        {
            Assert.False(QueryToken.CreateTokenFormRawString(raw).Valid);
        }

        [Fact]
        public void NegatedPrefixTermIsValid()
        {
            var token = QueryToken.CreateTokenFormRawString("-intitle:app*");

            Assert.True(token.Valid);
            Assert.True(token.Negated);
            Assert.True(token.IsPrefixMatch);
            // The leading minus sets Negated and the trailing star sets IsPrefixMatch.
            // TermWithoutWildcard drops the star.
            Assert.Equal("app", token.TermWithoutWildcard);
        }

        [Fact]
        public void NotebookNamesAreQuotedAndEscaped()
        {
            var token = QueryToken.CreateNotebookToken("My \"best\" notes");

            // Without the C# escaping, the expected text is notebook:"My \"best\" notes": the name
            // is wrapped in quotes and each inner quote gets a backslash.
            Assert.Equal("notebook:\"My \\\"best\\\" notes\"", token.tokenString);
            Assert.Equal("My \"best\" notes", token.ClearTermValue);
        }
    }
}
