/*
 * Holds three managed delegates for external-editor resource events and hands them to a native
 * callback object created in the constructor. Assign the fields first and then call SetCallbacks;
 * native code gets the delegate values present at that call, so a later reassignment needs another
 * SetCallbacks.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
	public class ExtEditorMgrCallback : NativeObject
	{
		/// <summary>
		/// These fields keep the delegates reachable for as long as this object is, which matters
		/// because native code can call them after SetCallbacks returns.
		/// </summary>
		public ExtEditorResourceActivatedEventHandler ExtEditorResourceActivated;
		public ExtEditorResourceUpdatedEventHandler ExtEditorResourceUpdated;
		public ExtEditorResourceUpdateFailedEventHandler ExtEditorResourceUpdateFailed;

		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr CreateExternalEditorMgrCallback();

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void DeleteExternalEditorMgrCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
		private static extern void SetExternalEditorMgrCallbackDelegates(IntPtr instance,
			ExtEditorResourceActivatedEventHandler ExtEditorResourceActivated,
			ExtEditorResourceUpdatedEventHandler ExtEditorResourceUpdated,
			ExtEditorResourceUpdateFailedEventHandler ExtEditorResourceUpdateFailed);

        public ExtEditorMgrCallback()
        {
			_nativeInstance = CreateExternalEditorMgrCallback();
        }

		public void SetCallbacks()
		{
			// this converts implicitly to the native instance pointer; a field left null is passed
			// as a null function pointer.
			SetExternalEditorMgrCallbackDelegates(
				instance: this,
				ExtEditorResourceActivated: ExtEditorResourceActivated,
				ExtEditorResourceUpdated: ExtEditorResourceUpdated,
				ExtEditorResourceUpdateFailed: ExtEditorResourceUpdateFailed
				);
		}
	}
}
