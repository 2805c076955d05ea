/*
 * Sorting comparer for IUidProvider objects: Uid 0 sorts first, others by ToString text; identical
 * references or non-providers compare equal.
 */
using System.Collections;
using Evernote.Core.Entities;

namespace Evernote.UI.Utils
{
    public class NotebookComparer : IComparer
	{
		public NotebookComparer()
		{
		}

        #region IComparer Members

        public int Compare(object x, object y)
        {
            if (x == y)
            {
                return 0;
            }
            IUidProvider nb1 = x as IUidProvider;
            IUidProvider nb2 = y as IUidProvider;
            if (nb1 == null || nb2 == null)
                return 0;
            
            // If both Uids are 0, x is reported first.
            if (nb1.Uid == 0)
                return -1;
            if (nb2.Uid == 0)
                return 1;

            return string.Compare(nb1.ToString(), nb2.ToString());
        }
	
		#endregion
	}
}
