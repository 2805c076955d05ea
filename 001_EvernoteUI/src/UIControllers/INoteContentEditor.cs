using System;
using Evernote.Core.Entities;
using System.Windows;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Contract shared by every note editor that hosts a note's content.
    /// </summary>
    public interface INoteContentEditor
    {
        /// <summary>
        /// Set to false once the note has been saved, so later checks can tell whether edits
        /// remain.
        /// </summary>
        bool HasChanges
        {
            get;
            set;
        }

        /// <summary>
        /// Raised once content passed to SetContent has finished loading.
        /// </summary>
        event Action DataLoaded;

        void SetContent(Note note);

        Note CurrentNote
        {
            get;
        }

        /// <summary>
        /// The object passed here is the one the editor locks on while touching shared state.
        /// </summary>
        void SetLockObject(object sync);

        /// <summary>
        /// This overload takes no terms; forward null means the view does not scroll to a hit.
        /// </summary>
        bool HighlightSearch(bool clearPrevious, bool? forward);

        /// <summary>
        /// Highlight search results on the page.
        /// </summary>
        /// <param name="terms">The search highlight terms.</param>
        /// <param name="clearPrevious">Should clear previous highlights already on the page</param>
        /// <param name="forward">if true, scroll to the next hit or top if none</param>
        /// <returns>True if success</returns>
        bool HighlightSearch(string[] terms, bool clearPrevious, bool? forward);

        void Clear();

        string GetContent();

        /// <summary>
        /// Runs a predefined editor command; args may carry a command specific value.
        /// </summary>
        object ExecuteCommand(EditorCommands command, string args);

        /// <summary>
        /// The same as the command enum overload, but with the command given by name.
        /// </summary>
        object ExecuteCommand(string command, string args);

        void Focus();

        bool IsFocused
        {
            get;
        }


        /// <summary>
        /// Tag object of editor. There must be instanse of some IUIController wrapper.
        /// </summary>
        Evernote.UI.Controllers.IBrowserWrapper Tag { get; }


        /// <summary>
        /// returns true if used INoteContentEditor in. In such case there are some different logic in some other controllers.
        /// </summary>
        bool IsInkEditor { get; }

        /// <summary>
        /// returns true if Editor is also a NoteEditor
        /// </summary>
        bool IsNoteEditor { get; }

        void SetVisibility(bool isVisible);

        string GetSelectedText();

        string GetSelectedNodeTag();

        string GetLinkContent();

        bool IsContentEditable
        {
            get; set;
        }

        /// <summary>
        /// Once this has been called, the editor should not be used again.
        /// </summary>
        void Dispose();

        void SaveNote();

        bool ShowEncryptionText{ get; }

        bool CanUndo();

        bool CanRedo();

        /// <summary>
        /// Reports whether the given clipboard data can be pasted into this editor.
        /// </summary>
        bool SupportPaste(IDataObject dataObject);

        /// <summary>
        /// Records whether the browser held focus before it was lost.
        /// </summary>
        bool IsPreviousFocusedChrome { get; set; }

        Rect GetBounds();

        void ScrollContents(int dx, int dy);

        /// <summary>
        /// Sends a raw window message to the editor window and returns the result of that message.
        /// </summary>
        IntPtr SendMessage(uint message, IntPtr wParam, IntPtr lParam);

        #region resize

        /// <summary>
        /// This is a work around for an odd phenomenon.  Under certain circumstances, resizing the page
        /// will cause it to be scrollable in the horizontal direction.  The default content width should
        /// equal the size of the page (if it's read only.)
        /// </summary>
        double EditorWidth
        {
            // Keeping the width equal to the page width stops horizontal scrolling when the page
            // is resized.
            get;
            set;
        }

        #endregion
    }
}
