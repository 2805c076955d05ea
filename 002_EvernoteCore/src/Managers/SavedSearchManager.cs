/*
 * Maps saved searches between ENBase and SavedSearch objects. ENBase stores each search as a query
 * plus a display name under a uid.
 */
using System;
using System.Collections.Generic;
using Evernote.Core.Entities;
using Evernote.Common.Logging;

namespace Evernote.Core.Managers
{
    public class SavedSearchManager : BaseManager
    {
        public SavedSearchManager(Facade facade)
            : base(facade)
        {
        }

        public SavedSearch CreateSavedSearch(Transaction tran, int notebook, string description, string query)
        {
            int uid = CurrentENBase.CreateSavedSearch(tran, description, query);
            // The notebook value only goes into the returned object; it is not passed to ENBase.
            return new SavedSearch(uid, notebook, description, query);
        }

        public void UpdateSavedSearch(Transaction tran, SavedSearch search)
        {
            CurrentENBase.SetSavedSearch(tran, search.Uid, search.Query);
            // The description is stored as the item's display name, which GetSavedSearches reads
            // back.
            CurrentENBase.SetDisplayName(tran, search.Uid, search.Description);
        }

        public bool DeleteSavedSearch(Transaction tran, SavedSearch search)
        {
            return CurrentENBase.DeleteSavedSearch(tran, search.Uid);
        }

        public List<SavedSearch> GetSavedSearches()
        {
            int[] ids;
            CurrentENBase.GetSavedSearches(out ids);

            List<SavedSearch> searches = new List<SavedSearch>();
            try
            {
                // Ids whose GetSavedSearch call returns false are skipped, and loaded searches get
                // notebook 0. Any exception, including one from a null ids array, is logged, and
                // the searches gathered so far are returned.
                foreach (var id in ids)
                {
                    string query;
                    if (CurrentENBase.GetSavedSearch(id, out query))
                    {
                        string description = CurrentENBase.GetDisplayName(id);

                        searches.Add(new SavedSearch(id, 0, description, query));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return searches;
        }
    }
}
