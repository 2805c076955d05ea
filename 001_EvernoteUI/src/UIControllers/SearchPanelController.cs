/*
 * Drives the search box. Typing restarts a 300 ms timer, and when it fires the trimmed text goes
 * to QueryDefinitionController as search terms. In the other direction, query changes with the
 * SearchNext or SearchPrev bits write the query's terms back into the box. _internalChange skips
 * the one query change caused by the box's own search, and _isFireQueryChanged stops text written
 * by code from restarting the timer. The Next and Previous buttons show only when notes are loaded
 * and the box has text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;

namespace Evernote.UI.UIControllers
{
	public class SearchPanelController : BaseController<Search>
	{
		#region Private Fields

		/// <summary>
		/// Set just before a timer-driven search. The next OnQueryDefinitionChanged call clears it
		/// and returns.
		/// </summary>
		private bool _internalChange;
	    private bool _isFireQueryChanged;
	    /// <summary>
	    /// 300 ms debounce; its Elapsed handler runs off the UI thread, hence the Invoke there.
	    /// </summary>
	    private readonly System.Timers.Timer _textEnterInterval;

	    #endregion

		#region Constructor And Destructor

	    public SearchPanelController(Search control) : base(control)
		{
			control.txtSearchQuery.TextChanged += txtSearchQuery_TextChanged;
            _control.txtSearchQuery.PreviewDrop += txtSearchQuery_PreviewDrop;
			control.btnNext.Click += btnNext_Click;
			control.btnPrev.Click += btnPrev_Click;
			control.btnSearch.Click += btnSearch_Click;
		    control.btnClear.Click += btnClear_Click;
			QueryDefinition.Instance.QueryDefinitionChanged += OnQueryDefinitionChanged;
            _textEnterInterval = new System.Timers.Timer(300) {  };
            _textEnterInterval.Elapsed += _textEnterInterval_Elapsed;
			// Runs once with SearchNext so the box starts with the query's current terms.
			OnQueryDefinitionChanged(QueryDefinition.ReasonOfChange.SearchNext);
            NoteController.Instance.NoteListLoadFinished += Instance_NoteListLoadFinished;
		}

		#endregion

		#region Events

	    private void btnClear_Click(object sender, RoutedEventArgs e)
	    {
	        try
	        {
	            _control.txtSearchQuery.Text = null;
	            Search(true);
	        }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
	    }

	    private void btnSearch_Click(object sender, RoutedEventArgs e)
	    {
	        try
	        {
	            Search(true);
	        }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
	    }

        private void txtSearchQuery_PreviewDrop(object sender, DragEventArgs e)
        {
            _control.txtSearchQuery.Focus();
        }

	    private void _textEnterInterval_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
	    {
	        try
	        {
	            // Disabled first so the timer fires once per pause in typing rather than every 300
	            // ms.
	            _textEnterInterval.Enabled = false;
                _internalChange = true;
	            Invoke(new Action<bool>(Search), true);
	        }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
	    }

		#endregion

        #region Events

        private void Instance_NoteListLoadFinished(NoteSource source, NoteSource arg2, int[] arg3, ReasonOfNoteLoad arg4)
        {
            try
            {
                // Uses the count of the newly loaded source to decide whether the navigation
                // buttons show.
                Invoke(new Action<int>(InternalSetButtonsVisibility), source.Count);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void InternalSetButtonsVisibility(int notesCount)
        {
            try
            {
                // Returns early once the controller is disposed, because note-load events can
                // still arrive after that.
                if (Disposed) return;
                // Both conditions are needed: no loaded notes or an empty box hides both buttons.
                bool val = notesCount > 0 && !string.IsNullOrEmpty(_control.txtSearchQuery.Text);
                _control.btnNext.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
                _control.btnPrev.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

		#endregion

	    #region Private Methods

		private void btnPrev_Click(object sender, RoutedEventArgs e)
		{
			FindPrevious();
		}

		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
            FindNext();
		}

		/// <summary>
		/// Текст в строке поиска изменился
		/// </summary>
		private void txtSearchQuery_TextChanged(object sender, TextChangedEventArgs e)
		{
            try
            {
                // не реагировать на изменение текста в строке поиска
                // после нажатия на кнопку "Find next", "Find previous"
                if (Regex.IsMatch(_control.txtSearchQuery.Text, @"^[^\p{Cc}\p{Zl}\p{Zp}]{0,1024}$") && !_isFireQueryChanged)
                {
                    // Turning the timer off and on restarts its interval. Keys typed 100 ms apart
                    // keep pushing the search back until 300 ms after the last one.
                    _textEnterInterval.Enabled = false;
                    _textEnterInterval.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		void OnQueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
		{
			if (_internalChange)
			{
                _internalChange = false;
				return;
			}
			if ((reason & QueryDefinition.ReasonOfChange.SearchNext) == QueryDefinition.ReasonOfChange.SearchNext ||
				(reason & QueryDefinition.ReasonOfChange.SearchPrev) == QueryDefinition.ReasonOfChange.SearchPrev)
			{
				// Joins the terms with spaces and trims the result, so terms "a" and "-b" give "a
				// -b".
				string text = string.Empty;
				foreach (string term in QueryDefinition.Instance.SearchTermsWithNegation)
				{
					text += term;
					text += " ";
				}
				text = text.Trim();
				// Collapses runs of whitespace before comparing, so a box holding "a  -b" is not
				// overwritten by "a -b".
				string newText = Regex.Replace(_control.txtSearchQuery.Text, @"\s{2,}", " ");
				if (string.IsNullOrEmpty(_control.txtSearchQuery.Text) || newText.Trim() != text)
				{
				    try
				    {
				        _isFireQueryChanged = true;
				        _control.txtSearchQuery.Text = text;
				    }
				    finally
				    {
				        _isFireQueryChanged = false;
				    }
				}
                // When the query has no terms, the box is cleared to null and the timer is not
                // restarted.
                if (string.IsNullOrEmpty(text))
                {
                    try
                    {
                        _isFireQueryChanged = true;
                        _control.txtSearchQuery.Text = null;
                    }
                    finally
                    {
                        _isFireQueryChanged = false;
                    }
                }
			}
		}

		#endregion

		#region Public Methods

	    public void FindNext()
	    {
            try
            {
                Find(true);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
	    }

	    public void FindPrevious()
	    {
            try
            {
                Find(false);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
	    }

	    #endregion

        #region Private Methods

        private void Find(bool direction)
	    {
	        // With an empty box there is nothing to find, so focus moves to the box instead.
	        // direction true means next.
	        if (string.IsNullOrEmpty(_control.txtSearchQuery.Text))
	        {
	            _control.txtSearchQuery.Focus();
	            return;
	        }
	        AppCommands.Instance.FindNextPrev(direction);
	    }

        private void Search(bool forward)
        {
            try
            {
                InternalSetButtonsVisibility(NoteController.Instance.CurrentNoteSource.Count);
                // Only trailing spaces are trimmed; leading spaces and other whitespace go to the
                // controller as typed.
                var text = _control.txtSearchQuery.Text.TrimEnd(new []{' '});
                QueryDefinitionController.Instance.AddTermsFromSearchFiled(text, forward);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

	    #endregion

	}
}
