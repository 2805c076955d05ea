/*
 * Keeps a query panel in step with the shared QueryDefinition: it fills a filtered notebook combo,
 * shows the current query as text blocks, token fields and an any/all selector, and sends user
 * edits back through QueryDefinitionController. Each QueryDefinitionChanged event, or a binding
 * update on txbViewNotes, leads to a full rebuild. The rebuild passes this controller as the
 * IQueryDefinitionBuilder, whose AddText, AddToken and SetAnyOrAll append to the panel. Two flags
 * stop feedback loops: _externalChange marks combo selections driven by NotebookController, and
 * _internalChange marks any/all selections set during a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Entities;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
	public class QueryDefinitionPanelController : BaseController<QueryDefinitionPanel>, IQueryDefinitionBuilder
	{
		#region Private Fields

		/// <summary>
		/// Index from which rebuilds clear queryDefPanel children; panel children before it stay
		/// fixed.
		/// </summary>
		private readonly int _startIndex;
		private readonly Selector _AnyOrAll;
		private readonly string _allString;
		private readonly string _anyString;

		/// <summary>
		/// True only while SetAnyOrAll sets the selector, so _control_AnyOrAllChanged does not push
		/// the value back as a user edit.
		/// </summary>
		private bool _internalChange;
		/// <summary>
		/// Set when NotebookController changes the selected notebook. The next combo
		/// SelectionChanged then resets the query instead of only setting the notebook name, and
		/// clears the flag in its finally block.
		/// </summary>
		private bool _externalChange;

		/// <summary>
		/// Wraps the first notebook group's items so _notebooksSource_Filter can hide entries
		/// without changing the shared collection.
		/// </summary>
		private readonly CollectionViewSource _notebooksSource;

		#endregion

		#region Constructor And Destructor

	    public QueryDefinitionPanelController(QueryDefinitionPanel control) : base(control)
		{
            _notebooksSource = new CollectionViewSource();
            _notebooksSource.Filter += _notebooksSource_Filter;

			_control.ResetButtonClick += _control_ResetButtonClick;
			_control.SaveButtonClick += _control_SaveButtonClick;
			_control.RemoveTokenButtonClick += _control_RemoveTokenButtonClick;
			_control.AnyOrAllChanged += _control_AnyOrAllChanged;

			QueryDefinition.Instance.QueryDefinitionChanged += OnQueryDefinitionChanged;

			_allString = Resources.QueryAll;
			_anyString = Resources.QueryAny;
			_control.cmbAnyOrAll.Items.Add(_allString);
			_control.cmbAnyOrAll.Items.Add(_anyString);

			// Runs before the SelectionChanged handler is attached, so selecting the initial value
			// does not change the query.
			UpdateNotebooksList();
			AddHandler(_control.cmbNotebookList, Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cmbNotebookList_SelectionChanged));

			NotebookController.Instance.UpdatedNotebookSource += Instance_UpdatedNotebookSource;
			NotebookController.Instance.SelectedNotebookChanged += Instance_SelectedNotebookChanged;
            NotebookController.Instance.NotebookDeleted += Instance_NotebookDeleted;
            NotebookController.Instance.NotebookCreated += Instance_NotebookCreated;

			_AnyOrAll = control.cmbAnyOrAll;
			// Worked case: a panel built with 3 children gives 2, so the first rebuild removes the
			// child at index 2 and everything added later.
			_startIndex = control.queryDefPanel.Children.Count - 1;

		    _control.txbViewNotes.TargetUpdated += txbViewNotes_TargetUpdated;
		}

	    private void Instance_NotebookCreated(IEnumerable<Notebook> obj)
	    {
	        try
	        {
                // The filter shows the Uid 0 entry only above 3 items. Near that limit a new
                // notebook can change what it shows, so the view is refreshed at background
                // priority.
                if (NotebookController.Instance.Notebooks[0].Items.Count < 4)
                {
                    BeginInvoke(new Action(_notebooksSource.View.Refresh), DispatcherPriority.Background);
                }
	        }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
	    }

	    private void Instance_NotebookDeleted(IEnumerable<Notebook> obj)
	    {
	        try
	        {
                // Uses the count left after the deletion. For example, 6 items with 3 deleted
                // leaves 3, which is under 4, so the view is refreshed.
                if(obj != null && NotebookController.Instance.Notebooks[0].Items.Count - obj.Count() < 4)
                {
                    BeginInvoke(new Action(_notebooksSource.View.Refresh), DispatcherPriority.Background);
                }
	        }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
	    }

        private static void _notebooksSource_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                // Non-notebook items always pass. A notebook that is still importing never passes.
                // The Uid 0 entry passes only when there are no groups, or when the items minus
                // importing notebooks exceed 3. For example, 5 items with 2 importing gives 3, so
                // it is hidden.
                e.Accepted = !(e.Item is Notebook)
                             || (((Notebook) e.Item).Uid != 0
                                 || NotebookController.Instance.Notebooks.Count == 0
                                 || NotebookController.Instance.Notebooks[0].Items.Count - NotebookController.Instance.ImportingNotebooks.Count > 3)
                                && Notebook.FindNotebookByUid(NotebookController.Instance.ImportingNotebooks,((Notebook) e.Item).Uid) == null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

		#endregion

		#region Events

		private void cmbNotebookList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            try
            {
                if(!Facade.Connected) return;

                // Null when nothing is selected, or when NotebookController's selected notebook is
                // filtered out of the combo; either case clears the combo selection below.
                int? result = (_control.cmbNotebookList.SelectedItem == null ||
			                              (NotebookController.Instance.SelectedNotebook != null && 
                                           !_control.cmbNotebookList.Items.Contains(NotebookController.Instance.SelectedNotebook)))
			                                 ? (int?)null
			                                 : ((Notebook)_control.cmbNotebookList.SelectedItem).Uid;

                if (result != null)
                {
                    // Uid -1 stands for the trash. The trash is selected only if it is not already
                    // selected, so a repeated selection does not reset the query.
                    if (result == -1)
                    {
                        if (!QueryDefinition.Instance.TrashSelected)
                        {
                            QueryDefinitionController.Instance.SetTrashSelected();
                            QueryDefinition.Instance.SavedSearchName = string.Empty;
                        }
                    }
                    else
                    {
                        // Uid 0 maps to an empty notebook name. The query is touched only if the
                        // name differs or the trash was selected.
                        string notebookName = result == 0 ? string.Empty : ((Notebook)_control.cmbNotebookList.SelectedItem).Name;
                        if (QueryDefinition.Instance.NotebookName != notebookName || QueryDefinition.Instance.TrashSelected)
                        {
                            if (_externalChange && (!string.IsNullOrEmpty(QueryDefinition.Instance.NotebookName) || !QueryDefinition.Instance.TrashSelected)) // workaround reload notes two times
                            {
                                QueryDefinitionController.Instance.ResetAndSetNotebookName(notebookName, ReloadNotesPolicy.Reload);
                            }
                            else
                            {
                                QueryDefinitionController.Instance.SetNotebookName(notebookName);
                            }
                            QueryDefinition.Instance.SavedSearchName = string.Empty;
                        }
                    }
                }
                else
                {
                    _control.cmbNotebookList.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            finally
            {
                _externalChange = false;
            }
		}

		private void Instance_SelectedNotebookChanged(Notebook selectedNotebook)
		{
            try
            {
                // do not trigger cmbNotebookList_SelectionChanged two times
                _externalChange = true;
                // Keeps the old value: if setting the same value again raises no SelectionChanged,
                // the flag must be cleared here, or it would wrongly apply to a later user
                // selection.
                object value = _control.cmbNotebookList.SelectedValue;
                _control.cmbNotebookList.SelectedValue = selectedNotebook != null ? selectedNotebook.Uid : -1;
                if (object.Equals(value, _control.cmbNotebookList.SelectedValue))
                {
                    _externalChange = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		private void Instance_UpdatedNotebookSource()
		{
            try
            {
                if (_control != null && _control.cmbNotebookList != null)
                {
                    // Rebinds only when the combo has no source or no items; otherwise it only
                    // restores the selection from NotebookController, or -1 when the trash is
                    // selected.
                    if (_control.cmbNotebookList.ItemsSource == null || _control.cmbNotebookList.Items.Count == 0)
                    {
                        UpdateNotebooksList();
                    }
                    if (NotebookController.Instance.SelectedNotebook != null)
                    {
                        _control.cmbNotebookList.SelectedValue = NotebookController.Instance.SelectedNotebook.Uid;
                    }
                    else if (QueryDefinition.Instance.TrashSelected)
                    {
                        _control.cmbNotebookList.SelectedValue = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		private void UpdateNotebooksList()
		{
		    try
		    {
		        if (NotebookController.Instance.Notebooks.Count > 0)
		        {
		            // Only the first notebook group feeds the combo. With no groups, nothing is
		            // bound and no selection is set.
		            _notebooksSource.Source = NotebookController.Instance.Notebooks[0].Items;
		            _control.cmbNotebookList.ItemsSource = _notebooksSource.View;
		            if (NotebookController.Instance.SelectedNotebook != null)
		            {
		                _control.cmbNotebookList.SelectedValue = NotebookController.Instance.SelectedNotebook.Uid;
		            }
		            else if (QueryDefinition.Instance.TrashSelected)
		            {
		                _control.cmbNotebookList.SelectedValue = -1;
		            }
		        }
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		    }
		}

		private void txbViewNotes_TargetUpdated(object sender, DataTransferEventArgs e)
		{
            try
            {
                // A binding update on txbViewNotes rebuilds the panel in the same way as a query
                // change.
                QueryDefinitionChanged(QueryDefinition.Instance);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		private void OnQueryDefinitionChanged(QueryDefinition.ReasonOfChange reason)
		{
            try
            {
                // Trash is a flag bit, so it is tested with a mask. Saving is disabled for any
                // change that includes it.
                bool isTrash = (reason & QueryDefinition.ReasonOfChange.Trash) == QueryDefinition.ReasonOfChange.Trash;
                QueryDefinitionChanged(QueryDefinition.Instance);
                Invoke(new Action<bool>(EnableSaveButton), !isTrash);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		private void EnableSaveButton(bool isEnabled)
		{
            try
            {
                _control.buttonSave.IsEnabled = isEnabled;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		private void QueryDefinitionChanged(QueryDefinition query)
		{
            try
            {
                // Goes through Invoke so the panel rebuild runs via the controller's dispatcher
                // helper, whatever thread raised the event.
                Invoke(new Action<QueryDefinition>(OnQueryDefinitionChanged), query);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		#endregion

		#region Private Methods
		private void OnQueryDefinitionChanged(QueryDefinition query)
		{
            try
            {
                // Removes every child added by the previous rebuild, then replays a snapshot of
                // the tokens, so the panel always shows the whole current query and never appends
                // to an older one.
                int count = _control.queryDefPanel.Children.Count - _startIndex;
                if (count > 0)
                {
                    _control.queryDefPanel.Children.RemoveRange(_startIndex, count);
                }
                QueryTokensInterpreter.Traverse(query.GetTokensSnapshot(), this);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

	    private UIElement CreateTokenField(string text, QueryToken tag)
	    {
            // The Tag holds the token, so the remove handler can recover it. The mouse events go
            // to the panel's own grid handlers.
            TokenField tokenField = new TokenField(text);
            tokenField.VerticalAlignment = VerticalAlignment.Top;
            tokenField.Margin = new Thickness(0, 2, 0, 0);
            tokenField.MouseEnter += _control.Grid_MouseEnter;
            tokenField.MouseLeave += _control.Grid_MouseLeave;
            tokenField.MouseLeftButtonDown += _control.Grid_MouseLeftButtonDown;
            tokenField.MouseLeftButtonUp += _control.Grid_MouseLeftButtonUp;
		    tokenField.Tag = tag;
            return tokenField;
	    }

		private static void _control_ResetButtonClick()
		{
		    try
		    {
                // Clears the tag list selection before resetting the query, when a
                // TaglistController exists.
                var taglistController = ExistingControllers.Instance.GetController(typeof(TaglistController)) as TaglistController;
                if (taglistController != null)
                {
                    taglistController.Control.lstTags.SelectedItems.Clear();
                }
		        QueryDefinitionController.Instance.Reset();
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		    }
		}

		private static void _control_SaveButtonClick()
		{
		    try
		    {
                // Does nothing if no SavedSearchListController exists.
                var savedSearchListController = ExistingControllers.Instance.GetController(typeof(SavedSearchListController)) as SavedSearchListController;
                if (savedSearchListController != null)
                {
                    savedSearchListController.CreateSavedSearch();
                }
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		    }
		}

		private void _control_AnyOrAllChanged(bool any)
		{
            try
            {
                // Ignored during a rebuild. A real user change sets Any/All and clears the saved
                // search name, because the query no longer matches the saved search.
                if (!_internalChange)
                {
                    QueryDefinitionController.Instance.SetAny(any);
                    QueryDefinition.Instance.SavedSearchName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		private static void _control_RemoveTokenButtonClick(object obj)
		{
            try
            {
                // A direct cast, so a non-FrameworkElement throws and is logged. The element's Tag
                // must be the QueryToken set in CreateTokenField.
                var senderElement = (FrameworkElement)obj;
                if (senderElement != null)
                {
                    QueryDefinitionController.Instance.RemoveToken((QueryToken)senderElement.Tag);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		#endregion

		public void AddText(string text)
		{
            try
            {
                _control.queryDefPanel.Children.Add(new TextBlock {Text = text, Style = (System.Windows.Style)_control.queryDefPanel.Resources["StyleForText"]});
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

        public void AddToken(string text, QueryToken token)
		{
            try
            {
                // An empty or null label falls back to the token's own term.
                _control.queryDefPanel.Children.Add(CreateTokenField(string.IsNullOrEmpty(text) ? token.Term : text, token));
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}

		public void SetAnyOrAll(bool any)
		{
            try
            {
                // Re-adds the same selector instance on each rebuild; this relies on the previous
                // rebuild having removed it from the panel.
                _control.queryDefPanel.Children.Add(_AnyOrAll);
                var selectedString = (string)_AnyOrAll.SelectedItem;
                _internalChange = true;
                if (any && selectedString != _anyString)
                {
                    _AnyOrAll.SelectedItem = _anyString;
                }
                else if (!any && selectedString != _allString)
                {
                    _AnyOrAll.SelectedItem = _allString;
                }
                _internalChange = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
		}
	}
}
