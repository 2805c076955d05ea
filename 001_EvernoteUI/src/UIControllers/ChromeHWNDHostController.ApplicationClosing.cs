using System;
using System.ComponentModel;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;

namespace Evernote.UI.UIControllers
{
    public partial class ChromeHWNDHostController
    {
        /// <summary>
        /// Closes the host's browser when the application closes, on the host's thread, so the
        /// native engine shuts it down before the process ends. A host already gone is skipped.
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
                    var wrapper = control.ChromeWrapper;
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
