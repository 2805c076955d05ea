/*
 * Four sort comparers. Each puts one special item first: a Uid of zero, for Comparer and
 * TagComparer only together with an empty or notebook display. Comparer, TagComparer and
 * NotebooksComparer also put any negative Uid last. The remaining items are ordered by display
 * text, Name or Description. Comparer and TagComparer order tags by ascending note count, with
 * ties broken by name, when TagViewSort is SortByNoteCount; every other TagViewSort value, aliases
 * included, sorts by text. A pair of the same reference, or a pair containing null, compares as 0
 * in all four.
 */
using System;
using System.Collections.Generic;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;

namespace Evernote.UI.Utils
{
    public class Comparer : IComparer<object>
    {
        public TagViewSort TagViewSort { get; set; }

        public int Compare(object x, object y)
        {
            // Equal references, nulls and objects without a Uid all compare as 0, before any Uid
            // rule is applied.
            if (x == y) return 0;

            if ((x == null) || (y == null)) return 0;

            if (!(x is IUidProvider) || !(y is IUidProvider)) return 0;

            var xUid = (IUidProvider) x;
            var yUid = (IUidProvider) y;

            // A Uid of 0 sorts first only for a Notebook or an item with empty display text; a
            // named Uid-0 item of another type falls through to the normal comparison.
            if (xUid.Uid == 0)
            {
                if ((x is Notebook) || String.IsNullOrEmpty(x.ToString()))
                {
                    return -1;
                }
            }

            // A negative Uid sorts last; it is checked before the mode switch, so it holds in both
            // orderings.
            if (xUid.Uid < 0)
            {
                return 1;
            }

            int ret;
            // Note-count ordering needs both items to be Tags; a mixed pair, or any TagViewSort
            // other than SortByNoteCount, takes the text branch below.
            if ((x is Tag) && (y is Tag) && (TagViewSort == TagViewSort.SortByNoteCount))
            {
                var xTag = (Tag) x;
                var yTag = (Tag) y;

                // Mirrors the x rules for y, then compares note counts ascending: a tag with 3
                // notes against one with 5 gives -1, so fewer notes come first.
                ret = (yUid.Uid == 0 && String.IsNullOrEmpty(y.ToString()))
                                     ? 1
                                     : (yUid.Uid < 0)
                                           ? -1
                                           : Compare(xTag.Notes.Count, yTag.Notes.Count);
                // Equal counts fall back to culture-aware String.Compare on Name, but only when
                // both names are non-empty; otherwise the pair stays 0.
                if ((ret == 0) && (xTag.Notes.Count == yTag.Notes.Count) && !String.IsNullOrEmpty(xTag.Name) &&
                    !String.IsNullOrEmpty(yTag.Name))
                {
                    ret = String.Compare(xTag.Name, yTag.Name);
                }
            }
            else
            {
                // Text mode compares ToString values in the current culture; the y checks return 1
                // or -1 so that special items land at the same ends the x checks send them to.
                ret = ((yUid.Uid == 0) && ((y is Notebook) || String.IsNullOrEmpty(y.ToString())))
                          ? 1
                          : (yUid.Uid < 0) ? -1 : String.Compare(x.ToString(), y.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Three-way int comparison that returns only -1, 0 or 1 and does no subtraction.
        /// </summary>
        private static int Compare(int x, int y)
        {
            if (x < y)
            {
                return -1;
            }
            if (x > y)
            {
                return 1;
            }
            return 0;
        }
    }

    internal class TagComparer : IComparer<Tag>
    {
        /// <summary>
        /// A tag whose Uid is in this list sorts first: the result is -1 when that tag is x and 1
        /// when it is y.
        /// </summary>
        public List<int> NotIncludedUids { get; set; }

        /// <summary>
        /// When true, the Uid-0 tag with empty text loses its first place and is sorted by name
        /// like any other tag.
        /// </summary>
        public bool NotIncludeUid { get; set; }
        public TagViewSort TagViewSort { get; set; }

        public int Compare(Tag x, Tag y)
        {
            if (x == y)
            {
                return 0;
            }
            if ((x == null) || (y == null))
            {
                return 0;
            }
            if ((x.Uid == 0 && !NotIncludeUid && String.IsNullOrEmpty(x.ToString())) ||
                ((NotIncludedUids != null) && NotIncludedUids.Contains(x.Uid)))
            {
                return -1;
            }
            if ((NotIncludedUids != null) && NotIncludedUids.Contains(y.Uid))
            {
                return 1;
            }
            // Negative Uids go last, but this check comes after the list checks, so a listed
            // negative Uid still sorts first.
            if (x.Uid < 0)
            {
                return 1;
            }

            int res;
            // Same note-count-then-name order as Comparer; the text branch below compares Name
            // rather than ToString.
            if (TagViewSort == TagViewSort.SortByNoteCount)
            {
                res = (y.Uid == 0 && !NotIncludeUid && String.IsNullOrEmpty(y.ToString()))
                          ? 1
                          : (y.Uid < 0)
                                ? -1
                                : Compare(x.Notes.Count, y.Notes.Count);
                if ((res == 0) && (x.Notes.Count == y.Notes.Count) && !String.IsNullOrEmpty(x.Name) &&
                    !String.IsNullOrEmpty(y.Name))
                {
                    res = String.Compare(x.Name, y.Name);
                }
            }
            else
            {
                res = (y.Uid == 0 && !NotIncludeUid && String.IsNullOrEmpty(y.ToString()))
                          ? 1
                          : (y.Uid < 0)
                                ? -1
                                : String.Compare(x.Name, y.Name);
            }

            return res;

        }

        private static int Compare(int x, int y)
        {
            if (x < y)
            {
                return -1;
            }
            if (x > y)
            {
                return 1;
            }
            return 0;
        }
    }

    internal class SavedSearchComparer : IComparer<SavedSearch>
    {
        public int Compare(SavedSearch x, SavedSearch y)
        {
            if (x == y)
            {
                return 0;
            }
            if ((x == null) || (y == null))
            {
                return 0;
            }
            // Uid 0 sorts first and the rest are ordered by Description with culture-aware
            // String.Compare; negative Uids get no special place here.
            if (x.Uid == 0)
            {
                return -1;
            }
            if (y.Uid != 0)
            {
                return String.Compare(x.Description, y.Description);
            }
            return 1;
        }
    }

    public class NotebooksComparer : IComparer<Notebook>
    {
        public int Compare(Notebook x, Notebook y)
        {
            if (x == y)
            {
                return 0;
            }
            if ((x == null) || (y == null))
            {
                return 0;
            }
            if (x.Uid == 0)
            {
                return -1;
            }
            if (x.Uid < 0)
            {
                return 1;
            }
            // The y checks mirror the x ones: Uid 0 first, negative last, everything else compared
            // by Name.
            return y.Uid != 0
                       ? ((y.Uid < 0) ? -1 : String.Compare(x.Name, y.Name))
                       : 1;
        }
    }
}
