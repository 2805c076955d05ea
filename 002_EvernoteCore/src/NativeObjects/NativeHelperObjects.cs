/*
 * Declares the enums and delegate types that carry values and callbacks between managed and native
 * code: sign-in results, commit and open bit flags, content and item kinds, error codes and sync
 * hints. It also declares handler signatures whose bool and string parameters are annotated for
 * marshalling. Native objects appear only as IntPtr handles, and bool parameters marked I1 are one
 * byte wide.
 */
namespace Evernote.Core.NativeObjects
{
    using System;
    using System.Runtime.InteropServices;

    public enum AuthResult
    {
        /// <summary>
        /// Numbering starts here, so TransportError is 0 and Success is 6; a default or
        /// uninitialised AuthResult therefore reads as a transport error, not as success.
        /// </summary>
        TransportError,
        WrongUserName,
        WrongPassword,
        Timeout,
        CheckVersionError,
        UnknownError,
        Success,
        /// <summary>
        /// ResultWrongCode takes 7 and has no alias.
        /// </summary>
        ResultWrongCode,

        // The names the sign-in and password dialogs use for the same results.
        ResultSuccess = Success,
        ResultTransportError = TransportError,
        AuthFailTransportError = TransportError,
        AuthFailWrongUserName = WrongUserName,
        ResultWrongPassword = WrongPassword,
        AuthFailWrongPassword = WrongPassword,
        ResultTimeoutError = Timeout,
        AuthFailConnectionTimeOut = Timeout,
        ResultProtocolVersionError = CheckVersionError,
        AuthFailSyncOutOfDate = CheckVersionError,
        ResultOther = UnknownError,
        AuthFailUnknownError = UnknownError,
        Failed = UnknownError
    }

    public delegate void ClipboardCaptureCreatedEventHandler(IntPtr pCtrl);

    public delegate void ClipboardCaptureDestroyedEventHandler(IntPtr pCtrl);

    public delegate void ClipboardCaptureFailedEventHandler(IntPtr pCtrl);

    public delegate void ClipboardCaptureReadyEventHandler(IntPtr pCtrl);

    /// <summary>
    /// The enum has no [Flags] attribute, so ToString of a mix such as NoNextCSN | NoLimitsChk
    /// (0x09) prints 9 instead of member names.
    /// </summary>
    public enum CommitFlags
    {
        NoNextCSN = 0x01,           // don't get next csn from the server
        NoQuotaHit = 0x02,          // don't update quota hit count
        NoQuotaChk = 0x04,          // don't check quota at commit
        NoLimitsChk = 0x08,         // don't check user's limits
        NoTranCallback = 0x8000,    // don't call callback for this transaction
        /// <summary>
        /// NoSync is 0x01 | 0x02 | 0x04, which is 0x07; it leaves out NoLimitsChk and
        /// NoTranCallback, and a caller has to add those separately.
        /// </summary>
        NoSync = NoNextCSN | NoQuotaHit | NoQuotaChk // do not sync
    }



    public enum ContentType
    {
        Text = 0,
        Html = 1,
        /// <summary>
        /// Html and ENML share 1, and Ink and Draw share 4. The value 2 has no name, and the
        /// negative None and Any lie below every kind value.
        /// </summary>
        ENML = 1,
        Rtf = 3,
        Ink = 4,
        Draw = 4,
        None = -1,
        Any = -2
    }



    public enum ConversionType
    {
        Default,
        OneNoteImport,
        Normalization,
        HtmlPackageCreation,
        PLAIN_TEXT
    }

    public delegate void ENBaseClosingEventHandler(IntPtr enbase);

    public delegate void ENBaseOpenedEventHandler(IntPtr enbase);

    /// <summary>
    /// MarshalAs I1 makes the out bool a one-byte value on the native side instead of the four-byte
    /// default; C# requires the handler to assign cancel before it returns.
    /// </summary>
    public delegate void ENBaseOpeningEventHandler(IntPtr enbase, [MarshalAs(UnmanagedType.I1)] out bool cancel);

    public delegate void ENBaseQuotaExceededEventHandler(IntPtr tran, [MarshalAs(UnmanagedType.I1)] out bool cancel);

    public delegate void ENBaseTranCommittedEventHandler(IntPtr tran, Int32 flags);

    public delegate void ENBaseUpgradeEventHandler(IntPtr tran, [MarshalAs(UnmanagedType.I1)] out bool cancel);

    /// <summary>
    /// The bool return has no MarshalAs, so it crosses as a four-byte value, unlike the one-byte
    /// cancel flags; the same holds for the folder-import handlers below.
    /// </summary>
    public delegate bool EnqueueTaskEventHandler(IntPtr pdpc, Int32 taskPriority);

    public enum ErrorCodes
    {
        Ok = 0,
        Unknown,
        SyncError,
        ExportImportError,
        Convertor,
        Authentication,
        Exception5,
        ImportLimitReached,
        CommitError,
        ExportCantWriteStream,
        NO_SPACE_ON_DISK,
        /// <summary>
        /// EDAM_LIMIT_REACHED is another name for ImportLimitReached, with value 7; Exception5 is
        /// 6.
        /// </summary>
        EDAM_LIMIT_REACHED = ImportLimitReached
    }

    /// <summary>
    /// ref passes the native caller's flag in and copies the handler's value back, so the caller
    /// sees a cancel set to true after the call.
    /// </summary>
    public delegate void ExportImportProgress(Int32 percentDone, [MarshalAs(UnmanagedType.I1)] ref bool cancel);

    public delegate void ExportImportStartFinish(Int32 percentDone);

    public delegate void ExtEditorResourceActivatedEventHandler(IntPtr pCtrl, Int32 uid, Int32 index);

    /// <summary>
    /// LPWStr marshals the file name as a pointer to a null-terminated UTF-16 string.
    /// </summary>
    public delegate void ExtEditorResourceUpdateFailedEventHandler(IntPtr pCtrl, Int32 uid, Int32 index, [MarshalAs(UnmanagedType.LPWStr)] string pszFilaName, Int32 cbFileSize);

    public delegate void ExtEditorResourceUpdatedEventHandler(IntPtr pCtrl, Int32 uid, Int32 index, Int32 uidNew, Int32 indexNew);

    public delegate bool FolderImportFinishedEventHandler(IntPtr pfi, [MarshalAs(UnmanagedType.LPWStr)] string folder, Int32 fileCount);

    public delegate bool FolderImportImportFileEventHandler(IntPtr pfi, Int32 uidNotebook, [MarshalAs(UnmanagedType.LPWStr)] string file, Int64 fileSize);

    public delegate bool FolderImportStartedEventHandler(IntPtr pfi, [MarshalAs(UnmanagedType.LPWStr)] string folder);

    public delegate Int32 GetPdfPageEventHandler(uint resUid);

    /// <summary>
    /// UnknownItem is 0, the default value.
    /// </summary>
    public enum ItemType { UnknownItem, NoteItem, CategoryItem, LocationItem, ResourceItem, NotebookItem, SavedSearchItem, QueryItem }

    public delegate void MailFinishedEventHandler(int nSent);

    public delegate void MailLogEventHandler(Int32 status, [MarshalAs(UnmanagedType.LPWStr)] string message);

    public delegate void MailMsgEventHandler(Int32 syncMsg);

    public delegate void MailProgressEventHandler(Int32 nDone, Int32 nTotal);

    public delegate void MailStartingEventHandler();

    /// <summary>
    /// General and NORMAL are aliases of ActiveNote (0), so a default NoteType is an active note.
    /// </summary>
    public enum NoteType { ActiveNote, DeletedNote, HistoryNote, DraftNote, General = ActiveNote, NORMAL = ActiveNote }



    public delegate void OnPanGesture(int startX, int startY, int deltaX, int deltaY);

    public delegate void OnZoomGesture(int startX, int startY, double zoomFactor);

    [Flags]
    public enum OpenFlags
    {
        /// <summary>
        /// These are bit values and 0x04 and 0x08 are unused; a combination such as ofOpenAlways |
        /// ofCompactBase is 0x11.
        /// </summary>
        ofOpenAlways = 1,
        ofInitAlways = 2,
        ofCompactBase = 0x10,
        ofKillOnClose = 0x20
    }

    public delegate void ScreenCaptureCreatedEventHandler(IntPtr pCtrl);

    public delegate void ScreenCaptureDestroyedEventHandler(IntPtr pCtrl);

    public delegate void ScreenCaptureEventHandler(IntPtr pCtrl, IntPtr imageData, int imageSize, [MarshalAs(UnmanagedType.LPWStr)] string title);

    public delegate void SyncCommitEventHandler(IntPtr sync, IntPtr transaction, SyncHints hints);

    [Flags]
    public enum SyncHints
    {
        /// <summary>
        /// There is one bit per changed kind up to 0x80, combined with |; for example, TagsChanged
        /// | NotesChanged is 0x05. Notebooks and LSH_HINT_SAVED_SEARCH reuse 0x02 and 0x10.
        /// </summary>
        TagsChanged = 0x01,
        NotebooksChanged = 0x02,
        NotesChanged = 0x04,
        ResourcesChanged = 0x08,
        SearchesChanged = 0x10,
        AdsChanged = 0x20,
        DidSync = 0x40,
        Stacks = 0x80,
        Notebooks = NotebooksChanged,
        LSH_HINT_SAVED_SEARCH = SearchesChanged
    }

    /// <summary>
    /// The Managers enums cross as their underlying int, so native values have to follow the
    /// numbering in SyncMsg and SyncStatus, aliases included.
    /// </summary>
    public delegate void SyncLogMsgEventHandler(Managers.SyncMsg msg);

    public delegate void SyncLogStatusEventHandler(Managers.SyncStatus status);

    public delegate void SyncLogWithMessageEventHandler(Managers.SyncStatus status, [MarshalAs(UnmanagedType.LPWStr)] string message);

    /// <summary>
    /// The counts are unsigned 32-bit, and cancel is a one-byte ref flag, as in
    /// ExportImportProgress.
    /// </summary>
    public delegate void SyncProgressEventHandler(UInt32 done, UInt32 total, [MarshalAs(UnmanagedType.I1)] ref bool cancel);

    public delegate void SyncStartFinishEventHandler(IntPtr sync, SyncHints flags);
}
