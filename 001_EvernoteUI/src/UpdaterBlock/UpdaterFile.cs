/*
 * Holds one manifest file entry: its name and its expected checksum.
 */
using Evernote.UI.Utils;

namespace Evernote.UI.UpdaterBlock
{
    public class UpdaterFile
    {
        public string FileName { get; set; }
        public string CheckSum { get; set; }
    }
}
