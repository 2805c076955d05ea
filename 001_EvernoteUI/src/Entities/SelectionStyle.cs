namespace Evernote.UI.Entities
{
    /// <summary>
    /// Character and paragraph style at the editor's selection. FontSize is the editor's own size
    /// value (see FontSizes.GetChromeFontSize) and ForeColor a CSS colour such as "rgb(0, 0, 255)".
    /// DefaultFontFamily and DefaultFontSize mark a family or size that comes from the user's
    /// default font rather than from the text itself.
    /// </summary>
    public struct SelectionStyle
    {
        public string FontFamily;
        public string FontSize;
        public string ForeColor;

        public bool HasBold;
        public bool HasItalic;
        public bool HasUnderline;
        public bool HasStrikeout;

        public AlignMode AlignMode;

        public bool DefaultFontFamily;
        public bool DefaultFontSize;
    }
}
