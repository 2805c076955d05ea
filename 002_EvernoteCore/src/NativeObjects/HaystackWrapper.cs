/*
 * Exposes a native store of byte entries, keyed by an id plus a type, to managed code. The
 * constructor creates a native instance and keeps its handle in _nativeInstance. Each public
 * method forwards to one exported function with that handle and returns the native result
 * unchanged. Get copies the returned bytes into a managed array. The code enforces no call order.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
using Evernote.Core.NativeObjects;
using Evernote.Common.Utils;

namespace Evernote.Core.NativeObjects
{
    public class HaystackWrapper : NativeObject
    {
        #region native methods

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr Haystack_CreateInstance();

        /// <summary>
        /// This is the only import here tagged [Destructor], and no method in this class calls it
        /// directly.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "Haystack_DeleteInstance")]
        [Destructor]
        private static extern void Haystack_DeleteInstance(IntPtr instance);

        /// <summary>
        /// I1 makes the marshaller read the native return as a one-byte bool. Without it, the
        /// default is a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Haystack_Open(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string fileName);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Haystack_Close(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Haystack_Add(IntPtr instance, int id, int type, byte[] data, int dataSize);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Haystack_Get(IntPtr instance, int id, int type, ref IntPtr data, ref int dataSize);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Haystack_Del(IntPtr instance, int id, int type);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Haystack_DelAll(IntPtr instance, int id);

        #endregion

        public HaystackWrapper()
        {
            _nativeInstance = Haystack_CreateInstance();
        }

        public bool Open(string fileName)
        {
            // Passing this where an IntPtr is expected compiles only through an implicit
            // conversion defined on NativeObject, which supplies the native handle.
            if (!Haystack_Open(this, fileName))
            {
                return false;
            }

            return true;
        }

        public bool Close()
        {
            if (!Haystack_Close(this))
            {
                return false;
            }

            return true;
        }

        public bool Add(int id, int type, byte[] data)
        {
            // data.Length is read before the call, so a null array throws NullReferenceException
            // instead of reaching native code.
            if (!Haystack_Add(this, id, type, data, data.Length))
            {
                return false;
            }

            return true;
        }

        public byte[] Get(int id, int type)
        {
            byte[] data = new byte[0];
            IntPtr pData = new IntPtr(0);
            int size = 0;

            // On success, the native pointer and byte count go to ArrayUtils.CreateArray to fill
            // data. On failure, the zero-length array created above is returned, never null.
            if (Haystack_Get(this, id, type, ref pData, ref size))
            {
                ArrayUtils.CreateArray(pData, size, out data, true);
            }

            return data;
        }

        public bool Del(int id, int type)
        {
            if (!Haystack_Del(this, id, type))
            {
                return false;
            }

            return true;
        }

        public bool Del(int id)
        {
            // Unlike Del(id, type), this passes only the id, and it calls Haystack_DelAll.
            if (!Haystack_DelAll(this, id))
            {
                return false;
            }

            return true;
        }

    }
}
