/*
 * Wraps two native exports: one turns a native string pointer into a managed string, and the other
 * hands a pointer back to the native FreeMem.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.NativeObjects;

namespace Evernote.Core.Helpers
{
	public class MarshalUtils
	{
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void CreateWString(IntPtr atlString, out IntPtr wcharString);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern void FreeMem(IntPtr obj);

		public static String GetStringFromAtlStringOnStack(IntPtr atlString)
		{
			// A zero pointer returns null without calling native code.
			if (atlString != IntPtr.Zero)
			{
				IntPtr wcharPointer;
				CreateWString(atlString, out wcharPointer);
				return wcharPointer.ToStringUniFromBstr();
			}

			return null;
		}

		public static void DeleteNativeObject(IntPtr ptr)
		{
			FreeMem(ptr);
		}
	}
}
