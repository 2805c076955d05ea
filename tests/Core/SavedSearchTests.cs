/*
 * Checks the static events a saved-search list raises. CreateSavedSearches is raised when searches
 * are added under a root, and its return value decides whether the addition stays.
 * UpdateSavedSearch is raised when a stored search is edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// The saved-search list's rules that creating, renaming and editing a saved search rest on
    /// (SavedSearchController stores what these events report).
    /// </summary>
    public class SavedSearchTests
    {
        [Fact]
        public void NewSearchJoinsTheListOnlyOnceStoredAndAPlaceholderWithoutBeingStored()
        {
            var root = new SavedSearch(0, -2, string.Empty, string.Empty);
            var stored = new List<string>();
            bool accept = true;
            // The events are static and shared by every list, so the handler answers true for
            // other parents and leaves their additions alone.
            SavedSearchListSource.ResultListAction<SavedSearch> create = (items, parent) =>
            {
                if (parent != root)
                    return true;
                stored.AddRange(items.Select(s => s.Description));
                return accept;
            };
            // It is removed in finally so that later tests do not run this handler.
            SavedSearchListSource.CreateSavedSearches += create;
            try
            {
                // The id -1 item joins the list without being reported, as the placeholder.
                root.Items.Add(new SavedSearch(-1, 0, string.Empty, string.Empty));
                root.Items.Add(new SavedSearch(0, 0, "Work", "notebook:Work"));
                accept = false;
                // With accept false the search is reported but is kept out of the list, so stored
                // names Home and the list does not.
                root.Items.Add(new SavedSearch(0, 0, "Home", "notebook:Home"));
            }
            finally
            {
                SavedSearchListSource.CreateSavedSearches -= create;
            }

            Assert.Equal(new[] { "Work", "Home" }, stored);
            Assert.Equal(new[] { string.Empty, "Work" }, root.Items.Select(s => s.Description).ToArray());
        }

        [Fact]
        public void EditOfAStoredSearchIsReportedOnceAndOneOfANewSearchNot()
        {
            var search = new SavedSearch(5, 0, "Work", "notebook:Work");
            var unsaved = new SavedSearch(0, 0, "New", "apple");
            var reported = new List<string>();
            // The static event can also fire for other searches, so only these two are recorded.
            Action<SavedSearch> update = s =>
            {
                if (s == search || s == unsaved)
                    reported.Add(s.Description + " | " + s.Query);
            };
            SavedSearch.UpdateSavedSearch += update;
            try
            {
                // As the properties dialog does when both change: the query under IsEditing, then the name.
                search.IsEditing = true;
                // With IsEditing on, changing the query reports nothing, and turning IsEditing off
                // reports nothing either.
                search.Query = "notebook:Work tag:x";
                search.IsEditing = false;
                // This name change raises the one report, and it carries both the new name and the
                // new query.
                search.Description = "Work tags";
                // The unsaved search has id 0, so its rename is not reported.
                unsaved.Description = "Newer";
            }
            finally
            {
                SavedSearch.UpdateSavedSearch -= update;
            }

            Assert.Equal(new[] { "Work tags | notebook:Work tag:x" }, reported);
        }
    }
}
