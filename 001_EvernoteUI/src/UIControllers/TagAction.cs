namespace Evernote.UI.UIControllers
{
    public enum TagAction
    {
        /// <summary>
        /// Adding is a separate state from the completed Add.
        /// </summary>
        Adding,

        Add,

        Remove,
        Cancel = Remove, // Escape drops the entry box
        Change = Add,    // Enter on a suggestion
        Update = Adding  // Enter on typed text, which opens the next entry box
    }
}
