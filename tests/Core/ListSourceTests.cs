/*
 * Checks Update on the tag and saved-search lists, which merge the new items into the list by Uid.
 */
using System.Linq;
using Evernote.Core.Entities;
using Xunit;

namespace Tests.Core
{
    public class ListSourceTests
    {
        static Tag T(int uid, string name) => new Tag { Uid = uid, Name = name };

        [Fact]
        public void TagUpdate_MergesByUid()
        {
            var a = T(1, "a");
            var list = new TagListSource();
            list.BaseAddRange(new[] { a, T(2, "b") });
            var c = T(3, "c");

            // Uid 2 is absent from the update and is removed. Uid 1 keeps its old instance with
            // the new values copied onto it, and uid 3 is added as given.
            list.Update(new[] { T(1, "a2"), c });

            Assert.Equal(new[] { 1, 3 }, list.Select(t => t.Uid).OrderBy(u => u));
            Assert.Same(a, list.First(t => t.Uid == 1));   // kept and copied onto
            Assert.Equal("a2", a.Name);
            // Copying the update in resets the tag's Changes to None.
            Assert.Equal(TagChanges.None, a.Changes);
            Assert.Contains(c, list);
        }

        [Fact]
        public void SavedSearchUpdate_ReplacesTheItemWithTheSameUid()
        {
            var list = new SavedSearchListSource();
            list.BaseAdd(new SavedSearch(1, 0, "old", "old"));
            var newer = new SavedSearch(1, 0, "new", "new");

            list.Update(new[] { newer });

            // Unlike tags, a saved search with a matching Uid is replaced by the new instance.
            Assert.Same(newer, Assert.Single(list));
        }

        [Fact]
        public void TagUpdate_WithNullClearsTheList()
        {
            var list = new TagListSource();
            list.BaseAdd(T(1, "a"));

            // A null update clears the list rather than leaving it unchanged.
            list.Update(null);

            Assert.Empty(list);
        }
    }
}
