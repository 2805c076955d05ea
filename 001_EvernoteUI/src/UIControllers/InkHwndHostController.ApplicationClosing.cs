using System;
using System.ComponentModel;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;

namespace Evernote.UI.UIControllers
{
    public partial class InkHwndHostController
    {
        /// <summary>
        /// Closes the host's ink control when the application closes, on the host's thread, so the
        /// native engine shuts it down before the process ends. A host already unloaded is skipped.
        /// </summary>
        private void Instance_OnApplicationClosing(CancelEventArgs e)
        {
            try
            {
                var control = _control;
                if (control == null)
                {
                    return;
                }
                Action dispose = () =>
                {
                    var wrapper = control.InkWrapper;
                    if (wrapper != null && !wrapper.Disposed)
                    {
                        wrapper.Dispose();
                    }
                };
                SafelyInvoker.Invoke(control.Dispatcher, dispose);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }
    }
}
