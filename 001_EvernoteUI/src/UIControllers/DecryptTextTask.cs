/*
 * Decrypts one encrypted block of a note with a password as a database task run through the task
 * processor. ExecuteInternal passes the note, block index and password to the encryption manager.
 * Result becomes the plaintext only when that call reports success, and null after a logged
 * exception.
 */
using System;
using System.Windows;
using Evernote.UI.Controllers;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.Common.Logging;

namespace Evernote.UI.UIControllers
{
    internal class DecryptTextTask : DatabaseTask
    {
        #region Fields

        private readonly Note _note;
        private readonly int _index;
        private readonly string _password;

        #endregion

        #region Init

        public DecryptTextTask(Note note, int index, string password)
        {
            _note = note;
            _index = index;
            _password = password;
        }

        #endregion

        #region Execute

        protected override object ExecuteInternal()
        {
            try
            {
                string result;
                // Result is left unchanged when Decrypt returns false.
                if (Facade.EncryptionManager.Decrypt(_note, _index, _password, out result))
                    Result = result;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
                Result = null;
            }

            return Result;
        }

        #endregion
    }
}
