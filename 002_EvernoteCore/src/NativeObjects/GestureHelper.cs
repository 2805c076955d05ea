/*
 * Registers pan and zoom delegates with a native gesture helper created in the constructor and
 * clears them again on disposal.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
	public class GestureHelper : NativeObject
    {
		/// <summary>
		/// Assign these before SetCallbacks; the fields keep the delegates reachable while they are
		/// registered with native code.
		/// </summary>
		public OnPanGesture OnPanGesture;
		public OnZoomGesture OnZoomGesture;

		[DllImport("Evernote.NativeCore.dll")]
		private static extern IntPtr GuestureHelper_CreateGestureHelper();

		[Destructor]
		[DllImport("Evernote.NativeCore.dll")]
		private static extern void GuestureHelper_DeleteGestureHelper(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
		private static extern void GuestureHelper_SetGestureHelperCallbacks(IntPtr instance,
			OnPanGesture panGesture,	OnZoomGesture zoomGesture);

        public GestureHelper()
        {
			_nativeInstance = GuestureHelper_CreateGestureHelper();
        }

		public void SetCallbacks()
		{
			GuestureHelper_SetGestureHelperCallbacks(
				instance: this,
				panGesture: OnPanGesture,
				zoomGesture: OnZoomGesture
				);
		}

		public void ResetCallbacks()
		{
			GuestureHelper_SetGestureHelperCallbacks(
				instance: this,
				panGesture: null,
				zoomGesture: null
				);
		}

		/// <summary>
		/// The native callbacks are cleared while the native instance still exists, and the
		/// instance is then released in finally, so base disposal runs even if the reset throws.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				ResetCallbacks();
			}
			finally
			{
				base.Dispose();
			}
		}
    }
}
