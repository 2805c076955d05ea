/*
 * Binds a NoteTagsView to the Note in its DataContext and keeps that note's tag list in step with
 * the shared tag collection held by TagController. User edits arrive through the view's TagAction
 * event and change either a saved tag's set of note uids or the note's own Tags list. Outside
 * changes arrive through TagUpdated and InvokeChangedTagCollection and are applied on the
 * control's dispatcher. A tag with Uid 0 stands for the empty new-tag input box, and AddNewTagBox
 * allows at most one. The _addNewTag flag carries an "open another box" request from an Adding
 * action to the next ChangedTagCollection run, which always clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;

namespace Evernote.UI.UIControllers
{
    public class NoteTagsViewController : BaseController<NoteTagsView>
    {
        /// <summary>
        /// Static, so every controller instance shares this one lock for edits to note tag lists.
        /// </summary>
        private static readonly object _sync = new object();
        /// <summary>
        /// Set when a TagAction of Adding arrives, and reset in ChangedTagCollection's finally
        /// block.
        /// </summary>
        private bool _addNewTag;

        public NoteTagsViewController(NoteTagsView control) : base(control)
        {
            // Dispose removes the TagUpdated and TagAction subscriptions made here.
            TagController.Instance.TagUpdated += Instance_TagUpdated;
            control.TagAction += control_TagAction;
            AddHandler(control.lstTags, UIElement.PreviewMouseLeftButtonDownEvent,
                       new MouseButtonEventHandler(lstTags_PreviewMouseLeftButtonDown));
            AddHandler(_control, UIElement.GotFocusEvent, new RoutedEventHandler(_control_GotFocus));
        }

        public Core.Helpers.IListHelper<Tag> Tags
        {
            get { return TagController.Instance.Tags; }
        }

        public Note CurrentNote
        {
            get
            {
                // GetDataContext is passed through Invoke with no arguments, and the result is
                // null when the control is null or its DataContext is not a Note.
                return Invoke(new GetDataContextEventHandler<Note>(GetDataContext), new object[0]) as Note;
            }
        }

        public override void Dispose()
        {
            // Handlers are only unsubscribed when a control is still attached.
            if (_control != null)
            {
                _control.TagAction -= control_TagAction;
                TagController.Instance.TagUpdated -= Instance_TagUpdated;
            }
            base.Dispose();
        }

        private void Instance_TagUpdated(IDictionary<Tag, string> dict)
        {
            try
            {
                // Nothing to do when the dictionary is empty or no note is bound.
                if (dict == null || dict.Count <= 0 || CurrentNote == null) return;

                // Relies on Keys and Values enumerating in the same order, so tags[i] pairs with
                // tagsName[i].
                var keys = dict.Keys.ToArray();
                var values = dict.Values.ToArray();
                Action<Tag[], string[]> action = RefreshNotesTagsByAffectedTags;
                Invoke(action, keys, values);
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        /// <summary>
        /// Collects the note uids of every tag whose current name differs from its paired string,
        /// then re-sorts the current note's Tags on the dispatcher if that note is among them.
        /// Example: tag "work" paired with "job", with Notes {5, 7}, and a current note with Uid 7
        /// schedules a sort. A tag paired with its own name is skipped.
        /// </summary>
        private void RefreshNotesTagsByAffectedTags(Tag[] tags, string[] tagsName)
        {
            try
            {
                var hashsetNotes = new HashSet<int>();
                int i = 0;
                foreach (var tag in tags)
                {
                    if (tag.Notes != null && tag.Name != tagsName[i])
                    {
                        foreach (var note in tag.Notes)
                        {
                            hashsetNotes.Add(note);
                        }
                    }
                    // Advances even for skipped tags so the index stays aligned with tagsName.
                    i++;
                }
                if (hashsetNotes.Contains(CurrentNote.Uid))
                {
                    Core.Helpers.SafelyInvoker.BeginInvoke(_control.Dispatcher, new Action(CurrentNote.Tags.Sort));
                }
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        private void control_TagAction(Tag tag, TagAction tagAction, string name)
        {
            try
            {
                if (CurrentNote != null && tag != null)
                {
                    // An empty name is handled like Remove, so clearing a tag box's text drops
                    // that tag.
                    if (tagAction == TagAction.Remove || string.IsNullOrEmpty(name))
                    {
                        // Saved tags (Uid not 0) lose this note's uid from their shared Notes set.
                        // A placeholder, or a tag missing from Tags, is removed from the note's
                        // list instead.
                        var tagToRemove = (tag.Uid != 0
                                            ? Tag.FindTagByUid(Tags, (tag.Uid))
                                            : null);

                        if (tagToRemove != null)
                        {
                            tagToRemove.Notes.Remove(CurrentNote.Uid);
                        }
                        else
                        {
                            lock(_sync)
                            {
                                CurrentNote.Tags.Remove(tag);
                            }
                        }

                        // Return after a non-Remove action opens another box when a name was
                        // typed. Otherwise focus moves to the focused note's editor.
                        // GetValueOrDefault(true) treats an unknown ink state as ink, so no focus
                        // happens then.
                        if (tagAction != TagAction.Remove && Keyboard.IsKeyDown(Key.Return))
                        {
                            if (!String.IsNullOrEmpty(name))
                                AddNewTagBox();
                            else
                            {
                                var controller = NoteViewController.GetFocusedNoteController();
                                if (controller != null && controller.CurrentNote != null && !controller.IsInkNote.GetValueOrDefault(true))
                                    controller.CurrentNoteEditor.Focus();
                            }
                        }
                    }
                    else
                    {
                        // Remembered so the later ChangedTagCollection run opens a fresh box.
                        _addNewTag = (tagAction == TagAction.Adding);
                        lock(_sync)
                        {
                            // An existing tag with this name is reused, otherwise a new Tag object
                            // is made.
                            tag = Tag.FindTagByName(Tags, name) ?? new Tag();
                            if (tag.Uid > 0)
                            {
                                // The Contains check keeps the note uid from being added twice.
                                if (!tag.Notes.Contains(CurrentNote.Uid))
                                    tag.Notes.Add(CurrentNote.Uid);
                            }
                            else if (TagController.Instance.ValidationAmountTags(_control))
                            {
                                // A new tag is only built when ValidationAmountTags passes.
                                // EndEdit sits in finally so it runs even if a setter throws.
                                // Changes is reset to None after the edits, and the tag is then
                                // added to the SubTags of the first entry in Tags.
                                try
                                {
                                    tag.BeginEdit();
                                    tag.Name = name;
                                    tag.Notes.Add(CurrentNote.Uid);
                                    tag.Changes = TagChanges.None;
                                }
                                finally
                                {
                                    tag.EndEdit();
                                }
                                ((IList<Tag>)Tags)[0].SubTags.Add(tag);
                            }
                            else
                            {
                                // Validation failed, so the tag is dropped from the note.
                                // Re-entering the same lock on this thread is allowed because C#
                                // locks are reentrant.
                                lock(_sync)
                                {
                                    CurrentNote.Tags.Remove(tag);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        private void _control_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only Tab-driven focus is handled. With fewer than 99 tags a new box opens.
                // Otherwise focus passes on, backward when Shift is held.
                if (Keyboard.IsKeyDown(Key.Tab))
                {
                    if (CurrentNote != null && CurrentNote.Tags != null && CurrentNote.Tags.Count < 99)
                        AddNewTagBox();
                    else
                    {
                        FocusNavigationDirection? focus =
                            ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) ? FocusNavigationDirection.Previous :
                                FocusNavigationDirection.Next;

                        if (focus != null)
                        {
                            var uiElement = e.OriginalSource as UIElement;
                            if (uiElement != null)
                                uiElement.MoveFocus(new TraversalRequest(focus.Value));
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        void lstTags_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicks whose source is a Rectangle do not open a new box.
                if (!(e.OriginalSource is System.Windows.Shapes.Rectangle))
                    AddNewTagBox();
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        public void InvokeChangedTagCollection(IDictionary<Tag, NoteTagChange> noteTagsChange)
        {
            try
            {
                // Posted to the control's dispatcher so ChangedTagCollection runs on the UI thread
                // whatever the caller's thread.
                this._control.Dispatcher.BeginInvoke(new Action<IDictionary<Tag, NoteTagChange>>(ChangedTagCollection), noteTagsChange);
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        /// <summary>
        /// An entry marked Remove deletes the note's tag with the same Uid. Entries marked Nochange
        /// are gathered in a HashSet, so the same Tag object is appended only once. Other change
        /// values leave the list as it is.
        /// </summary>
        private void ChangedTagCollection(IDictionary<Tag, NoteTagChange> tags)
        {
            try
            {
                if (CurrentNote != null)
                {
                    var hashset = new HashSet<Tag>();
                    foreach (var item in tags)
                    {
                        if (item.Value != NoteTagChange.Nochange)
                        {
                            var tagUid = item.Key.Uid;
                            var tag = CurrentNote.Tags.FirstOrDefault(t => t.Uid == tagUid);
                            if (tag != null && item.Value == NoteTagChange.Remove)
                            {
                                var indexTag = CurrentNote.Tags.IndexOf(tag);
                                if (indexTag > -1)
                                {
                                    lock(_sync)
                                    {
                                        CurrentNote.Tags.RemoveAt(indexTag);
                                    }
                                }
                            }
                        }
                        else
                        {
                            lock(_sync)
                            {
                                hashset.Add(item.Key);
                            }
                        }
                    }
                    CurrentNote.Tags.AddRange(hashset);
                    // Clears only the AD_Flags bits and keeps any other change flags.
                    CurrentNote.NoteChanges &= ~NoteChanges.AD_Flags;

                    if (_addNewTag)
                        AddNewTagBox();
                }
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
            finally
            {
                // Reset even after an exception, so a stale request cannot open a box on a later
                // run.
                _addNewTag = false;
            }
        }

        public void AddNewTagBox()
        {
            try
            {
                // Allows at most one placeholder and at most 99 entries counting it. Example: with
                // 98 tags a placeholder is added, making 99, and the next call sees 99 and adds
                // nothing.
                if (CurrentNote != null && CurrentNote.Tags != null && CurrentNote.Tags.Count < 99 && Tag.FindTagByUid(CurrentNote.Tags, 0) == null)
                {
                    lock(_sync)
                    {
                        CurrentNote.Tags.Add(new Tag { Uid = 0 });
                    }
                    CurrentNote.NoteChanges &= ~NoteChanges.AD_Flags;
                }
            }
            catch (Exception exp)
            {
                Evernote.Common.Logging.Logger.Instance.Error(exp);
            }
        }

        private delegate T GetDataContextEventHandler<T>();

        private Note GetDataContext()
        {
            // Returns null when no control is attached or its DataContext is not a Note.
            return this._control != null ? this._control.DataContext as Note : null;
        }
    }
}
