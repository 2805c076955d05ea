/*
 * These tests drive the shared QueryDefinition singleton through QueryDefinitionController. They
 * check the query text that GenerateQuery builds and the ReasonOfChange values that
 * QueryDefinitionChanged raises. The state lives in singletons and carries from one test to the
 * next, so each test first sets its own starting query and only then records changes. Through the
 * xUnit Collection attribute, this class shares the "QueryDefinition" collection with any class
 * that uses the same name, and xUnit does not run those classes in parallel against the shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Xunit;
using Reason = Evernote.UI.Entities.QueryDefinition.ReasonOfChange;

namespace Tests.UI
{
    /// <summary>
    /// The query the search box, the search explanation and saved searches build, through the
    /// shared QueryDefinition (no note list listens here, so nothing is loaded).
    /// </summary>
    [Collection("QueryDefinition")]
    public class QueryDefinitionControllerTests
    {
        /// <summary>
        /// Collects every reason raised while the action runs, in the order raised, so a test can
        /// assert on exactly the notifications one step caused.
        /// </summary>
        private static Reason[] Changes(Action change)
        {
            var reasons = new List<Reason>();
            // The delegate is stored once so that the same instance is both added and removed.
            Action<Reason> record = reasons.Add;
            QueryDefinition.Instance.QueryDefinitionChanged += record;
            try
            {
                change();
            }
            finally
            {
                // Unsubscribing in finally means a throwing action does not leave this recorder
                // attached to the singleton, where it would go on filling a dead list in later
                // tests.
                QueryDefinition.Instance.QueryDefinitionChanged -= record;
            }
            return reasons.ToArray();
        }

        [Fact]
        public void SearchBoxReplacesItsOwnTermsAndKeepsTheNotebook()
        {
            // The notebook is set before recording starts, so its change does not appear among the
            // recorded reasons.
            QueryDefinitionController.Instance.ResetAndSetNotebookName("Work", ReloadNotesPolicy.NotReload);

            var reasons = Changes(() =>
            {
                // The flag picks the reason that is reported: true gave SearchNext here and false
                // gave SearchPrev below.
                QueryDefinitionController.Instance.AddTermsFromSearchFiled("apple tag:fruit", true);
                QueryDefinitionController.Instance.AddTermsFromSearchFiled("pear", false);
            });

            // The second search replaced "apple tag:fruit" and the notebook term survived. Each
            // token is followed by one space, hence the trailing space.
            Assert.Equal("notebook:Work pear ", QueryDefinition.Instance.GenerateQuery());
            Assert.Equal(new[] { Reason.SearchNext, Reason.SearchPrev }, reasons);
        }

        [Fact]
        public void SavedSearchReplacesTheWholeQuery()
        {
            // The first saved search sets a notebook and a tag, so the second assignment has to
            // clear both.
            QueryDefinitionController.Instance.AssignFromQueryString("notebook:Home tag:x", "first");

            var reasons = Changes(() => QueryDefinitionController.Instance.AssignFromQueryString("apple", "second"));

            Assert.Equal("apple ", QueryDefinition.Instance.GenerateQuery());
            Assert.Equal(string.Empty, QueryDefinition.Instance.NotebookName);
            Assert.Equal("second", QueryDefinition.Instance.SavedSearchName);
            // The assignment is reported as one combined flags value, All OR SavedSearch, raised
            // once.
            Assert.Equal(new[] { Reason.All | Reason.SavedSearch }, reasons);
        }

        [Fact]
        public void ResetClearsTheTermsAndTheSavedSearch()
        {
            QueryDefinitionController.Instance.AssignFromQueryString("notebook:Work apple", "s");

            var reasons = Changes(() => QueryDefinitionController.Instance.Reset());

            Assert.Equal(string.Empty, QueryDefinition.Instance.GenerateQuery());
            Assert.Equal(string.Empty, QueryDefinition.Instance.SavedSearchName);
            Assert.Equal(new[] { Reason.All }, reasons);
        }

        /// <summary>
        /// "any:" is placed after the notebook term and ahead of the rest, as in the first case.
        /// AnyExpression is raised even when "any:" is not written.
        /// </summary>
        [Theory]
        [InlineData("tag:x notebook:Work apple", "notebook:Work any: tag:x apple ")]
        [InlineData("notebook:Work", "notebook:Work ")] // "any:" is written only beside other terms
        public void AnyOfTheTermsFollowsTheNotebook(string query, string expected)
        {
            QueryDefinitionController.Instance.AssignFromQueryString(query, "s");

            var reasons = Changes(() => QueryDefinitionController.Instance.SetAny(true));

            Assert.Equal(expected, QueryDefinition.Instance.GenerateQuery());
            Assert.Equal(new[] { Reason.AnyExpression }, reasons);
        }

        // A renamed notebook or tag keeps its term under the new name, quoted where it needs it.
        [Fact]
        public void RenamedNotebookAndTagStayInTheQuery()
        {
            QueryDefinitionController.Instance.AssignFromQueryString("notebook:Work tag:x apple", "s");

            // True means a term under the old name was found and renamed.
            Assert.True(QueryDefinition.Instance.RenameNotebook("Work", "Home Office"));
            Assert.True(QueryDefinition.Instance.RenameTag("x", "y"));

            // "Home Office" contains a space and is quoted, while "y" is not.
            Assert.Equal("notebook:\"Home Office\" tag:y apple ", QueryDefinition.Instance.GenerateQuery());
        }

        /// <summary>
        /// Each removed token reports the reason for its own kind, and a plain word reports
        /// SearchNext.
        /// </summary>
        [Theory]
        [InlineData("notebook:Work", Reason.Notebook)]
        [InlineData("tag:x", Reason.IncludedTags)]
        [InlineData("any:", Reason.AnyExpression)]
        [InlineData("created:day-1", Reason.IncludedAttributes)]
        [InlineData("apple", Reason.SearchNext)]
        public void RemovedTokenIsToldAsItsKind(string removed, Reason expected)
        {
            QueryDefinitionController.Instance.AssignFromQueryString("notebook:Work tag:x any: created:day-1 apple", "s");
            // Single requires exactly one token whose tokenString matches the removed text.
            QueryToken token = QueryDefinition.Instance.GetTokensSnapshot().Single(t => t.tokenString == removed);

            var reasons = Changes(() => QueryDefinitionController.Instance.RemoveToken(token));

            Assert.Equal(new[] { expected }, reasons);
            Assert.DoesNotContain(token, QueryDefinition.Instance.GetTokensSnapshot());
        }
    }
}
