/*
 * Keeps open PDFDocument objects keyed by resource id, so a resource's PDF can be fetched again
 * without parsing it again. Get, Delete, Open and Clear all touch the dictionary under _sync.
 * Documents removed by Delete or Clear are disposed.
 */
using System.Collections.Generic;
using Evernote.Core.NativeObjects.PDFView;

namespace Evernote.Core.Managers
{
    public class PDFDocumentManager : BaseManager
    {
        private readonly Dictionary<int, PDFDocument> _docs;
        private readonly object _sync = new object();

        public PDFDocumentManager(Facade facade)
            : base(facade)
        {
            _docs = new Dictionary<int, PDFDocument>();
        }

        public override void Dispose()
        {
            // Clearing first disposes every held document before the base cleanup runs.
            Clear();

            base.Dispose();
        }

        public PDFDocument Get(int resourceId)
        {
            PDFDocument doc;
            lock (_sync)
            {
                // Leaves doc null when resourceId is not cached, so callers get null.
                _docs.TryGetValue(resourceId, out doc);
            }
            return doc;
        }

        public void Delete(int resourceId)
        {
            PDFDocument doc;
            lock (_sync)
            {
                if (_docs.TryGetValue(resourceId, out doc))
                {
                    _docs.Remove(resourceId);
                    doc.Dispose();
                }
            }
        }

        public PDFDocument Open(int resourceId, byte[] pdfData)
        {
            // The document is built outside the lock, so parsing pdfData does not hold up other
            // callers. Storing it replaces any entry already held for resourceId.
            PDFDocument doc = new PDFDocument(pdfData);
            lock (_sync)
            {
                _docs[resourceId] = doc;
            }
            return doc;
        }

        public void Clear()
        {
            lock (_sync)
            {
                foreach (var item in _docs)
                {
                    if (item.Value != null)
                        item.Value.Dispose();
                }
                _docs.Clear();
            }
        }
    }
}
