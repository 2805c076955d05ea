/*
 * Stores delegates under arbitrary object keys in a hashtable, merging handlers added under the
 * same key into one multicast delegate and taking them out again one at a time. The indexer reads
 * the current combined delegate for a key, and returns null once Dispose has cleared and dropped
 * the table.
 */
using System;
using System.Collections;

namespace Evernote.UI.UIControllers
{
    public class BaseEventHandlerList : IDisposable
    {
        private Hashtable eventHandlers = new Hashtable();

        public Delegate this[object key]
        {
            get
            {
                if (eventHandlers == null)
                    return null;
                return eventHandlers[key] as Delegate;
            }
        }
        /// <summary>
        /// Adding h1 then h2 under key k stores Delegate.Combine(h1, h2), so invoking this[k] calls
        /// h1 and then h2.
        /// </summary>
        public void AddHandler(object key, Delegate value)
        {
            Delegate existing = eventHandlers[key] as Delegate;
            if (existing == null)
                eventHandlers[key] = value;
            else
                eventHandlers[key] = Delegate.Combine(existing, value);
        }

        public void Dispose()
        {
            if (eventHandlers != null)
            {
                eventHandlers.Clear();
                eventHandlers = null;
            }
        }

        public void RemoveHandler(object key, Delegate value)
        {
            Delegate existing = eventHandlers[key] as Delegate;
            if (existing == null)
                return;
            // Removing the only handler leaves null stored under the key, so the indexer then
            // returns null for it.
            eventHandlers[key] = Delegate.Remove(existing, value);
        }
    }
}
