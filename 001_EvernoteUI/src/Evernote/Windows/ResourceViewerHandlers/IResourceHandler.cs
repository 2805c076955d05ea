namespace Evernote.Windows.ResourceViewerHandlers
{
    /// <summary>
    /// Presents one kind of resource (by MIME type) in the resource viewer.
    /// </summary>
    public interface IResourceHandler
    {
    }
}
