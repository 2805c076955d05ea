/*
 * Wraps a native note-summary object created from an ENBase and reads summary flags for a note
 * uid.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
using Evernote.Core.Entities;

namespace Evernote.Core.NativeObjects
{
	public class ENNoteSummaryWrap : NativeObject
	{
		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr CreateInstance(IntPtr enBase);

		[DllImport("Evernote.NativeCore.dll")]
		private static extern int GetNoteSummary(IntPtr instance, int uid);

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void DeleteInstance(IntPtr instance);

		public ENNoteSummaryWrap(ENBase enBase) : base(CreateInstance(enBase))
		{
		}

		public NoteSummaryFlags GetNoteSummary(int uid)
		{
			// The two-argument call binds to the extern overload with this as the native instance;
			// the native int is cast to NoteSummaryFlags without checking that it is a defined
			// value.
			return (NoteSummaryFlags)GetNoteSummary(this, uid);
		}
	}
}
