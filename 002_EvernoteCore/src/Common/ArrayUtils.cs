using System;
using System.Runtime.InteropServices;

namespace Evernote.Common.Utils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Copies count elements from a native buffer into a new managed array. With freeNative the
        /// buffer, allocated by the native side with CoTaskMemAlloc, is released afterwards. A zero
        /// pointer or a count below one gives an empty array.
        /// </summary>
        public static void CreateArray(IntPtr ptr, int count, out int[] array, bool freeNative)
        {
            array = new int[Math.Max(count, 0)];
            if (ptr != IntPtr.Zero && count > 0)
                Marshal.Copy(ptr, array, 0, count);
            Free(ptr, freeNative);
        }

        public static void CreateArray(IntPtr ptr, int count, out byte[] array, bool freeNative)
        {
            array = new byte[Math.Max(count, 0)];
            if (ptr != IntPtr.Zero && count > 0)
                Marshal.Copy(ptr, array, 0, count);
            Free(ptr, freeNative);
        }

        private static void Free(IntPtr ptr, bool freeNative)
        {
            if (freeNative && ptr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(ptr);
        }
    }
}
