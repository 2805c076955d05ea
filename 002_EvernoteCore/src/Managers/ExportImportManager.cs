/*
 * Routes note export by file extension, and routes import, to CurrentENBase. It passes the
 * manager's start, finish and progress events as callbacks. The extension test is an exact,
 * case-sensitive match on ".html", ".enex" or ".mht". Any other extension exports nothing and
 * returns false.
 */
using Evernote.Core.NativeObjects;
using System.IO;

namespace Evernote.Core.Managers
{
    public class ExportImportManager : BaseManager
    {
        public ExportImportManager(Facade facade)
            : base(facade)
        {
        }

        /// <summary>
        /// For HTML, an empty uids array skips the export and returns false, but
        /// ExportFinished(100) is still raised. After both the HTML and MHT exports,
        /// ExportFinished(100) is raised once more here. The ENEX export is not followed by that
        /// extra call.
        /// </summary>
        public bool Export(string filePath, bool includeTags, int[] uids)
        {
            var res = false;
            var fileExt = Path.GetExtension(filePath);
            if (fileExt == ".html")
            {
                if (uids.Length > 0)
                {
                    // The events are passed as their current delegate values, so handlers added
                    // after this call are not seen.
                    res = CurrentENBase.ExportNotesToHtml(filePath, uids, ExportStarted, ExportFinished, ExportProgress);
                }

                if (ExportFinished != null)
                {
                    ExportFinished(100);
                }
            }
            else if (fileExt == ".enex")
            {
                res = CurrentENBase.Export(filePath, includeTags, uids, ExportStarted, ExportFinished, ExportProgress);
            }
            else if (fileExt == ".mht")
            {
                res = CurrentENBase.ExportNotesToMht(filePath, uids, ExportStarted, ExportFinished, ExportProgress);
                if (ExportFinished != null)
                {
                    ExportFinished(100);
                }
            }
            return res;
        }

        /// <summary>
        /// A null notebookId is passed through unchanged to CurrentENBase.Import.
        /// </summary>
        public void Import(string file, int? notebookId)
        {
            CurrentENBase.Import(file, notebookId, ImportStarted, ImportFinished, ImportProgress);
        }

        public event ExportImportStartFinish ExportStarted;

        public event ExportImportStartFinish ExportFinished;

        public event ExportImportProgress ExportProgress;

        public event ExportImportStartFinish ImportStarted;

        public event ExportImportStartFinish ImportFinished;

        public event ExportImportProgress ImportProgress;
    }
}
