/*
 * Drives a native transaction object created against an ENBase, forwarding commit, fail, cancel,
 * size and reset calls to the native library. It passes the wrapper itself, which converts to its
 * native pointer. Disposal goes through the base class, which finds AutoTranDeleteInstance by its
 * Destructor attribute.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
using Evernote.Common.Utils;

namespace Evernote.Core.NativeObjects
{
	public class AutoTran : Evernote.Core.Base.NativeObject
	{
		#region Native Functions

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranCreateInstance")]
		static extern IntPtr AutoTranCreateInstance(IntPtr enBase);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranDeleteInstance")]
		[Evernote.Core.Base.Destructor]
		static extern void AutoTranDeleteInstance(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranCommit")]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern bool AutoTranCommit(IntPtr instance, out ENError error);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranFail")]
		static extern void AutoTranFail(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranCancel")]
		static extern void AutoTranCancel(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranSize")]
		static extern uint AutoTranSize(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranReset")]
		static extern void AutoTranReset(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "AutoTranGetTranNotes")]
		static extern bool AutoTranGetTranNotes(IntPtr tran, out IntPtr updatedNotes, out int count);
		#endregion

		/// <summary>
		/// Static, so it works on any raw transaction pointer; the native call yields a pointer and
		/// an element count, which ArrayUtils turns into a managed int array of note ids.
		/// </summary>
		public static int[] GetTranNotes(IntPtr tran)
		{
			IntPtr pInts;
			int count;
			AutoTranGetTranNotes(tran, out pInts, out count);
			int[] noteIds;
			ArrayUtils.CreateArray(pInts, count, out noteIds, true);
			return noteIds;
		}

		public bool Commit(out ENError error)
		{
			return AutoTranCommit(this, out error);
		}

		public bool Rollback()
		{
			AutoTranFail(this);
			// The native fail call reports nothing, so true is returned unconditionally; Cancel
			// does the same.
			return true;
		}

		public bool Cancel()
		{
			AutoTranCancel(this);
			return true;
		}

		public AutoTran(ENBase enBase)
		{
			_nativeInstance = AutoTranCreateInstance(enBase);
		}

		public IntPtr NativePtr
		{
			get { return _nativeInstance; }
		}

		public uint Size
		{
			get { return AutoTranSize(this); }
		}

		public void Reset()
		{
			AutoTranReset(this);
		}
	}
}
