namespace Evernote.Core.TaskProcessorCore
{
    /// <summary>
    /// Lower numbers run first: Highest is 0 and Idle is 5, and the whole range fits in a byte.
    /// </summary>
    public enum TaskPrioirty : byte
    {
        Highest = 0,
        AboveNormal = 1,
        Normal = 2,
        BelowNormal = 3,
        Lowest = 4,
        Idle = 5,
        // The names the UI uses; a lower value runs first.
        Critical = Highest,
        HIGHEST = Highest,
        SynchTask = Highest,
        High = AboveNormal,
        NoteLoadSort = AboveNormal,
        SingleInvokeNotifications = Normal,
        LOW = BelowNormal
    }
}
