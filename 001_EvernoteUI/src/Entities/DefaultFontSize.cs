namespace Evernote.UI.Entities
{
    /// <summary>
    /// The note body's default font size (in points) as the size lists show it: a first entry
    /// marked as the default the same way DefaultFont marks its family.
    /// </summary>
    public class DefaultFontSize
    {
        public DefaultFontSize(string size)
        {
            Name = size;
        }

        /// <summary>
        /// The size in points, as text.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The list entry's text.
        /// </summary>
        public string Descr
        {
            get { return MakeDescr(Name); }
        }

        /// <summary>
        /// True when size is this default's list entry.
        /// </summary>
        public bool IsDefaultFont(string size)
        {
            return size == Descr;
        }

        /// <summary>
        /// The point size the editor is given for the default entry.
        /// </summary>
        public string GetStyle()
        {
            return Name;
        }

        public static bool IsMatch(string text)
        {
            return DefaultFont.IsMatch(text);
        }

        public static string MakeDescr(string size)
        {
            return DefaultFont.MakeDescr(size);
        }
    }
}
