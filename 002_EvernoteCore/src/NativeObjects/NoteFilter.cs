/*
 * Wraps a native note filter: SetQuery gives it a query string, and FilterNotes passes an array of
 * note ids through it and returns the ids it reports. Both methods call through the native handle
 * made in the constructor and pass any native error to ExceptionManager before the result is used.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
using Evernote.Core.Exceptions;
using Evernote.Common.Utils;

namespace Evernote.Core.NativeObjects
{
	public class NoteFilter : NativeObject
	{
		#region dll native methods
		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr NoteFilterCreateInstance(IntPtr enBase);

		[DllImport("Evernote.NativeCore.dll"), Destructor]
		private static extern void NoteFilterDeleteInstance(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.I1)]
		private static extern bool NoteFilterSetQuery(IntPtr instance,
			[MarshalAs(UnmanagedType.LPWStr)] string query, bool silent, out ENError error);

		[DllImport("Evernote.NativeCore.dll")]
        private static extern bool NoteFilterFilterNotes(IntPtr instance,
			[In] int[] sourceNotes, int snCount, out IntPtr foundNotes, out int fnCount, out ENError error);
		#endregion
		
		#region ctr
		public NoteFilter(ENBase enBase)
		{
			_nativeInstance = NoteFilterCreateInstance(enBase);
		}
		#endregion
		#region methods

		public bool SetQuery(string query, bool silent)
		{
			ENError error;
			// The query is trimmed before it reaches native code, but the error text quotes it
			// untrimmed; a null query throws here before any native call.
			bool res = NoteFilterSetQuery(this, query.Trim(), silent, out error);
			ExceptionManager.ThrowException(error, String.Format("Query: '{0}'", query), false);
			return res;
		}

		public bool FilterNotes(int[] sourceNotes, out int[] foundNotes)
		{
			ENError error;
			IntPtr foundNotesPtr;
			int foundNotesCount;
			// The instance is passed where the native handle is expected, through its implicit
			// conversion to IntPtr; a null sourceNotes throws on Length before the call.
			bool res = NoteFilterFilterNotes(this, sourceNotes, sourceNotes.Length, out foundNotesPtr, out foundNotesCount, out error);
			ExceptionManager.ThrowException(error, false);
			// Runs only if the error check did not throw, and builds foundNotes from the native
			// pointer and count.
			ArrayUtils.CreateArray(foundNotesPtr, foundNotesCount, out foundNotes, true);
			return res;
		}
		#endregion

        public override void Dispose()
        {
            base.Dispose();
        }
	}
}
