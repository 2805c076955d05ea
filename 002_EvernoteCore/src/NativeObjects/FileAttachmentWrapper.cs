/*
 * Asks native code for an image of a file attachment, either from a file's name, size and date or
 * from a stored resource uid, and returns the bytes as a managed array. Both overloads start from
 * an empty array and fill it only when the native call reports success. On every path that does
 * not throw, they call ENBase.CheckCorrectThread after the native call.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
	public class FileAttachmentWrapper : NativeObject
	{
		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool FileAtt_CreateFileImage([MarshalAs(UnmanagedType.LPWStr)] string fileName, 
			int fileSize, double fileDate, ref IntPtr imageData, ref int imageSize);

		[DllImport("Evernote.NativeCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool FileAtt_CreateResourceImage(IntPtr enBase, int uidResource, 
			ref IntPtr imageData, ref int imageSize);

		public byte[] CreateImage(string fileName, int fileSize, double fileDate)
		{
			var imageData = new byte[0];

			IntPtr pData = (IntPtr)0;
			int size = 0;

			if (FileAtt_CreateFileImage(fileName, fileSize, fileDate, ref pData, ref size))
			{
				ArrayUtils.CreateArray(pData, size, out imageData, true);
			}

            // This runs after the native call whether or not it succeeded, and before the result
            // is returned.
            ENBase.CheckCorrectThread();

            return imageData;
		}

		/// <summary>
		/// This overload takes the raw native pointer rather than an ENBase, so the caller supplies
		/// it directly.
		/// </summary>
		public byte[] CreateImage(IntPtr enBase, int uidResource)
		{
			var imageData = new byte[0];

			IntPtr pData = (IntPtr)0;
			int size = 0;

			if (FileAtt_CreateResourceImage(enBase, uidResource, ref pData, ref size))
			{
				ArrayUtils.CreateArray(pData, size, out imageData, true);
			}

			ENBase.CheckCorrectThread();

			return imageData;
		}
	}
}
