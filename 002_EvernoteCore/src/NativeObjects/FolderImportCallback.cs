/*
 * Holds managed delegates for folder-import started, per-file and finished events and registers
 * them with a native callback object created in the constructor. Assign the three fields before
 * calling SetCallbacks, because native code receives only the values present at that call.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
	public class FolderImportCallback : NativeObject
    {
		public FolderImportStartedEventHandler FolderImportStarted;
		public FolderImportImportFileEventHandler FolderImportImportFile;
		public FolderImportFinishedEventHandler FolderImportFinished;

		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr CreateFolderImportCallback();

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void DeleteFolderImportCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
		private static extern void SetFolderImportCallbackDelegates(IntPtr instance,
			FolderImportStartedEventHandler FolderImportStarted,
			FolderImportImportFileEventHandler FolderImportImportFile,
			FolderImportFinishedEventHandler FolderImportFinished);

        public FolderImportCallback()
        {
			_nativeInstance = CreateFolderImportCallback();
        }

		public void SetCallbacks()
		{
			// this converts to the native instance pointer, and fields left null are passed as
			// null function pointers. The fields keep the passed delegates reachable while this
			// object lives.
			SetFolderImportCallbackDelegates(
				instance: this,
				FolderImportStarted: FolderImportStarted,
				FolderImportImportFile: FolderImportImportFile,
				FolderImportFinished: FolderImportFinished
				);
		}
    }
}
