/*
 * Carries a native error code and a pointer to its description, and is filled by native calls as
 * an out parameter. The sequential Unicode layout matches what native code writes. GetDescription
 * logs any conversion failure and returns null.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Evernote.Common.Logging;

namespace Evernote.Core.NativeObjects
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ENError
    {
        public ErrorCodes ErrorCode;
        public IntPtr Description;

        public string GetDescription()
        {
            try
            {
                return Description.ToStringUniFromBstr();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return null;
        }

        public override string ToString()
        {
            // Description is formatted as the pointer value. Use GetDescription to get the text.
            return String.Format("ErrorCode: {0}. Description: {1}.", ErrorCode, Description);
        }
    }
}
