/*
 * Encrypts and decrypts text with a password through the native Encrypt and Decrypt entry points.
 * Encrypt copies the UTF-8 bytes of the text into a CoTaskMem buffer, lets native code transform
 * it in place (possibly replacing the pointer and size), then reads the result back and stores it
 * in text as Base64. Decrypt runs the reverse path: it decodes the Base64, calls native decryption
 * and turns the bytes back into UTF-8 text. When native code reports failure, text stays unchanged
 * and false is returned.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Common.Utils;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class ENCryptWrap : NativeObject
    {
        /// <summary>
        /// The native bool is marshaled as one byte.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll", EntryPoint = "Encrypt")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Encrypt(ref IntPtr data, ref int size, [MarshalAs(UnmanagedType.LPWStr)] string pass);


        [DllImport("Evernote.NativeCore.dll", EntryPoint = "Decrypt")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Decrypt(ref IntPtr data, ref int size, [MarshalAs(UnmanagedType.LPWStr)] string pass);

        public bool Encrypt(ref string text, string password)
        {
            var textBytes = System.Text.Encoding.UTF8.GetBytes(text);
            int size = textBytes.Length;

            // The size of a byte is 1, so the buffer is exactly as long as the text in UTF-8. For
            // example, "abc" gives 3 bytes.
            IntPtr dataIntPtr = Marshal.AllocCoTaskMem(size * Marshal.SizeOf(typeof(byte)));
            Marshal.Copy(textBytes, 0, dataIntPtr, size);

            bool res = Encrypt(ref dataIntPtr, ref size, password);
            if (res)
            {
                byte[] rdataManager;
                ArrayUtils.CreateArray(dataIntPtr, size, out rdataManager, true);
                text = Convert.ToBase64String(rdataManager);
            }
            return res;
        }

        public bool Decrypt(ref string text, string password)
        {
            // Input that is not valid Base64 throws FormatException before any native call.
            byte[] data = Convert.FromBase64String(text);
            int size = data.Length;

            IntPtr dataIntPtr = Marshal.AllocCoTaskMem(size * Marshal.SizeOf(typeof(byte)));
            Marshal.Copy(data, 0, dataIntPtr, size);

            bool res = Decrypt(ref dataIntPtr, ref size, password);
            if (res)
            {
                byte[] dataManager;
                ArrayUtils.CreateArray(dataIntPtr, size, out dataManager, true);
                text = System.Text.Encoding.UTF8.GetString(dataManager);
            }
            return res;
        }
    }
}
