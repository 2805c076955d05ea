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
    }
}
