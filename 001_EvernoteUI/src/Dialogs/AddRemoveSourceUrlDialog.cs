using System;
using System.Collections.Generic;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// The item dialog that sets or edits a note's source URL.
	/// </summary>
	public class AddRemoveSourceUrlDialog : InsertItemDialog
	{
		public AddRemoveSourceUrlDialog(Action<string, InsertItemDialog, IList<int>> sourceUrlInserted)
			: base(sourceUrlInserted)
		{
		}
	}
}
