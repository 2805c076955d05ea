/*
 * Declares an internal class holding one settable Name string.
 */
namespace Evernote.UI.Dialogs
{
    internal class EmptyTag
    {
        /// <summary>
        /// Starts as null until a value is assigned.
        /// </summary>
        public string Name { get; set; }
    }
}
