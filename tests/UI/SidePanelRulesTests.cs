using System.Collections.Generic;
using System.Linq;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Utils;
using Xunit;

namespace Tests.UI
{
    public class SidePanelRulesTests
    {
        private static Tag T(int uid, string name, int notes)
        {
            var tag = new Tag { Uid = uid, Name = name };
            tag.Notes.AddRange(Enumerable.Range(100, notes));
            return tag;
        }

        // The tag tree's order: the root first and the "unused tags" entry last, the tags between
        // by name, or by their number of notes with the name breaking ties.
        [Theory]
        [InlineData(TagViewSort.SortByName, "root,apple,kiwi,pear,empty")]
        [InlineData(TagViewSort.SortByNoteCount, "root,kiwi,apple,pear,empty")]
        public void TagsSortUnderTheRootAndAboveTheEmptyEntry(TagViewSort sort, string expected)
        {
            var names = new Dictionary<Tag, string>();
            var tags = new List<object>();
            foreach (var entry in new[] { ("empty", T(-1, "", 0)), ("pear", T(3, "pear", 2)), ("root", T(0, "", 0)), ("kiwi", T(2, "kiwi", 1)), ("apple", T(1, "apple", 2)) })
            {
                names[entry.Item2] = entry.Item1;
                tags.Add(entry.Item2);
            }

            tags.Sort(new Comparer { TagViewSort = sort });

            Assert.Equal(expected, string.Join(",", tags.Select(t => names[(Tag)t])));
        }
    }
}
