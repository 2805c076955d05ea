/*
 * Holds one EnqueueTask delegate and registers it with a native global callback object created in
 * the constructor. Assign the field before SetCallbacks, since native code receives its value at
 * that call and the field keeps it reachable.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
	public class GlobalCallback : NativeObject
    {
		public EnqueueTaskEventHandler EnqueueTask;

		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr CreateGlobalCallback();

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void DeleteGlobalCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
		private static extern void SetGlobalCallbackDelegates(IntPtr instance,
			EnqueueTaskEventHandler EnqueueTask);

        public GlobalCallback()
        {
			_nativeInstance = CreateGlobalCallback();
        }

		public void SetCallbacks()
		{
			SetGlobalCallbackDelegates(
				instance: this,
				EnqueueTask: EnqueueTask);
		}
    }
}
