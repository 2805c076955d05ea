/*
 * Keeps an in-memory, process-wide cache of arbitrary keyed values, with one Hashtable per
 * CacheCategory member. Each value is wrapped in a CacheItem that records when it was added.
 * Before each insert, SetCacheItem trims the oldest entries of a category that has a size limit.
 * ClearCache empties every category but keeps the category tables. The single instance comes from
 * Instance, which is created lazily under a lock.
 */
using System;
using System.Collections;
using System.Linq;
using Evernote.Common.Logging;

namespace Evernote.Core.Entities
{
    public class CacheManager
    {
        /// <summary>
        /// Maps each CacheCategory name string to that category's Hashtable of key to CacheItem.
        /// </summary>
        private readonly Hashtable _cacheCategories;
        /// <summary>
        /// Maps a category name to its int entry limit; a category with no entry here has no limit.
        /// </summary>
        private readonly Hashtable _categoryLimits;

        #region Singleton

        private static readonly object _sync = new object();

        private static CacheManager _instance = null;

        public static CacheManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from creating two instances.
                        if (_instance == null)
                            _instance = new CacheManager();
                    }
                }
                return _instance;
            }
        }

        protected internal CacheManager()
        {
            _cacheCategories = new Hashtable();

            var names = Enum.GetNames(typeof (CacheCategory));
            // A table is created for every enum member here, so GetCategoryTable finds a table for
            // any defined category.
            foreach (var name in names)
            {
                _cacheCategories[name] = new Hashtable();
            }

            _categoryLimits = new Hashtable();
            // Only SpellCheckSuggestions is bounded; every other category grows without limit.
            _categoryLimits[CacheCategory.SpellCheckSuggestions.ToString()] = 1000;
        }

        #endregion

        public void SetCacheItem(object key, object value, CacheCategory category)
        {
            var table = GetCategoryTable(category);
            // Trimming runs before the insert, so a bounded table holds at most limit + 1 items:
            // at 1000 nothing is removed and the insert makes 1001, and the next call removes 1
            // oldest before adding.
            RemoveOldCache(table, category);
            var cacheItem = new CacheItem(value);
            // An existing key is overwritten, which also resets its AddDate.
            table[key] = cacheItem;
        }

        public object GetCacheItem(object key, CacheCategory category)
        {           
            var table = GetCategoryTable(category);
            // A missing key gives null, and so does a stored null value.
            var item = table[key] as CacheItem;
            if (item != null)
                return item.Item;
            return null;
        }

        public T GetCacheItem<T>(object key, CacheCategory category) where T : class
        {
            return GetCacheItem(key, category) as T;
        }

        public void ClearCache()
        {
            try
            {
                // Only the entries are removed; the category tables stay so later calls still find
                // them.
                foreach (DictionaryEntry category in _cacheCategories)
                {
                    var table = category.Value as Hashtable;
                    if (table != null)
                        table.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private Hashtable GetCategoryTable(CacheCategory category)
        {
            return _cacheCategories[category.ToString()] as Hashtable;
        }

        private void RemoveOldCache(IDictionary table, CacheCategory category)
        {
            try
            {
                var limitObj = _categoryLimits[category.ToString()];
                if (limitObj == null)
                    return;

                var limit = (int) limitObj;
                if (table.Count > limit)
                {
                    var removeItemsCount = table.Count - limit;
                    // Sorts entries oldest first by AddDate; with 1003 entries and limit 1000, the
                    // 3 oldest are taken.
                    var sortedKeys = table.Cast<DictionaryEntry>().OrderBy(de => ((CacheItem) de.Value).AddDate).Take(removeItemsCount);                    

                    foreach (var key in sortedKeys)
                    {
                        table.Remove(key.Key);
                    }                    
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so SetCacheItem still inserts the new item.
                Logger.Instance.Error(ex);
            }
        }

        protected internal class CacheItem
        {
            public CacheItem(object item)
            {
                Item = item;
                AddDate = DateTime.Now;
            }

            public object Item { get; protected set; }

            public DateTime AddDate { get; protected set; }
        }
    }
}
