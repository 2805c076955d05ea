namespace Evernote.Windows.ResourceViewerHandlers
{
    /// <summary>
    /// Where a handler presents a resource. The handlers in this tree present nothing themselves,
    /// so it carries no data yet.
    /// </summary>
    public class ResourcePresentationContext
    {
    }
}
