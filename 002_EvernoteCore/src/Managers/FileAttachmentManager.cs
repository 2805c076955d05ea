/*
 * Produces image bytes for a file attachment from a file name, size and optional date, or from a
 * resource uid looked up in the current database.
 */
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Managers
{
    public class FileAttachmentManager : BaseManager
    {
        private readonly FileAttachmentWrapper _wrapper;

        public FileAttachmentManager(Facade facade)
            : base(facade)
        {
            _wrapper = new FileAttachmentWrapper();
        }

        public byte[] CreateImage(string fileName, int fileSize)
        {
            // Passes 0 as the file date.
            return _wrapper.CreateImage(fileName, fileSize, 0);
        }

        public byte[] CreateImage(string fileName, int fileSize, double fileDate)
        {
            return _wrapper.CreateImage(fileName, fileSize, fileDate);
        }

        public byte[] CreateImage(int uidResource)
        {
            return _wrapper.CreateImage(Facade.CurrentENBase, uidResource);
        }
    }
}
