using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using Evernote.Common.Logging;
using IDataObject = System.Windows.IDataObject;
using IComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Reads the files Outlook puts on a drag or on the clipboard (its attachments): their names
    /// come in one FileGroupDescriptorW block, and each file's bytes in FileContents under the
    /// file's index, which only the COM form of the data object can ask for.
    /// </summary>
    public class OLDataObject
    {
        private const string FileContentsFormat = "FileContents";

        /// <summary>
        /// FILEDESCRIPTORW: 592 bytes, with the flags first, the file size (high and low words)
        /// from byte 64 when FD_FILESIZE is set, and the name (260 wide characters) from byte 72.
        /// </summary>
        private const int DescriptorSize = 592;
        private const int FileSizeOffset = 64;
        private const int FileNameOffset = 72;
        private const int FileNameLength = 520;
        private const int FD_FILESIZE = 0x40;

        private readonly IDataObject _dataObject;

        public OLDataObject(IDataObject dataObject)
        {
            _dataObject = dataObject;
        }

        public static bool SupportsDropPaste(string[] formats)
        {
            return formats != null && formats.Contains(NoteDragDropController.OutlookAttachmentDataFormat) && formats.Contains(FileContentsFormat);
        }

        public static bool SupportsDropPaste(IDataObject dataObject)
        {
            return dataObject != null && SupportsDropPaste(dataObject.GetFormats());
        }

        /// <summary>
        /// FileGroupDescriptorW gives the file names (string[]), FileContents the files' bytes
        /// (MemoryStream[], in the same order, null for an item that is no file, such as a whole
        /// message); any other format is read from the data object as it is.
        /// </summary>
        public object GetData(string format)
        {
            long[] sizes;
            if (format == NoteDragDropController.OutlookAttachmentDataFormat)
            {
                return GetFileNames(out sizes);
            }
            if (format == FileContentsFormat)
            {
                GetFileNames(out sizes);
                return GetFileContents(sizes);
            }
            return _dataObject.GetData(format);
        }

        /// <summary>
        /// sizes holds each file's size, or -1 where the descriptor gives none.
        /// </summary>
        private string[] GetFileNames(out long[] sizes)
        {
            var stream = _dataObject.GetData(NoteDragDropController.OutlookAttachmentDataFormat) as MemoryStream;
            if (stream == null)
            {
                sizes = new long[0];
                return new string[0];
            }
            byte[] descriptor = stream.ToArray();
            int count = descriptor.Length >= 4 ? BitConverter.ToInt32(descriptor, 0) : 0;
            var names = new string[Math.Max(0, Math.Min(count, (descriptor.Length - 4) / DescriptorSize))];
            sizes = new long[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                int start = 4 + i * DescriptorSize;
                string name = Encoding.Unicode.GetString(descriptor, start + FileNameOffset, FileNameLength);
                int end = name.IndexOf('\0');
                names[i] = end >= 0 ? name.Substring(0, end) : name;
                sizes[i] = (BitConverter.ToInt32(descriptor, start) & FD_FILESIZE) != 0
                    ? ((long) BitConverter.ToUInt32(descriptor, start + FileSizeOffset) << 32) | BitConverter.ToUInt32(descriptor, start + FileSizeOffset + 4)
                    : -1;
            }
            return names;
        }

        private MemoryStream[] GetFileContents(long[] sizes)
        {
            var contents = new MemoryStream[sizes.Length];
            var comDataObject = _dataObject as IComDataObject;
            if (comDataObject == null)
            {
                return contents;
            }
            for (int i = 0; i < sizes.Length; i++)
            {
                var format = new FORMATETC
                {
                    cfFormat = (short) DataFormats.GetDataFormat(FileContentsFormat).Id,
                    dwAspect = DVASPECT.DVASPECT_CONTENT,
                    lindex = i,
                    ptd = IntPtr.Zero,
                    tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_HGLOBAL
                };
                try
                {
                    STGMEDIUM medium;
                    comDataObject.GetData(ref format, out medium);
                    try
                    {
                        contents[i] = ReadMedium(medium, sizes[i]);
                    }
                    finally
                    {
                        ReleaseStgMedium(ref medium);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.Error(e);
                }
            }
            return contents;
        }

        /// <summary>
        /// A global memory block may be larger than the file, so its bytes are cut to the size
        /// the descriptor gives.
        /// </summary>
        private static MemoryStream ReadMedium(STGMEDIUM medium, long size)
        {
            if (medium.tymed == TYMED.TYMED_ISTREAM)
            {
                var stream = (IStream) Marshal.GetObjectForIUnknown(medium.unionmember);
                try
                {
                    var result = new MemoryStream();
                    var buffer = new byte[64 * 1024];
                    IntPtr readPtr = Marshal.AllocCoTaskMem(sizeof(int));
                    try
                    {
                        int read;
                        do
                        {
                            stream.Read(buffer, buffer.Length, readPtr);
                            read = Marshal.ReadInt32(readPtr);
                            result.Write(buffer, 0, read);
                        } while (read > 0);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(readPtr);
                    }
                    result.Position = 0;
                    return result;
                }
                finally
                {
                    Marshal.ReleaseComObject(stream);
                }
            }
            if (medium.tymed == TYMED.TYMED_HGLOBAL)
            {
                IntPtr data = GlobalLock(medium.unionmember);
                try
                {
                    long blockSize = (long) GlobalSize(medium.unionmember).ToUInt64();
                    var bytes = new byte[size >= 0 && size < blockSize ? size : blockSize];
                    Marshal.Copy(data, bytes, 0, bytes.Length);
                    return new MemoryStream(bytes);
                }
                finally
                {
                    GlobalUnlock(medium.unionmember);
                }
            }
            return null;
        }

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);
    }
}
