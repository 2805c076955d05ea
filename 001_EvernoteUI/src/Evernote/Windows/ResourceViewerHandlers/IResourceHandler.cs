namespace Evernote.Windows.ResourceViewerHandlers
{
    /// <summary>
    /// Presents one kind of resource (by MIME type) in the resource viewer.
    /// </summary>
    public interface IResourceHandler
    {
        bool CanHandle(string mimeType);

        bool CanPrint(string mimeType);

        bool CanRotate();

        /// <summary>
        /// Returns false when the resource was not presented.
        /// </summary>
        bool HandleResource(byte[] data, string mimeType, ResourcePresentationContext context);
    }
}
