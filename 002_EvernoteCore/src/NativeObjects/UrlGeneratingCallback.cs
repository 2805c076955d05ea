/*
 * Creates a native callback object and registers one managed delegate, GetPdfCurrentPageNumber,
 * with it. The field is read only when SetCallbacks runs, so it must be assigned first. The field
 * also keeps the delegate reachable for as long as this object is.
 */
using System;
using System.Runtime.InteropServices;
using Evernote.Core.Base;

namespace Evernote.Core.NativeObjects
{
    public class UrlGeneratingCallback : NativeObject
    {
        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr CreateUrlGeneratingCallback();

        [DllImport("Evernote.NativeCore.dll"), Destructor]
        private static extern void DeleteUrlGeneratingCallback(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void SetUrlGeneratingCallbackDelegates(IntPtr instance, 
            GetPdfPageEventHandler externalSyncStart);

        public UrlGeneratingCallback()
        {
            _nativeInstance = CreateUrlGeneratingCallback();
        }

        public GetPdfPageEventHandler GetPdfCurrentPageNumber;

        public void SetCallbacks()
        {
            SetUrlGeneratingCallbackDelegates(this,GetPdfCurrentPageNumber);
        }
    }
}
