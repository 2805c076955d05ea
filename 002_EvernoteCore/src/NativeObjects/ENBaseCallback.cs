/*
 * Creates a native callback object attached to an ENBase instance and registers six managed
 * delegates for upgrade, opening, opened, closing, quota-exceeded and transaction-committed events
 * through SetCallbacks.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;
namespace Evernote.Core.NativeObjects
{
	public class ENBaseCallback : NativeObject
	{
		/// <summary>
		/// Assign these delegate fields before calling SetCallbacks; holding them here also keeps
		/// the delegates referenced while native code may call them.
		/// </summary>
		public ENBaseUpgradeEventHandler ENBaseUpgrade;
		public ENBaseOpeningEventHandler ENBaseOpening;
		public ENBaseOpenedEventHandler ENBaseOpened;
		public ENBaseClosingEventHandler ENBaseClosing;
		public ENBaseQuotaExceededEventHandler ENBaseQuotaExceeded;
		public ENBaseTranCommittedEventHandler ENBaseTranCommitted;
		public ENBaseCallback(IntPtr enbaseInstance)
		{
			_nativeInstance = CreateENBaseCallback(enbaseInstance);
		}

		#region Native Functions
		[DllImport("Evernote.NativeCore.dll", EntryPoint = "CreateENBaseCallback")]
		static extern IntPtr CreateENBaseCallback(IntPtr enbaseInstance);

		[DllImport("Evernote.NativeCore.dll", EntryPoint = "DeleteENBaseCallback")]
		[Destructor]
		static extern void DeleteENBaseCallback(IntPtr instance);

		[DllImport("Evernote.NativeCore.dll", EntryPoint = "SetENBaseCallbackDelegates")]
		static extern void SetENBaseCallbackDelegates(IntPtr instance, ENBaseUpgradeEventHandler ENBaseUpgrade, ENBaseOpeningEventHandler ENBaseOpening, ENBaseOpenedEventHandler ENBaseOpened, ENBaseClosingEventHandler ENBaseClosing, ENBaseQuotaExceededEventHandler ENBaseQuotaExceeded, ENBaseTranCommittedEventHandler ENBaseTranCommitted);
		#endregion

		public void SetCallbacks()
		{
			// Passes the fields' current values, so reassigning a field later needs another call.
			SetENBaseCallbackDelegates(this, ENBaseUpgrade, ENBaseOpening, ENBaseOpened, ENBaseClosing, ENBaseQuotaExceeded, ENBaseTranCommitted);
		}
	}
}
