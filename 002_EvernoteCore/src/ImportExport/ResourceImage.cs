/*
 * Holds one image from an imported page: extension without dot, and decoded bytes.
 */
namespace Evernote.Core.ImportExport
{
	public class ResourceImage
	{
		public string Extension { get; private set; }
		public byte[] Bytes { get; set; }

		public ResourceImage(string extension, byte[] bytes)
		{
			Extension = extension;
			Bytes = bytes;
		}
	}
}
