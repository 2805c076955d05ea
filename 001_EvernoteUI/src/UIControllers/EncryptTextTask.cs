/*
 * Encrypts text into a given crypted-content slot of a note as a database task. The editor
 * controller pushes the task and waits for it before inserting the placeholder image.
 * ExecuteInternal hands the note, index, text, passphrase and hint to the encryption manager,
 * which takes the text by ref. Whatever text comes back is stored in Result, and exceptions are
 * logged.
 */
using System;
using Evernote.UI.Controllers;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.Common.Logging;

namespace Evernote.UI.UIControllers
{
    internal class EncryptTextTask : DatabaseTask
    {
        #region Fields

        private readonly string _pass;
        private readonly int _cryptedContentIndex;
        private readonly Note _note;
        private readonly string _hint;

        /// <summary>
        /// Not readonly because it is passed by ref to the encryption manager, which may replace
        /// it.
        /// </summary>
        private string _text;

        #endregion

        #region Init

        public EncryptTextTask(Note note, int cryptedContentIndex, string text, string pass, string hint)
        {
            _note = note;

            _cryptedContentIndex = cryptedContentIndex;
            _text = text;
            _pass = pass;
            _hint = hint;
        }

        #endregion

        #region Execute

        protected override object ExecuteInternal()
        {
            try
            {
                ApplicationController.Instance.Facade.EncryptionManager.Encrypt(_note, 
                                                                                _cryptedContentIndex, 
                                                                                ref _text,
                                                                                _pass, 
                                                                                _hint);

                Result = _text;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return null;
        }

        #endregion
    }
}
