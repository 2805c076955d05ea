namespace Evernote.Core.Managers
{
    using System;

    /// <summary>
    /// The values are set explicitly, so a stored or passed number keeps its meaning if members are
    /// reordered.
    /// </summary>
    public enum CloseBehavior
    {
        DontWaitForSyncAndClose = 0,
        WaitForSyncAndClose = 1,
        DontClose = 2,
        Quit = 3
    }

    public delegate byte[] GetImageFromUrl(string url);

    /// <summary>
    /// Modifiers combine bitwise, so Ctrl+Shift is 2 | 4 = 6; a new modifier needs the next unused
    /// bit, 16.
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
        DefaultSubjectMulti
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
        InvalidProtocolVersion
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
        Failed
    }

    public enum UpdateNoteResult
    {
        Success,
        NoteLimitError,
        NoNote,
        NoChanges,
        TranFailure
    }
}
