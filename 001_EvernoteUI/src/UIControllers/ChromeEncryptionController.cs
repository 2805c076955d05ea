/*
 * Encrypts selected note text in the Chromium-based editor and decrypts stored encrypted blocks.
 * In the editor, an encrypted block appears as an img tag whose src ends in the block's index.
 * Encrypt and Decrypt show dialogs, then run EncryptTextTask or DecryptTextTask through the task
 * processor and wait for them to finish. A temporarily decrypted block is tracked in the note's
 * DecryptedRegion. CloseEncryptedText and GetContent, under a shared lock, re-encrypt its edited
 * text and put the img placeholder back. The nested Parser, Token and Coor types find the
 * encryptionDiv element in editor HTML so GetContent can splice the placeholder in its place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.Core.TaskProcessorCore;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;

namespace Evernote.UI.UIControllers
{
    public class ChromeEncryptionController : BaseController<ChromeControl>
    {
        #region Consts

        private const string HtmlEncryptPattern = @"en-resource://database/pprotect:{0}";

        #endregion

        #region Fields

        private readonly EncryptionManager _encryptionManager;

        /// <summary>
        /// Serializes CloseEncryptedText and GetContent, which both re-encrypt the open decrypted
        /// region and then read or replace the note's DecryptedRegion.
        /// </summary>
        private readonly object _sync = new object();

        #endregion

        #region Init

        public ChromeEncryptionController(ChromeControl control)
            : base(control)
        {
            _encryptionManager = ApplicationController.Instance.Facade.EncryptionManager;

            // Before the editor moves to another note, any decrypted block still shown is
            // re-encrypted and closed; Dispose removes this handler again.
            NoteController.Instance.BeforeNoteChanging += BeforeNoteChangingAction;
        }

        public override void Dispose()
        {
            try
            {
                _control = null;

                NoteController.Instance.BeforeNoteChanging -=
                    BeforeNoteChangingAction;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void BeforeNoteChangingAction(Note note)
        {
            try
            {
                // Acts on the editor's current note rather than the event argument, and passes
                // false so the decrypted context is cleared entirely.
                CloseEncryptedText(GetCurrentNote(), false);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        #endregion

        #region Encrypt\Decrypt

        private static string SrcFromIndex(int index)
        {
            return string.Format(HtmlEncryptPattern, index);
        }

        public static int GetIndexFromCryptUrl(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;

            int ind;
            var splitted = value.Split(':');
            if (string.IsNullOrEmpty(value) || !int.TryParse(splitted[splitted.Length - 1], out ind))
                ind = 0;

            return ind;
        }

        /// <summary>
        /// Records which encrypted block the user is targeting, taken from the placeholder's src,
        /// and creates an empty context when the note has none; Decrypt(bool) reads this index
        /// later.
        /// </summary>
        public void SetCurrentEncryptionSrc(Note note, string value)
        {
            if (note == null)
                return;

            var context = GetContext(note);
            if (context == null)
                note.DecryptedRegion = context = new Note.DecryptedContext();

            context.CurrentEncryptionIndex = GetIndexFromCryptUrl(value);
        }

        /// <summary>
        /// If the encryption manager already holds a passphrase, the selection is encrypted at once
        /// with it and its stored hint, without showing the dialog. Otherwise the dialog must
        /// return true, and a null result counts as cancel. In both cases the dialog object carries
        /// passphrase and hint into EncryptText.
        /// </summary>
        public void Encrypt()
        {
            try
            {
                if (!ShouldEncrypt())
                    return;

                var pass = _encryptionManager.CurrentPassphrase;
                var dialog = new EncryptionDialog();

                var note = GetCurrentNote();
                if (note != null)
                    dialog.Controller.NoteId = note.Uid;

                dialog.Owner = GetParentWindow();
                if (!string.IsNullOrEmpty(pass))
                {
                    dialog.Passphrase = pass;
                    dialog.Hint = _encryptionManager.GetOldPassphraseHint();
                    EncryptText(dialog);
                }
                else
                    if (dialog.ShowCustomDialog() ?? false)
                        EncryptText(dialog);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// In the integrated view, encryption needs exactly one selected note, the trash not
        /// selected and a non-ink note; in other views only deleted or ink notes are refused.
        /// </summary>
        private static bool ShouldEncrypt()
        {
            try
            {
                var focussedNoteController = NoteViewController.GetFocusedNoteController();
                var integratedNoteViewController = NoteViewController.GetIntegratedNoteViewController;

                var note = focussedNoteController.CurrentNote;

                if (integratedNoteViewController == focussedNoteController)
                {
                    var noteContainerController = ExistingControllers.Instance.GetController<NoteContainerController>();
                    var trashPanelController = ExistingControllers.Instance.GetController<TrashPanelController>();

                    return noteContainerController.GetSelectedNotes().Count == 1 &&
                        !trashPanelController.TrashSelected &&
                        !note.IsInk;
                }

                if (note != null && (note.IsDeletedNote || note.IsInk))
                    return false;
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return true;
        }

        private void EncryptText(EncryptionDialog dialog)
        {
            try
            {
                var note = GetCurrentNote();
                // The selection is fixed up before its HTML is read, and this same selection is
                // later replaced by the placeholder.
                _control.Controller.ChromeWrapper.FixSelection();

                var html = _control.Controller.ChromeWrapper.GetSelectedHTML();

                if (string.IsNullOrEmpty(html))
                    return;

                // Trailing spaces are trimmed and the result is normalized; an empty string after
                // any of these steps leaves the note untouched.
                html = html.TrimEnd(' ');

                if (string.IsNullOrEmpty(html))
                    return;

                var encryptingHtml = NormalizeHtml(html);

                if (string.IsNullOrEmpty(encryptingHtml))
                    return;

                // The free index becomes both the crypted content's slot and the number in the
                // placeholder src.
                var crIndex = note.GetCryptedContentsFreeIndex();
                var encryptTextTask = new EncryptTextTask(note, crIndex, encryptingHtml, dialog.Passphrase, dialog.Hint);
                TaskProcessorController.Instance.PushTask(encryptTextTask);
                // Blocks until the database task has run, so the placeholder is inserted only
                // after its block has been handled.
                encryptTextTask.WaitOne();

                // Builds the same src as SrcFromIndex(crIndex), so GetIndexFromCryptUrl and
                // CloseEncryptedText can find this block again.
                var encryptedText = string.Format(@"<img src=""{0}:{1}""/>", "en-resource://database/pprotect", crIndex);

                _control.Controller.ChromeWrapper.ReplaceEncryptedText(encryptedText);

                // Any block still shown decrypted is re-encrypted and closed before the editor
                // HTML is read back into the note.
                CloseEncryptedText(note, false);

                _control.Controller.HasChanges = true;
                // Clearing the undo history keeps undo from bringing the plaintext selection back;
                // the editor HTML is then written to the note and saved.
                _control.Controller.ChromeWrapper.ClearUndoRedoStack();
                note.HtmlContent = _control.Controller.ChromeWrapper.GetHtml();
                NoteController.Instance.UpdateNote(note, null, _control.Controller.ChromeWrapper);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Converts editor HTML through ENConverter in PreventWarning and DropLinks modes, then
        /// strips trailing NUL characters and surrounding whitespace. Both first encryption and
        /// re-encryption of an open block pass through here, so the text is encrypted in the same
        /// form.
        /// </summary>
        private string NormalizeHtml(string encryptingHtml)
        {
            var converter = new ENConverter();
            converter.GetFontSizeAction +=
                Facade.NoteManager.OnGetFontSizeAction;
            encryptingHtml = converter.NormalizeHtml(encryptingHtml,
                                                     ENConverter.ConvertHtml2EnmlMode.PreventWarning,
                                                     ENConverter.ConvertEnml2HtmlMode.DropLinks);
            encryptingHtml = encryptingHtml.TrimEnd('\0').Trim();
            return encryptingHtml;
        }

        /// <summary>
        /// Needs a non-null DecryptedRegion; returns null when no crypted content has the recorded
        /// index as its Id.
        /// </summary>
        private static CryptedContent FindCurrentContent(Note note)
        {
            return note.CryptedContents.Find(cc => cc.Id == note.DecryptedRegion.CurrentEncryptionIndex);
        }

        /// <summary>
        /// Needs a context holding an index, set through SetCurrentEncryptionSrc; without one, or
        /// if no crypted content matches it, nothing is shown. The hint label is visible only when
        /// the hint has non-whitespace text, and decryption goes ahead only when the dialog returns
        /// true.
        /// </summary>
        public void Decrypt(bool permanently)
        {
            try
            {
                var note = GetCurrentNote();

                var context = GetContext(note);
                if (context == null)
                    return;

                var cCont = FindCurrentContent(note);

                if (cCont == null)
                    return;

                var dc = DecryptionDialogController.Create(permanently, note, this);

                dc.Control.lblHintValue.Content = cCont.Hint;
                dc.Control.lblHint.Visibility = cCont.Hint != null && cCont.Hint.Trim() != string.Empty
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;

                if (dc.ShowDialog(GetParentWindow()) ?? false)
                    DecryptText(dc.Control, note, permanently);
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void DecryptText(DecryptionDialog dialog, Note note, bool permanently)
        {
            try
            {
                // The index is read before any block already open is closed; closing with true
                // keeps only this index in a fresh context.
                var decryptIndex = note.DecryptedRegion.CurrentEncryptionIndex;
                CloseEncryptedText(note, true);

                // A null dialog Result ends here, after any open block has already been closed.
                if (dialog.Result == null)
                    return;

                var result = dialog.Result;
                // Permanent decryption removes the crypted content, replaces the placeholder link
                // with the plaintext plus a trailing space, and flags both the removal and the
                // content change.
                if (permanently)
                {
                    var cCont = FindCurrentContent(note);
                    note.CryptedContents.Remove(cCont);

                    _control.Controller.ChromeWrapper.ReplaceLinkWithText(SrcFromIndex(decryptIndex), result + " ");
                    note.NoteChanges |= NoteChanges.CryptedContentsRemove | NoteChanges.ContentChange;
                }
                else
                {
                    // Temporary decryption shows the plaintext in a container and listens for
                    // Escape to close it. It stores passphrase, hint, index and container pointer
                    // so EncryptTextAgain can re-encrypt any edits with the same passphrase and
                    // hint.
                    var dispIndex = decryptIndex;
                    var password = dialog.txtPassphrase.Password;
                    var hint = note.FindCryptedContent(decryptIndex).Hint;
                    var containerPtr = _control.Controller.ChromeWrapper.ShowEncryptedText(SrcFromIndex(decryptIndex), result);

                    _control.Controller.ChromeWrapper.KeyDown += KeyDownAction;
                    note.DecryptedRegion = new Note.DecryptedContext(true, password, hint, decryptIndex, dispIndex,
                                                                     containerPtr);
                }

                _control.Controller.ChromeWrapper.ClearUndoRedoStack();
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private Note GetCurrentNote()
        {
            return _control.Controller.CurrentNote;
        }

        /// <summary>
        /// showEncrypted true keeps the index selected through Init; false clears the context
        /// completely.
        /// </summary>
        private void CloseEncryptedText(Note note, bool showEncrypted)
        {
            // A null note, a missing context or one that isn't showing decrypted text returns
            // without change.
            if (note == null)
                return;

            try
            {
                // Shares the lock with GetContent so content isn't read for saving while the
                // container is being re-encrypted and closed.
                lock (_sync)
                {
                    var context = GetContext(note);

                    if (context == null || !context.ShowEncryptedText)
                        return;

                    // Escape handling is removed because no decrypted block stays open after this.
                    _control.Controller.ChromeWrapper.KeyDown -= KeyDownAction;

                    // The container's current text is re-encrypted before the container is
                    // removed; otherwise edits made while it was decrypted would be lost.
                    EncryptTextAgain(note, context);

                    // The container is replaced by the placeholder for the displayed index.
                    _control.Controller.ChromeWrapper.CloseEncryptedText(context.CurrentEncryptionContainer,
                                                                         SrcFromIndex(
                                                                             context.DisplayedEncryptionIndex));

                    _control.Controller.ChromeWrapper.ClearUndoRedoStack();

                    if (showEncrypted)
                        Init(note);
                    else
                        note.DecryptedRegion = null;
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        /// <summary>
        /// Encrypts the container's normalized text with the stored passphrase and hint; when
        /// normalization yields empty text, null is stored instead. The note is flagged only when
        /// the new ciphertext differs from the stored one.
        /// </summary>
        private void EncryptTextAgain(Note note, Note.DecryptedContext context)
        {
            var enDecTx = _control.Controller.ChromeWrapper.GetEncryptedText(context.CurrentEncryptionContainer);
            var enDecAsEnmlTx = NormalizeHtml(enDecTx);
            string encTx = null;
            if (!string.IsNullOrEmpty(enDecAsEnmlTx))
            {
                ApplicationController.Instance.Facade.EncryptionManager.Encrypt(ref encTx, enDecAsEnmlTx, context.CurrentPass,
                                                                                context.CurrentHint);
            }

            var cCont = note.FindCryptedContent(context.DisplayedEncryptionIndex);
            if (cCont.Crypted != encTx)
            {
                cCont.Crypted = encTx;
                note.NoteChanges |= NoteChanges.CryptedContentsChange;
            }
        }
                
        /// <summary>
        /// Hooked in DecryptText and unhooked in CloseEncryptedText; Escape re-encrypts and closes
        /// the shown block and clears the context.
        /// </summary>
        private void KeyDownAction(Key key, ModifierKeys modifiers)
        {
            if (key == Key.Escape)
                CloseEncryptedText(GetCurrentNote(), false);
        }

        private Note.DecryptedContext GetContext(Note note)
        {
            return note.DecryptedRegion;
        }

        /// <summary>
        /// Replaces the context with a fresh one that keeps only the current index; password, hint
        /// and container are not carried over.
        /// </summary>
        private void Init(Note note)
        {
            var con = GetContext(note);
            if (con == null)
                return;

            var ctx = new Note.DecryptedContext();
            ctx.CurrentEncryptionIndex = con.CurrentEncryptionIndex;
            note.DecryptedRegion = ctx;
        }

        /// <summary>
        /// Returns editor content for saving. When a decrypted block is shown, its edits are
        /// re-encrypted first and the encryptionDiv span is replaced by the placeholder img. If the
        /// div isn't found, the content is returned as is.
        /// </summary>
        public string GetContent(ChromeController editor, Note note)
        {
            lock (_sync)
            {
                var res = editor.GetContent();
                var context = GetContext(note);
                if (context == null || !context.ShowEncryptedText)
                    return res;

                EncryptTextAgain(note, context);

                // For '<p>x</p><div id="encryptionDiv">a<div>b</div></div>', Find returns the span
                // 8 to 51, from the div's opening '<' through the final '>'. The inner div
                // therefore falls inside the replaced part.
                var parser = new Parser(res);
                var p = parser.Find();
                if (p == null)
                    return res;

                return res.Substring(0, p.Beg) + string.Format(@"<img src=""{0}"">", SrcFromIndex(context.DisplayedEncryptionIndex)) +
                            res.Substring(p.End);
            }
        }

        /// <summary>
        /// Runs DecryptTextTask synchronously through the task processor. The task sets Result to
        /// the plaintext only when decryption succeeds, and to null when it throws.
        /// </summary>
        public string Decrypt(Note note, int encryptionIndex, string password)
        {
            var decryptTextTask = new DecryptTextTask(note, encryptionIndex, password);
            TaskProcessorController.Instance.PushTask(decryptTextTask);
            decryptTextTask.WaitOne();
            return (string)decryptTextTask.Result;
        }

        #endregion

        #region Parser

        /// <summary>
        /// Small scanner over editor HTML that recognizes only tags, attributes and quoted strings;
        /// it doesn't check that the markup is well formed.
        /// </summary>
        public class Parser
        {
            #region Init

            private readonly string _src;
            /// <summary>
            /// Read position in _src, advanced by every scanning method.
            /// </summary>
            private int _pos;

            public Parser(string src)
            {
                _src = src;
                _pos = 0;
            }

            #endregion

            /// <summary>
            /// Walks all tokens, counting the nesting of div elements only; other tags are skipped
            /// without changing the level. A div whose id is encryptionDiv records its start span
            /// and level. The closing div that brings the level back to that value records the end
            /// span, including its '&gt;'. Returns the union of both spans, or null if either was
            /// not found; a later encryptionDiv overwrites earlier spans.
            /// </summary>
            public Coor Find()
            {
                Coor coorBeg = null;
                Coor coorEnd = null;

                var nestingLevel = 0;
                // -100 can't equal a real nesting level, so no closing div matches until an
                // encryptionDiv has been seen.
                var encDivLevel = -100;

                while (true)
                {
                    var t = Scan();
                    if (t.Tag == Token.Tags.Eof)
                        break;

                    switch (t.Tag)
                    {
                        case Token.Tags.StartTag:
                            var tn = ScanIdentifier();
                            if (tn.Name != "div")
                                continue;

                            var ti = ScanAttributes("id");
                            if (ti != null && ti.Tag == Token.Tags.Attr && ((Token.Attr)ti).Value == "encryptionDiv")
                            {
                                // Spans the '<' and the tag name.
                                coorBeg = t.Coor | tn.Coor;
                                encDivLevel = nestingLevel;
                            }

                            ++nestingLevel;
                            break;
                        case Token.Tags.StartEndTag:
                            var ct = ScanIdentifier();
                            if (ct.Name == "div")
                            {
                                --nestingLevel;
                                if (encDivLevel == nestingLevel)
                                {
                                    coorEnd = ct.Coor;
                                    encDivLevel = -100;
                                    // The token after the name should be '>' and is added to the
                                    // end span.
                                    var t1 = Scan();
                                    if (t1.Tag == Token.Tags.EndTag)
                                        coorEnd |= t1.Coor;
                                }
                            }
                            break;
                    }
                }

                if (coorBeg == null || coorEnd == null)
                    return null;

                return coorBeg | coorEnd;
            }

            #region Sanning

            /// <summary>
            /// Skips whitespace and any text between tags. '&lt;' followed by '/' gives a
            /// two-character StartEndTag, any other '&lt;' gives a StartTag, and '&gt;' gives an
            /// EndTag.
            /// </summary>
            private Token Scan()
            {
                while (true)
                {
                    if (IsEos())
                        return Eos();

                    char c;
                    if (char.IsWhiteSpace(c = _src[_pos]))
                        ++_pos;
                    else
                    switch (c)
                    {
                        case '<':
                            if (_src[_pos + 1] != '/')
                                return Single(Token.Tags.StartTag);

                            return Single(Token.Tags.StartEndTag, 2);
                        case '>':
                            return Single(Token.Tags.EndTag);
                        default:
                            ++_pos;
                            break;
                    }
                }
            }

            /// <summary>
            /// Tokenizer inside a tag: a letter or underscore starts an identifier, '=' and '&gt;'
            /// are single tokens, a double quote starts a string, and other characters are skipped.
            /// Returns null at end of input.
            /// </summary>
            private Token ScanAttr()
            {
                while (true)
                {
                    if (IsEos())
                        return null;

                    char c;
                    if (char.IsWhiteSpace(c = _src[_pos]))
                        ++_pos;
                    else
                    if (char.IsLetter(c) || c == '_')
                        return ScanIdentifier();
                    else
                        switch (c)
                        {
                            case '>':
                                return Single(Token.Tags.EndTag);
                            case '=':
                                return Single(Token.Tags.Eq);
                            case '"':
                                return ScanString();
                            default:
                                ++_pos;
                                break;
                        }
                }
            }

            /// <summary>
            /// Creates a token covering len characters at the current position and moves past them.
            /// </summary>
            private Token.Single Single(Token.Tags tag, int len = 1)
            {
                var t = new Token.Single(new Coor(_src, _pos, _pos + len), tag);
                _pos += len;
                return t;
            }

            /// <summary>
            /// Consumes the current character whatever it is, then letters, digits and underscores.
            /// Called right after '&lt;' or '&lt;/', this yields the tag name, e.g. 'div'.
            /// </summary>
            private Token.Ident ScanIdentifier()
            {
                var beg = _pos;
                char c;
                do
                {
                    ++_pos;
                    if (_pos == _src.Length)
                        break;

                    c = _src[_pos];
                } while (char.IsLetterOrDigit(c) || c == '_');

                var name = _src.Substring(beg, _pos - beg);

                return new Token.Ident(new Coor(_src, beg, _pos), name);
            }

            /// <summary>
            /// Reads name=value pairs until one named attr is found; an unreadable pair, such as
            /// reaching '&gt;', ends the loop with null.
            /// </summary>
            private Token ScanAttributes(string attr)
            {
                Token t;
                do
                {
                    t = ScanAttribute();
                } while (t != null && t.Tag != Token.Tags.EndTag &&
                         (t.Tag != Token.Tags.Attr || ((Token.Attr)t).Name != attr));
                return t;
            }

            /// <summary>
            /// Expects an identifier, '=' and then a quoted string or bare identifier; any other
            /// sequence returns null. The Attr token gets an empty span at the current position,
            /// and Find never splices with it.
            /// </summary>
            private Token ScanAttribute()
            {
                Token t;
                if ((t = ScanAttr()).Tag != Token.Tags.Ident)
                    return null;

                string name = ((Token.Ident)t).Name;
                if ((t = ScanAttr()).Tag != Token.Tags.Eq)
                    return null;

                if ((t = ScanAttr()).Tag != Token.Tags.Str && t.Tag != Token.Tags.Ident)
                    return null;

                // id="encryptionDiv" and id=encryptionDiv give the same value.
                var value = t.Tag == Token.Tags.Str ? ((Token.Str)t).Value : ((Token.Ident)t).Name;
                return new Token.Attr(new Coor(_src, _pos, _pos), name, value);
            }

            private Token Eos()
            {
                return new Token.Single(new Coor(_src, _pos, _pos), Token.Tags.Eof);
            }

            private bool IsEos()
            {
                return _pos >= _src.Length;
            }

            /// <summary>
            /// Starts at the opening quote and stops after the closing one; for '"ab"' at 0, _pos
            /// ends at 4 and the value is Substring(1, 2), 'ab'.
            /// </summary>
            private Token.Str ScanString()
            {
                var beg = _pos;
                do
                {
                    ++_pos;
                } while (_pos != _src.Length && _src[_pos] != '"');

                ++_pos;
                return new Token.Str(new Coor(_src, beg, _pos - 1), _src.Substring(beg + 1, _pos - beg - 2));
            }

            #endregion
        }

        #endregion

        #region Token

        /// <summary>
        /// Each token carries a Tag and its source span; subclasses add the identifier name, the
        /// attribute name and value, or the string content.
        /// </summary>
        public class Token
        {
            public enum Tags
            {
                Eof,
                StartTag,
                StartEndTag,
                EndTag,
                Attr,
                Ident,
                Eq,
                Str
            }

            public readonly Coor Coor;
            public readonly Tags Tag;

            protected Token(Coor coor, Tags tag)
            {
                Coor = coor;
                Tag = tag;
            }

            public sealed class Single : Token
            {
                public Single(Coor coor, Tags tag)
                    : base(coor, tag)
                {
                }
            }

            public sealed class Ident : Token
            {
                public readonly string Name;

                public Ident(Coor coor, string name)
                    : base(coor, Tags.Ident)
                {
                    Name = name;
                }
            }

            public sealed class Attr : Token
            {
                public readonly string Name;
                public readonly string Value;

                public Attr(Coor coor, string name, string value)
                    : base(coor, Tags.Attr)
                {
                    Name = name;
                    Value = value;
                }
            }

            public sealed class Str : Token
            {
                public readonly string Value;

                public Str(Coor coor, string value)
                    : base(coor, Tags.Str)
                {
                    Value = value;
                }
            }
        }

        #endregion

        #region Coor

        /// <summary>
        /// Character span into the parsed string; Beg is inclusive, and for tags and identifiers
        /// End is exclusive.
        /// </summary>
        public class Coor
        {
            private readonly int beg;
            private readonly int end;
            private readonly string src;

            public Coor(string src, int beg, int end)
            {
                this.src = src;
                this.beg = beg;
                this.end = end;
            }

            public int Beg
            {
                get { return beg; }
            }

            public int End
            {
                get { return end; }
            }

            /// <summary>
            /// Union of two spans: smallest Beg and largest End, keeping a's string; (8, 9) | (9,
            /// 12) gives (8, 12).
            /// </summary>
            public static Coor operator |(Coor a, Coor b)
            {
                return new Coor(a.src,
                                a.beg < b.beg ? a.beg : b.beg,
                                a.end < b.end ? b.end : a.end
                    );
            }
        }

        #endregion
    }
}
