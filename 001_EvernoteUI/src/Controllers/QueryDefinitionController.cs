using System;
using Evernote.UI.Entities;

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

		private QueryDefinitionController()
		{
		}

		/// <summary>
		/// The search box's text becomes the query's search terms; forward says which way a
		/// repeated search goes.
		/// </summary>
		public void AddTermsFromSearchFiled(string text, bool forward)
		{
			throw new NotImplementedException("ROUND2B");
		}

		/// <summary>
		/// A saved search's query string replaces the query.
		/// </summary>
		public void AssignFromQueryString(string query, string description)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void RemoveToken(QueryToken token)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void Reset()
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void ResetAndSetNotebookName(string notebookName, ReloadNotesPolicy reloadNotes)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SetNotebookName(string notebookName)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SetAny(bool any)
		{
			throw new NotImplementedException("ROUND2B");
		}

		public void SetTrashSelected()
		{
			throw new NotImplementedException("ROUND2B");
		}
	}
}
