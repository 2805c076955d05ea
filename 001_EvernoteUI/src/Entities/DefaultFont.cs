using System;

namespace Evernote.UI.Entities
{
    /// <summary>
    /// The note body's default font family as the font lists show it: a first entry whose text
    /// (Descr) is the family name marked as the default, so it stays apart from the same family
    /// picked by hand.
    /// </summary>
    public class DefaultFont
    {
        private const string DescrSuffix = " (Default)";

        public DefaultFont(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The family name.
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
        /// True when font is this default's list entry.
        /// </summary>
        public bool IsDefaultFont(string font)
        {
            return string.Equals(font, Descr, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The family the editor is given for a default entry.
        /// </summary>
        public string GetStyle(string font)
        {
            return NormalizDescr(font);
        }

        /// <summary>
        /// True when text is a default entry, whichever family it names.
        /// </summary>
        public static bool IsMatch(string text)
        {
            return text != null && text.EndsWith(DescrSuffix, StringComparison.Ordinal);
        }

        public static string MakeDescr(string name)
        {
            return name + DescrSuffix;
        }

        /// <summary>
        /// The plain family name of a default entry or of a style's font-family value: "'Arial',
        /// sans-serif" and "Arial (Default)" both give "Arial".
        /// </summary>
        public static string NormalizDescr(string fontFamily)
        {
            if (string.IsNullOrEmpty(fontFamily))
                return fontFamily;
            string name = IsMatch(fontFamily) ? fontFamily.Substring(0, fontFamily.Length - DescrSuffix.Length) : fontFamily;
            return name.Split(',')[0].Trim().Trim('\'', '"');
        }
    }
}
