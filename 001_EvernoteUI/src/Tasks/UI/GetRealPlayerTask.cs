/*
 * Asks the user in a modal message box on the main window whether to get the player. A Yes or OK
 * answer opens a fixed web address through the shell; launch errors are logged, and the task
 * always returns null.
 */
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using System;
using System.Diagnostics;
using System.Windows;

namespace Evernote.UI.Tasks.UI
{
    public class GetRealPlayerTask : UiTask
    {
        protected override object ExecuteInternal()
        {
            MessageBoxController mbView = MessageBoxController.CreateGetRealPlayerMessageBox(Window);
            MessageBoxResult result = mbView.ShowDialog();
            if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
            {
                try
                {
                    Process.Start("http://www.realplayer.com");
                }
                catch (Exception exc)
                {
                    Logger.Instance.Error(exc);
                }
            }
            return null;
        }
    }
}
