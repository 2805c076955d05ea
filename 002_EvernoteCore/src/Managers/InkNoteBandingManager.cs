/*
 * Keeps one InkNoteBanding per resource id, each built against the facade's current base with the
 * given HTML and physical image widths. The map is guarded by a lock. Open always builds a fresh
 * banding and stores it under its id, Get returns null for ids not opened, and Clear, which
 * Dispose also calls, disposes every stored banding and empties the map.
 */
using System.Collections.Generic;
using Evernote.Core.Base;
using Evernote.Core.Exceptions;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class InkNoteBandingManager : BaseManager
    {
        private readonly object _sync = new object();
        private readonly Dictionary<int, InkNoteBanding> _bandings;

        public InkNoteBandingManager(Facade facade) : base(facade)
        {
            _bandings = new Dictionary<int, InkNoteBanding>();
        }

        public override void Dispose()
        {
            Clear();

            base.Dispose();
        }

        public InkNoteBanding Get(int resourceId)
        {
            InkNoteBanding result;
            lock(_sync)
            {
                // On a miss TryGetValue leaves result null, which is what callers get back.
                _bandings.TryGetValue(resourceId, out result);
            }
            return result;
        }

        public InkNoteBanding Open(int resourceId, int htmlImageWidth, int physImageWidth)
        {
            var banding = new InkNoteBanding(this.Facade.CurrentENBase, resourceId, htmlImageWidth, physImageWidth);
            lock (_sync)
            {
                // Indexer assignment replaces any banding already stored for this id instead of
                // throwing as Add would.
                _bandings[resourceId] = banding;
            }
            return banding;
        }


        public void Clear()
        {
             lock(_sync)
             {
                foreach(KeyValuePair<int, InkNoteBanding> pair in _bandings)
                {
                    // Null entries are skipped; the rest are disposed before the map is emptied.
                    if (pair.Value != null)
                        pair.Value.Dispose();
                }
                _bandings.Clear();
             }
        }
    }
}
