namespace Evernote.Core.Managers
{
    /// <summary>
    /// Handed to the OnBeforeDatabaseClose handlers: how the close treats a running sync.
    /// </summary>
    public class CloseDatabaseArguments
    {
        /// <summary>
        /// The ordinary close: a running sync is waited for before the database closes.
        /// </summary>
        public static readonly CloseDatabaseArguments Default = new CloseDatabaseArguments(CloseBehavior.WaitForSyncAndClose);

        public CloseDatabaseArguments(CloseBehavior closeBehavior)
        {
            CloseBehavior = closeBehavior;
        }

        public CloseBehavior CloseBehavior { get; private set; }
    }
}
