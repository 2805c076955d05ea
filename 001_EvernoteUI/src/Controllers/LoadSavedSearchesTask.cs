/*
 * Database task that returns the saved searches from the facade's saved-search manager, or null
 * when the facade reports it is not connected.
 */
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.Core.TaskProcessorCore.Database;
using Evernote.UI.Properties;

namespace Evernote.UI.Controllers {
	public class LoadSavedSearchesTask : DatabaseTask
	{
  #region Protected Methods

        protected override object ExecuteInternal()
        {
            if (!Facade.Connected)
                return null;

            return Facade.SavedSearchManager.GetSavedSearches();
        }
 
  #endregion
	}
}
