namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// What the link commands can do at the editor's selection. Selected text can be made into a
    /// link; a selection inside a link can have that link (Href) edited or removed. Both may hold
    /// at once, e.g. for text selected inside a link.
    /// </summary>
    public struct HtmlLinkHelper
    {
        public HtmlLinkHelper(string selectedText, string href)
        {
            Href = string.IsNullOrEmpty(href) ? null : href;
            CanAdd = !string.IsNullOrEmpty(selectedText);
            CanEdit = Href != null;
            CanRemove = Href != null;
        }

        public string Href { get; }

        public bool CanAdd { get; }

        public bool CanEdit { get; }

        public bool CanRemove { get; }

        public bool CanDoLinkOperation
        {
            get { return CanAdd || CanEdit || CanRemove; }
        }
    }
}
