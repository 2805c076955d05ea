/*
 * Authenticates a user name and password through the sync controller as a database task, and gives
 * the outcome both as the task's return value and through the AuthResult property.
 */
using Evernote.Common.Logging;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Controllers;
using System;

namespace Evernote.UI.Tasks.Database
{
    public class AsyncAuthTask : DatabaseTask
    {
        public string UserName { get; protected set; }

        public string Password { get; protected set; }

        public AuthResult AuthResult { get; protected set; }

        public AsyncAuthTask(string userName, string password)
        {
            UserName = userName;
            Password = password;
            // Starts as Failed, so an exception during authentication, which is only logged, still
            // leaves a failure result to return.
            AuthResult = AuthResult.Failed;
        }

        protected override object ExecuteInternal()
        {
            try
            {
                AuthResult = SyncController.Instance.Authenticate(UserName, Password);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return AuthResult;
        }
    }
}
