namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Enumerates the roles a chrome browser control can play in the
    /// application.
    /// </summary>
    public enum ChromeBrowserType
    {
        /// <summary>
        /// The chrome browser is used in the registration process.
        /// </summary>
        InClientRegistration,

        /// <summary>
        /// The chrome browser is used to show a read-only note.
        /// </summary>
        NoteHistoryViewer,

        /// <summary>
        /// The regular appearance of a browser control in the application.
        /// </summary>
        Trunk,

        /// <summary>
        /// Used when none of the specific roles above applies to the browser control.
        /// </summary>
        Default,
    }
}
