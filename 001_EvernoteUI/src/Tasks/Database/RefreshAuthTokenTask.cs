/*
 * Refreshes the sync authentication token as a database task and returns the sync controller's
 * result; if the refresh throws, the exception is logged and the task returns false.
 */
using Evernote.Common.Logging;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Controllers;
using System;

namespace Evernote.UI.Tasks.Database
{
    public class RefreshAuthTokenTask : DatabaseTask
    {    
        public RefreshAuthTokenTask()
        {
        }

        protected override object ExecuteInternal()
        {
            try
            {
                return SyncController.Instance.RefreshAuthToken();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }

            return false;
        }
    }
}
