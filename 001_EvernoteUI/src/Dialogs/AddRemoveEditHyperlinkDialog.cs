using System;
using System.Collections.Generic;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// The item dialog that adds or edits a hyperlink in a note.
	/// </summary>
	public class AddRemoveEditHyperlinkDialog : InsertItemDialog
	{
		public AddRemoveEditHyperlinkDialog(Action<string, InsertItemDialog, IList<int>> hyperlinkInserted)
			: base(hyperlinkInserted)
		{
		}
	}
}
