/*
 * Declares the shared enums and two delegates that the managers use for closing, hotkeys, mailing
 * notes, sync progress and note updates. Several enums give one value two names, so an alias
 * compares equal to its target and ToString may print either name.
 */
namespace Evernote.Core.Managers
{
    using System;

    public enum CloseBehavior
    {
        DontWaitForSyncAndClose = 0,
        WaitForSyncAndClose = 1,
        DontClose = 2,
        Quit = 3,
        CancelSilent = 4,
        CancelSilentImmediately = 5
    }

    public delegate byte[] GetImageFromUrl(string url);

    /// <summary>
    /// Each member is a separate bit and they combine with |; for example, Ctrl | Shift is 6 and
    /// Win | Alt is 9, while None (0) means no modifier.
    /// </summary>
    [Flags]
    public enum HotkeyModifiers
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8
    }

    public enum MailError
    {
        None,
        NoNotesToMail,
        CantLoadEDAMNote,
        CantMergeNotes,
        CantCommitMergedNote,
        CantAddSendLater,
        NoteIsTooLarge,
        NotFound
    }

    public enum MailStatus
    {
        None,
        Authenticating,
        Connecting,
        MailingNotes,
        Cancelled,
        Completed,
        Failed,
        DefaultSubject,
        DefaultSubjectMulti,
        OK,
        NotesSent,
        Successful,
        /// <summary>
        /// Complete is another name for Completed; both are 5.
        /// </summary>
        Complete = Completed
    }

    public enum SyncMsg
    {
        None,
        FailedForUnknownReason,
        FailedDueToServerProblem,
        FailedDueToClientBehavior,
        FailedDueToClientPermissions,
        FailedDueToQuotaReached,
        FailedDueToInvalidAuth,
        FailedDueToServiceDown,
        CouldnotConnectToServer,
        ConnectionToServerLost,
        InvalidProtocolVersion,
        begin,
        listItems,
        putClientItems,
        putServerItems,
        end,
        cancelled,
        discardChanges,
        /// <summary>
        /// These lowercase names reuse earlier values, so they add no new states: invalidAuth is 6,
        /// invalidServiceURL is 8 and failed is 1.
        /// </summary>
        invalidAuth = FailedDueToInvalidAuth,
        invalidServiceURL = CouldnotConnectToServer,
        failed = FailedForUnknownReason
    }

    public enum SyncStatus
    {
        None,
        Authenticating,
        Connecting,
        SyncingAds,
        LoadChangesList,
        SyncClientItems,
        SyncServerItems,
        EmailingNotes,
        Complete,
        Cancelled,
        Disabled,
        Failed,
        /// <summary>
        /// These continue the numbering after Failed (11) and run from 12 to 15; the aliases below
        /// only reuse earlier values.
        /// </summary>
        sync_status_querying_local,
        sync_status_wait,
        Registering,
        InvalidToken,

        // The names the UI uses for the same states.
        sync_status_none = None,
        sync_status_authenticating = Authenticating,
        sync_status_querying_server = LoadChangesList,
        sync_status_sending = SyncClientItems,
        sync_status_receiving = SyncServerItems,
        sync_status_ok = Complete,
        sync_status_cancelled = Cancelled,
        sync_status_error = Failed
    }

    public enum UpdateNoteResult
    {
        /// <summary>
        /// Success is 0, so a default UpdateNoteResult reads as success.
        /// </summary>
        Success,
        NoteLimitError,
        NoNote,
        NoChanges,
        TranFailure
    }
}
