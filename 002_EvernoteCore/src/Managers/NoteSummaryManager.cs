/*
 * Reads a note's summary flags from the native note store. The manager wraps the current ENBase
 * once, at construction. GetNoteSummaryTask calls it as a database task, and only when connected
 * and given a positive id.
 */
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.Core.Managers
{
    public class NoteSummaryManager : BaseManager
    {
        private readonly ENNoteSummaryWrap _summaryWrap;

        public NoteSummaryManager(Facade facade)
            : base(facade)
        {
            _summaryWrap = new ENNoteSummaryWrap(facade.CurrentENBase);
        }

        /// 获取指定的笔记摘要信息
        public NoteSummaryFlags GetNoteSummary(int noteID)
        {
            return _summaryWrap.GetNoteSummary(noteID);
        }
    }

    public class GetNoteSummaryTask : DatabaseTask
    {
        public int NoteUid { get; protected set; }

        public GetNoteSummaryTask(int noteUid)
        {
            NoteUid = noteUid;
        }

		protected override object ExecuteInternal()
        {
            // Returns null without querying when disconnected or when NoteUid is zero or negative.
            if (Facade.Connected && NoteUid > 0)
            {
                return Facade.NoteSummaryManager.GetNoteSummary(NoteUid);
            }

            return null;
        }
    }
}
