/*
 * Returns all tags from the facade's tag manager, or null while the facade is not connected.
 */
using Evernote.Core.TaskProcessorCore.Database;

namespace Evernote.UI.Controllers
{
	public class LoadTagsTask : DatabaseTask
	{
		#region Overridden Members

		protected override object ExecuteInternal()
		{
			if (!Facade.Connected)
				return null;
			return Facade.TagManager.GetTags();
		}

		#endregion
	}
}
