namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Reads the editor's selection for the link commands of the menus.
    /// </summary>
    public static class HtmlActionHelper
    {
        /// <summary>
        /// Null when there is no live editor to ask.
        /// </summary>
        public static HtmlLinkHelper? GetHtmlLinkHelper(ChromeWrapper wrapper)
        {
            if (wrapper == null || wrapper.Disposed)
            {
                return null;
            }
            return new HtmlLinkHelper(wrapper.GetSelectedText(), wrapper.GetLinkContent());
        }
    }
}
