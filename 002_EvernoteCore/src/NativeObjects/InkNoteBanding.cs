/*
 * Wraps a native banding session for an ink note. The constructor starts it from a base pointer, a
 * note uid and two image widths. BandCount asks the native side how many bands there are, and
 * GetBandImage copies one band's bytes into a managed array.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;

namespace Evernote.Core.NativeObjects
{
    using Base;

    public class InkNoteBanding : NativeObject
    {
        #region native methods

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr InkNote_StartBanding(IntPtr pENBase, int uid, int htmlImageWidth, int physImageWidth);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "InkNote_EndBanding")]
        [Destructor]
        private static extern void InkNote_EndBanding(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern int InkNote_GetBandCount(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern bool InkNote_GetBandImage(IntPtr instance, int bandIndex, out IntPtr imageData, out int imageSize);
        #endregion

        public InkNoteBanding(IntPtr pENBase, int uid, int htmlImageWidth, int physImageWidth)
        {
            _nativeInstance = InkNote_StartBanding(pENBase, uid, htmlImageWidth, physImageWidth);
        }

        public byte[] GetBandImage(int bandIndex)
        {
            byte[] data = new byte[0];
            IntPtr pData = new IntPtr(0);
            int size = 0;

            // A false result leaves data as the zero-length array, so a band that could not be
            // produced yields an empty array, never null.
            if (InkNote_GetBandImage(this, bandIndex, out pData, out size))
            {
                ArrayUtils.CreateArray(pData, size, out data, true);
            }

            return data;
        }

        public int BandCount
        {
            get
            {
                // The count is not cached, so every read makes a native call.
                return InkNote_GetBandCount(this);
            }
        }
    }
}
