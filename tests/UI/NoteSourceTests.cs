/*
 * Tests NoteSource, a list of notes looked up by uid. Sorting by a uid array reorders the same
 * list object. Difference and intersection split a uid array against the source. Add and Remove
 * keep one note per uid, and IndexOfNoteByUid follows each change.
 */
using System.Linq;
using Evernote.Core.Entities;
using Xunit;

namespace Tests.UI
{
    public class NoteSourceTests
    {
        private static NoteSource Source(params int[] uids)
        {
            // Builds a source from new notes with the given uids, in that order.
            return new NoteSource(uids.Select(uid => new Note(uid)));
        }

        [Theory]
        [InlineData(new[] { 3, 1, 2 }, new[] { 3, 1, 2 })]
        // Notes the sort did not return keep their order after the sorted ones.
        [InlineData(new[] { 3 }, new[] { 3, 1, 2 })]
        // Uids the source does not hold, and repeats, are skipped.
        [InlineData(new[] { 9, 2, 2, 1 }, new[] { 2, 1, 3 })]
        public void SortFollowsTheUidsInTheSameList(int[] sortedUids, int[] expected)
        {
            var source = Source(1, 2, 3);
            var list = source.NoteList;

            // Trace of the last case on [1,2,3]: 9 is skipped, 2 is placed, the second 2 is
            // skipped and 1 is placed. The unsorted 3 then follows, giving [2,1,3].
            source.SortAccordingUidArray(sortedUids);

            // The list is reordered in place, so anyone holding NoteList sees the new order.
            Assert.Same(list, source.NoteList);
            Assert.Equal(expected, source.GetUids());
            // The uid index must follow the new order; uid 2 sits where the expected array has it.
            Assert.Equal(expected.ToList().IndexOf(2), source.IndexOfNoteByUid(2));
        }

        [Fact]
        public void DifferenceAndIntersectionSplitTheUids()
        {
            var source = Source(1, 2, 3);
            int[] notInSource, inSource;

            source.GetDifference(new[] { 3, 5, 1 }, out notInSource, out inSource);

            Assert.Equal(new[] { 5 }, notInSource);
            Assert.Equal(new[] { 3, 1 }, inSource);
            // Intersect gives notes in the source's order (1, 3), while GetDifference keeps the
            // input's order (3, 1); a null input gives null.
            Assert.Equal(new[] { 1, 3 }, source.Intersect(new[] { 3, 5, 1 }).Select(n => n.Uid));
            Assert.Null(source.Intersect(null));
        }

        [Fact]
        public void AddAndRemoveKeepOneNotePerUid()
        {
            var source = Source(1, 2);
            var first = source[1];

            // Uid 1 is already present, so this Add must not create a second entry. After Remove,
            // the next Add appends the new note at the end.
            source.Add(new Note(1));
            source.Remove(first);
            source.Add(new Note(1));

            Assert.Equal(new[] { 2, 1 }, source.GetUids());
            Assert.NotSame(first, source[1]);
            Assert.Equal(1, source.IndexOfNoteByUid(1));
            // An unknown uid gives -1.
            Assert.Equal(-1, source.IndexOfNoteByUid(7));
        }
    }
}
