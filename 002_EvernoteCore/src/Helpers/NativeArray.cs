using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.Helpers
{
    /// <summary>
    /// A copy of a managed int array in native memory, freed when the object is disposed.
    /// </summary>
    public class NativeArray : NativeObject
    {
        private NativeArray(IntPtr buffer, int length) : base(buffer)
        {
            Length = length;
        }

        public int Length { get; private set; }

        /// <summary>
        /// Null for a null or empty array, since there is nothing to hand to native code.
        /// </summary>
        public static NativeArray CreateNativeArray(int[] values)
        {
            if (values == null || values.Length == 0)
                return null;
            var buffer = Marshal.AllocCoTaskMem(values.Length * sizeof(int));
            Marshal.Copy(values, 0, buffer, values.Length);
            return new NativeArray(buffer, values.Length);
        }

        [Destructor]
        private static void Free(IntPtr buffer)
        {
            Marshal.FreeCoTaskMem(buffer);
        }
    }
}
