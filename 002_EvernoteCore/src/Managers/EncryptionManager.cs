/*
 * Encrypts and decrypts note text through a native wrapper, and records encrypted blocks on notes.
 * The note-level Encrypt encrypts a copy of the text. On success it adds a CryptedContent entry
 * and replaces the encrypted string in the note content with an en-crypt element. It also stores
 * the hint and encrypted value in CurrentENBase so TryDecryptWithOldPwd can check a password
 * later. Every public operation catches exceptions, logs them and returns false or an empty string
 * instead of throwing.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.NativeObjects;
using System.Text;

namespace Evernote.Core.Managers
{
    public class EncryptionManager : BaseManager
    {
        /// <summary>
        /// The value is kept in memory as Base64 of its UTF-8 bytes and decoded back on every read.
        /// Setting null clears it, and reading then returns null.
        /// </summary>
        public string CurrentPassphrase
        {
            get
            {
                if (_currentPassphrase == null)
                {
                    return null;
                }

                return Encoding.UTF8.GetString(Convert.FromBase64String(_currentPassphrase));
            }
            set
            {
                if (value == null)
                {
                    _currentPassphrase = null;
                    return;
                }

                _currentPassphrase = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            }
        }
        private string _currentPassphrase;

        public bool UsePreviousSessionPass { get; set; }

        /// <summary>
        /// Format pattern: {0} takes the hint and {1} takes the encrypted text. The cipher and
        /// length attributes match the "RC2" and "64" that Encrypt stores in CryptedContent.
        /// </summary>
        private const string EnmlEncryptPattern = "<en-crypt hint=\"{0}\" cipher=\"RC2\" length=\"64\">{1}</en-crypt>";
        private readonly ENCryptWrap _encryptWrap;

        public EncryptionManager(Facade facade)
            : base(facade)
        {
            _encryptWrap = new ENCryptWrap();
        }

        /// <summary>
        /// The wrapper encrypts text2 in place, so text2 holds the encrypted string after the call.
        /// </summary>
        public bool Encrypt(Note note, int cryptedContentIndex, ref string text, string password, string hint)
        {
            try
            {
                var text2 = text;
                var result = _encryptWrap.Encrypt(ref text2, password);

                if (result)
                {
                    var crypted = new CryptedContent(cryptedContentIndex, text2, "RC2", "64", hint);
                    SetEncryptionToNoteContent(note, text2, crypted);
                    // Stores the hint and the encrypted string as the "old" values that
                    // GetOldPassphraseHint and TryDecryptWithOldPwd read back.
                    CurrentENBase.SetOldPassphraseHint(hint);
                    CurrentENBase.SetOldPassword(text2);
                }

                // Marks the note's crypted contents as changed even when encryption returned
                // false.
                note.NoteChanges |= NoteChanges.CryptedContents;
                return result;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        /// <summary>
        /// result is cleared first, so it stays null if the wrapper throws. Otherwise it holds
        /// whatever the wrapper left in the text.
        /// </summary>
        public bool Encrypt(ref string result, string text, string password, string hint)
        {
            try
            {
                result = null;
                var text2 = text;
                var ret = _encryptWrap.Encrypt(ref text2, password);
                result = text2;
                return ret;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        /// <summary>
        /// String.Replace swaps every occurrence of text in the content, not just the first.
        /// </summary>
        public void SetEncryptionToNoteContent(Note note, string text, CryptedContent content)
        {
            note.CryptedContents.Add(content);
            note.Content = note.Content.Replace(text, string.Format(EnmlEncryptPattern, content.Hint, text));
        }

        /// <summary>
        /// Looks up the block by Id. The stored encrypted text is copied into value and decrypted
        /// in place. If no block has that Id, or an exception occurs, value is empty and the result
        /// is false.
        /// </summary>
        public bool Decrypt(Note note, int index, string password, out string value)
        {
            try
            {
                var crypted = note.CryptedContents.Find(content => content.Id == index);
                if (crypted != null)
                {
                    value = crypted.Crypted;
                    return _encryptWrap.Decrypt(ref value, password);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }

            value = string.Empty;
            return false;
        }

        /// <summary>
        /// Decrypts the stored old value with the given password. The wrapper's result tells
        /// whether the password fits.
        /// </summary>
        public bool TryDecryptWithOldPwd(string password)
        {
            try
            {
                string src;
                CurrentENBase.GetOldPassphrase(out src);
                return _encryptWrap.Decrypt(ref src, password);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        public string GetOldPassphrase()
        {
            try
            {
                string pass;
                CurrentENBase.GetOldPassphrase(out pass);
                return pass;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }

            return string.Empty;
        }

        public string GetOldPassphraseHint()
        {
            try
            {
                string hint;
                CurrentENBase.GetOldPassphraseHint(out hint);
                return hint;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }

            return string.Empty;
        }
    }
}
