using System;
using System.Collections.Generic;
using System.Linq;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.Managers;
using Evernote.UI.Entities;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Singleton that applies the search box, the search-explanation panel, saved searches and
	/// the notebook and trash selection to the current QueryDefinition, and has the notes of the
	/// changed query loaded.
	/// </summary>
	public class QueryDefinitionController
	{
		private static QueryDefinitionController _instance;
		private static readonly object _instanceSync = new object();

		public static QueryDefinitionController Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_instanceSync)
					{
						if (_instance == null)
						{
							_instance = new QueryDefinitionController();
						}
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// The side panel's tag and notebook selections narrow the query; their controllers come
		/// with the main window, after this one.
		/// </summary>
		private QueryDefinitionController()
		{
			ExistingControllers.Instance.ControllerCreated += ExistingControllers_ControllerCreated;
		}

		private void ExistingControllers_ControllerCreated(Type type, object controller)
		{
			TaglistController tagList = controller as TaglistController;
			if (tagList != null)
			{
				tagList.SelectedItemsChanged += () => TagsSelected(tagList);
				TagController.Instance.TagUpdated -= TagsUpdated;
				TagController.Instance.TagUpdated += TagsUpdated;
			}
			if (controller is NotebookListController)
			{
				NotebookController.Instance.SelectedNotebookChanged -= NotebookSelected;
				NotebookController.Instance.SelectedNotebookChanged += NotebookSelected;
				NotebookController.Instance.NotebookUpdated -= NotebookUpdated;
				NotebookController.Instance.NotebookUpdated += NotebookUpdated;
				ApplicationController.Instance.Facade.OnAfterDatabaseOpen -= Facade_OnAfterDatabaseOpen;
				ApplicationController.Instance.Facade.OnAfterDatabaseOpen += Facade_OnAfterDatabaseOpen;
			}
		}

		/// <summary>
		/// An opened database takes up the query, the trash selection and the note of its last
		/// session (ApplicationController.SaveOnExit keeps them), which loads its notes; the side
		/// panel's lists select what the query names once they are loaded.
		/// </summary>
		private void Facade_OnAfterDatabaseOpen()
		{
			try
			{
				AppSettingsManager settings = ApplicationController.Instance.Facade.AppSettingsManager;
				NoteController.Instance.SelectedNote = settings.LastNote;
				if (settings.WasTrashSelected)
				{
					SetTrashSelected();
				}
				else
				{
					AssignFromQueryString(settings.LastQuery, settings.LastSavedSearchName);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The selected tags (not the root or the empty item) become the query's tags; a selection
		/// the query already has, as when the tree follows the query, changes nothing.
		/// </summary>
		private void TagsSelected(TaglistController tagList)
		{
			try
			{
				List<Tag> tags = tagList.Control.lstTags.SelectedItems.OfType<Tag>().Where(t => t.Uid > 0).ToList();
				if (new HashSet<string>(tags.Select(t => t.Name)).SetEquals(QueryDefinition.Instance.IncludedTags))
				{
					return;
				}
				QueryDefinition.Instance.SetTags(tags);
				QueryDefinition.Instance.SavedSearchName = string.Empty;
				QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.IncludedTags, ReloadNotesPolicy.Reload);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// A notebook picked in the side panel starts a new query in it ("All notebooks", uid 0, in
		/// none); the trash (none, or uid -1) is applied by SetTrashSelected, and a notebook the
		/// query already names changes nothing.
		/// </summary>
		private void NotebookSelected(Notebook notebook)
		{
			try
			{
				if (notebook == null || notebook.Uid == -1)
				{
					return;
				}
				string name = notebook.Uid == 0 ? string.Empty : notebook.Name;
				if (QueryDefinition.Instance.NotebookName != name || QueryDefinition.Instance.TrashSelected)
				{
					ResetAndSetNotebookName(name, ReloadNotesPolicy.Reload);
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// A renamed notebook stays in the query under its new name (OldName is the name before it).
		/// </summary>
		private void NotebookUpdated(Notebook notebook, NotebookChanges changes)
		{
			if ((changes & NotebookChanges.Name) == NotebookChanges.Name && QueryDefinition.Instance.RenameNotebook(notebook.OldName, notebook.Name))
			{
				QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.Notebook, ReloadNotesPolicy.NotReload);
			}
		}

		/// <summary>
		/// Renamed tags stay in the query under their new names; each tag comes with the name it had.
		/// </summary>
		private void TagsUpdated(IDictionary<Tag, string> names)
		{
			bool renamed = false;
			foreach (KeyValuePair<Tag, string> pair in names)
			{
				if (pair.Key.Name != pair.Value && QueryDefinition.Instance.RenameTag(pair.Value, pair.Key.Name))
				{
					renamed = true;
				}
			}
			if (renamed)
			{
				QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.IncludedTags, ReloadNotesPolicy.NotReload);
			}
		}

		/// <summary>
		/// The search box's text becomes the query's search terms; forward says which way a
		/// repeated search goes.
		/// </summary>
		public void AddTermsFromSearchFiled(string text, bool forward)
		{
			// The words the search box put in before are replaced by its new text; notebook, tag and
			// other operator tokens stay.
			QueryDefinition query = QueryDefinition.Instance;
			QueryTokens searchTokens = QueryStringParser.ParseQuery(text);
			QueryStringParser.GetNormalizedTokensStrings(searchTokens);
			QueryTokens tokens = new QueryTokens();
			foreach (QueryToken token in query.GetTokensSnapshot().Where(t => t.hasOperator() && !t.FromSearchField).Concat(searchTokens.Tokens))
			{
				tokens.Add(token);
			}
			query.QueryTokens = tokens;
			query.FireQueryDefinitionChangedEvent(forward ? QueryDefinition.ReasonOfChange.SearchNext : QueryDefinition.ReasonOfChange.SearchPrev, ReloadNotesPolicy.Reload);
		}

		/// <summary>
		/// A saved search's query string replaces the query.
		/// </summary>
		public void AssignFromQueryString(string query, string description)
		{
			// Everything follows a saved search: the notebook, the tags, the search words.
			QueryDefinition definition = QueryDefinition.Instance;
			definition.QueryTokens = QueryStringParser.ParseQuery(query);
			definition.SavedSearchName = description;
			definition.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.All | QueryDefinition.ReasonOfChange.SavedSearch, ReloadNotesPolicy.Reload);
		}

		public void RemoveToken(QueryToken token)
		{
			// The change is told as the kind of token removed, so the panel that shows it follows.
			QueryDefinition.ReasonOfChange reason = token.hasNotebookOperator ? QueryDefinition.ReasonOfChange.Notebook
				: token.hasTagOperator ? QueryDefinition.ReasonOfChange.IncludedTags
				: token.hasAnyOperator ? QueryDefinition.ReasonOfChange.AnyExpression
				: QueryDefinition.Instance.IncludedAttributes.Contains(token) ? QueryDefinition.ReasonOfChange.IncludedAttributes
				: QueryDefinition.ReasonOfChange.SearchNext;
			QueryDefinition.Instance.RemoveToken(token);
			QueryDefinition.Instance.FireQueryDefinitionChangedEvent(reason, ReloadNotesPolicy.Reload);
		}

		public void Reset()
		{
			QueryDefinition.Instance.Reset();
			QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.All, ReloadNotesPolicy.Reload);
		}

		public void ResetAndSetNotebookName(string notebookName, ReloadNotesPolicy reloadNotes)
		{
			QueryDefinition.Instance.Reset();
			QueryDefinition.Instance.SetNotebookName(notebookName);
			QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.All, reloadNotes);
		}

		public void SetNotebookName(string notebookName)
		{
			QueryDefinition.Instance.SetNotebookName(notebookName);
			QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.Notebook, ReloadNotesPolicy.Reload);
		}

		public void SetAny(bool any)
		{
			QueryDefinition.Instance.Any = any;
			QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.AnyExpression, ReloadNotesPolicy.Reload);
		}

		public void SetTrashSelected()
		{
			// No notebook stays selected, so the notes are looked for in the trash (uid -1); the
			// trash panel loads them when it hears of the change.
			QueryDefinition.Instance.TrashSelected = true;
			NotebookController.Instance.SelectedNotebook = null;
			QueryDefinition.Instance.FireQueryDefinitionChangedEvent(QueryDefinition.ReasonOfChange.Trash | QueryDefinition.ReasonOfChange.Notebook, ReloadNotesPolicy.NotReload);
		}
	}
}
