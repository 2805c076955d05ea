/*
 * Plain holder pairing a Uid with a MessageType value.
 */
namespace Evernote.UI.Controllers
{
    public class ImportData
    {
        public int Uid { get; set; }

        public MessageType MessageType { get; set; }
    }
}
