/*
 * Runs a spell-check dialog that steps through a note's misspellings one word at a time.
 * SetMisspelledWord receives a word, makes sure the dialog is shown, fetches cross-language
 * suggestions and puts them in the list on the dialog's thread. Change, Ignore, Ignore All and Add
 * each record a DialogResult and queue a low-priority lazy task that runs the document spell check
 * again on the note view. When that task returns anything other than 1, the dialog closes and a
 * completion message box opens. The static CurrentController holds the live instance from
 * construction until the window closes.
 */
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evernote.UI.UIControllers
{
  public class CheckSpellingDialogController : CloseOnNoteDeletedController<CheckSpellingDialog>
  {

#region "properties"

		/// <summary>
		/// The constructor sets this and control_Closed sets it to null, so a null value means no
		/// dialog is open.
		/// </summary>
		public static CheckSpellingDialogController CurrentController
		{
			get { return _currentController; }
			protected set
			{
				if (value == null)
					_currentController = null;
				else
					_currentController=value;      
				
			}
		}

    /// <summary>
    /// SetMisspelledWord resets this to Cancel for each new word; the buttons then set Replace or
    /// Ignore.
    /// </summary>
    public CheckSpellingDialogResult DialogResult { get; protected set; }
    /// <summary>
    /// Holds the txtCheckWord text after Change; SetMisspelledWord and Ignore All reset it to null.
    /// </summary>
    public string WordToReplace { get; protected set; }

    public NoteViewController NoteView
    {
      get { return _noteView; }
      protected set { _noteView = value; }
    }
    /// <summary>
    /// Ignore All adds the current word here; the set starts empty in the constructor and holds
    /// each word once.
    /// </summary>
    public HashSet<string> IgnoreList
    {
      get { return _ignoreList; }
      protected set { _ignoreList = value; }
    }
    public string CurrentMisspelledWord
    {
      get
      {
        return currentMisspelledWord;
      }
      protected set
      {
        currentMisspelledWord = value;
      }
    }
#endregion

#region Constructor

		public CheckSpellingDialogController(CheckSpellingDialog control) : base(control)
    {
      // The note view is taken once, from whichever note has focus when the dialog is built, and
      // every later spell-check pass runs against it.
      NoteView = NoteViewController.GetFocusedNoteController();
      AddClickHandler(control.btnCancel,  btnCancel_Click);
      AddClickHandler(control.btnChange,  btnChange_Click);
      AddClickHandler(control.btnIgnoreAll,  btnIgnoreAll_Click);
      AddClickHandler(control.btnIgnore,  btnIgnore_Click);
      AddClickHandler(control.btnAdd, btnAdd_Click);
      AddHandler(control.txtCheckWord, TextBox.TextChangedEvent, OnTextChanged);
      control.Closed += control_Closed;
      control.lbSuggestions.MouseDoubleClick += lbSuggestions_MouseDoubleClick;
      _ignoreList = new HashSet<string>();
      CurrentController = this;
    }

    /// <summary>
    /// Change stays enabled only while the replacement box holds at least one character.
    /// </summary>
    private void OnTextChanged(object sender, RoutedEventArgs e)
    {
      _control.btnChange.IsEnabled = _control.txtCheckWord.Text.Length>0;
    }

    #endregion
    /// <summary>
    /// Unhooks the Closed and double-click handlers added in the constructor and drops the
    /// suggestion list before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
      _control.Closed-=control_Closed;
      _control.lbSuggestions.MouseDoubleClick -= lbSuggestions_MouseDoubleClick;
      _control.lbSuggestions.ItemsSource=null;
      base.Dispose();
    }

    void lbSuggestions_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Only a double-click whose original source is a TextBlock acts as Change; a double-click on
      // any other element does nothing.
      if (e.OriginalSource is TextBlock)
      {
        btnChange_Click(sender,e);
      }
    }

    /// <summary>
    /// Closing the window clears CurrentController and gives keyboard focus back to the note
    /// editor.
    /// </summary>
    void control_Closed(object sender, EventArgs e)
    {
      try
      {
        CurrentController=null;
        if (_noteView != null)
        {
          NoteView.CurrentNoteEditor.Focus();
        }
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
      
    }
    
    #region event handlers
    /// <summary>
    /// Removes the marker, adds the word to the spell-check dictionary, then moves on to the next
    /// misspelling.
    /// </summary>
    void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        RemoveMisspelling();
        SpellCheckController.Instance.Add(CurrentMisspelledWord);

        DialogResult = CheckSpellingDialogResult.Ignore;
        StartSpellCheckTask();
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }
    void btnIgnore_Click(object sender, RoutedEventArgs e)
    {
      RemoveMisspelling();
      DialogResult = CheckSpellingDialogResult.Ignore;
      StartSpellCheckTask();
    }
    void btnIgnoreAll_Click(object sender, RoutedEventArgs e)
    {
      RemoveMisspelling();      
      WordToReplace = null;
      IgnoreList.Add(CurrentMisspelledWord);
      DialogResult = CheckSpellingDialogResult.Ignore;
      StartSpellCheckTask();
    }
    /// <summary>
    /// Outside the ink editor, the selected misspelling is overwritten; in the ink editor, only the
    /// result is recorded before the next pass.
    /// </summary>
    void btnChange_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        WordToReplace = _control.txtCheckWord.Text;
        DialogResult = CheckSpellingDialogResult.Replace;
        if (!NoteView.CurrentNoteEditor.IsInkEditor)
        {
          ChromeController controller = NoteView.CurrentNoteEditor as ChromeController;
          string selectedText = controller.ChromeWrapper.GetSelectedText();
          if (!String.IsNullOrEmpty(selectedText))
          {
            // Keeps the whitespace around the selection: " teh " trims to "teh", becomes " {0} ",
            // and formatting with "the" inserts " the ".
            selectedText=selectedText.Replace(selectedText.Trim(), "{0}");
            controller.ExecuteCommand(EditorCommands.InsertText, string.Format(selectedText, WordToReplace));
          }
          
        }
        StartSpellCheckTask();
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }

    /// <summary>
    /// Only the non-ink editor has a misspelling marker to clear.
    /// </summary>
    private void RemoveMisspelling()
    {
      if (!NoteView.CurrentNoteEditor.IsInkEditor)
      {
        ChromeController editorController = NoteView.CurrentNoteEditor as ChromeController;
        editorController.ChromeWrapper.RemoveMisspelledMarker();
      }
    }

    /// <summary>
    /// Cancel closes the dialog without queuing another spell-check pass.
    /// </summary>
    void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DialogResult = CheckSpellingDialogResult.Cancel;
        _control.Close();
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }
#endregion

    /// <summary>
    /// Wraps StartSpellCheck in a LazyTask with NoteView as its argument, so the next misspelling
    /// is looked for later at low priority, not inside the button click.
    /// </summary>
    public void StartSpellCheckTask()
    {
      RetAction<int, NoteViewController> task = new RetAction<int, NoteViewController>(StartSpellCheck);
      LazyTask lazyTask = new LazyTask(task, NoteView);
      lazyTask.ExecuteCompleted += task_ExecuteCompleted;
      lazyTask.Priority = TaskPrioirty.LOW;
      TaskProcessorController.Instance.PushTask(lazyTask);
    }


    void task_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
    {
      try
      {
        int res = (int)arg2.Result;
        // A result of 1 leaves the dialog open. StartSpellCheck also returns 1 when it throws, so
        // an error does not show the completion message.
        if (res != 1) // if command not doing anyting
        {
          Action spellCheckCompleted = CheckSpellingCompleted;
          // The close and the message box are queued through BeginInvoke, not run inside the
          // completion callback.
          this.BeginInvoke(spellCheckCompleted);
        }
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }

    private void CheckSpellingCompleted()
    {
      try
      {
        if (_control != null && _control.Owner != null)
        {
          // The owner is read before closing because the completion message box is parented to it.
          Window parent = _control.Owner;
          if (_control != null)
          {
            Action CloseDialog = _control.Close;
            this.Invoke(CloseDialog);
          }
          

          MessageBoxController messageBoxController = MessageBoxController.CheckSpellingCompletedMessageBox(parent);
          Note currentNote = NoteView.CurrentNote;
          if (currentNote != null)
            messageBoxController.NoteId = currentNote.Uid;
          messageBoxController.ShowDialog();
        }
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }

    }

    private int StartSpellCheck(NoteViewController noteViewController)
    {
      try
      {
        // The editor gets focus first so the document check works on the note being edited.
        noteViewController.CurrentNoteEditor.Focus();       
        return AppCommands.Instance.CheckDocumentSpelling(noteViewController);
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
      return 1;
    }

    /// <summary>
    /// Does nothing once the controller is disposed, because a queued Show can run after the dialog
    /// has gone.
    /// </summary>
    void Show()
    {
      try
      {
        if (!Disposed)
        {
          _control.ShowCustomDialog();
        }
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }

    /// <summary>
    /// Resets the per-word state and fetches suggestions on the calling thread, then sets the
    /// controls synchronously through Invoke.
    /// </summary>
    public void SetMisspelledWord(string word)
    {
      EnsureDialogVisible();

      CurrentMisspelledWord = word;
      DialogResult = CheckSpellingDialogResult.Cancel;
      WordToReplace = null;
      List<string> result = SpellCheckController.Instance.CrossLanguageSuggest(word);
      Action<string, List<string>> action = SetMisspelledWordAndSuggestionsInternal;

      this.Invoke(action, word, result);
    }

    /// <summary>
    /// Show is only queued with BeginInvoke, so the dialog may become visible after the word and
    /// suggestions are set.
    /// </summary>
    private void EnsureDialogVisible()
    {
      try
      {
        if (_control.Visibility != Visibility.Visible)
        {
          Action initDialog = Show;
          BeginInvoke(initDialog);
        }
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }
    private void SetMisspelledWordAndSuggestionsInternal(string word, List<string> suggestions)
    {
      try
      {
        _control.txtCurrentWord.Text = word;
        _control.lbSuggestions.ItemsSource=suggestions;
        // A non-empty list selects its first entry. An empty or null list clears the replacement
        // box, which disables Change.
        if (suggestions != null && suggestions.Count > 0)
        {
          _control.lbSuggestions.SelectedIndex = 0;
        }
        else
        {
          _control.lbSuggestions.SelectedIndex = -1;
          _control.txtCheckWord.Text = string.Empty;
        }
        // This is set directly because setting the box to a value it already holds may not raise
        // TextChanged.
        _control.btnChange.IsEnabled = _control.txtCheckWord.Text.Length > 0;
        _control.lbSuggestions.Items.Refresh();
        if (!_control.IsActive)
        {
          _control.Activate();
        }
      }
      catch (Exception ex)
      {
        Evernote.Common.Logging.Logger.Instance.Error(ex);
      }
    }

    /// <summary>
    /// Owner is set only when a parent is given. Without an owner, CheckSpellingCompleted neither
    /// closes the dialog nor shows the message.
    /// </summary>
    public static CheckSpellingDialogController CreateDialog(Window parent)
    {
      CheckSpellingDialog dialog = new CheckSpellingDialog();
      if (parent != null)
      {
        dialog.Owner=parent;
        
      }
      return dialog.Controller;
    }

    private NoteViewController _noteView=null;
    private HashSet<string> _ignoreList = null;
    static CheckSpellingDialogController _currentController;
    private string currentMisspelledWord;

	}
}
