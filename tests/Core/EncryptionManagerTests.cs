/*
 * Checks how an encrypted text is written into a note's content, and that a failed encryption
 * changes nothing in the note.
 */
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// What the encryption manager keeps and writes around the native cipher (which is absent here).
    /// </summary>
    public class EncryptionManagerTests
    {
        /// <summary>
        /// Both tests share one static manager taken from a Facade.
        /// </summary>
        private static readonly EncryptionManager Manager = new Facade().EncryptionManager;

        [Fact]
        public void EncryptedTextStandsInTheContentAsItsEnCryptElement()
        {
            var note = new Note(1) { Content = "<en-note>a Q1Bo b</en-note>" };
            var crypted = new CryptedContent(1, "Q1Bo", "RC2", "64", "my hint");

            Manager.SetEncryptionToNoteContent(note, "Q1Bo", crypted);

            // The plain occurrence of the text is replaced in place by an en-crypt element whose
            // attributes come in the order hint, cipher, length, and the crypted content object is
            // stored as it is.
            Assert.Equal("<en-note>a <en-crypt hint=\"my hint\" cipher=\"RC2\" length=\"64\">Q1Bo</en-crypt> b</en-note>", note.Content);
            Assert.Same(crypted, Assert.Single(note.CryptedContents));
        }

        [Fact]
        public void FailedEncryptionLeavesTheNoteAsItWas()
        {
            var note = new Note(1) { Content = "<en-note>secret</en-note>" };
            string text = "secret";

            // Failure shows only as a false return; no exception is expected, and content and
            // CryptedContents stay untouched.
            Assert.False(Manager.Encrypt(note, 1, ref text, "passphrase", "hint"));

            Assert.Equal("<en-note>secret</en-note>", note.Content);
            Assert.Empty(note.CryptedContents);
        }
    }
}
