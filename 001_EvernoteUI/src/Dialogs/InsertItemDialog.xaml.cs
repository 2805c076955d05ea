using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Evernote.Core.Entities;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Dialogs
{
	/// <summary>
	/// Asks for one value (a tag name, an address): OK hands the text, the dialog and the note uids
	/// kept in grid.Tag to the callback, which closes the dialog once it accepts the value.
	/// </summary>
	public partial class InsertItemDialog
	{
		private readonly Action<string, InsertItemDialog, IList<int>> _itemInserted;
		private bool _allowEditEmpty;

		/// <summary>
		/// Closes the dialog when the note it edits (its NoteId) is deleted.
		/// </summary>
		public CloseOnNoteDeletedController<InsertItemDialog> Controller { get; private set; }

		/// <summary>
		/// True when the dialog adds a new item, false when it edits one.
		/// </summary>
		public bool IsNew { get; set; }

		/// <summary>
		/// True when the dialog asks for a tag name.
		/// </summary>
		public bool IsTagDialog { get; set; }

		/// <summary>
		/// The tag a new tag goes under; null for the root.
		/// </summary>
		public Tag ContextTag { get; set; }

		/// <summary>
		/// When true, OK is allowed with an empty value (which clears it).
		/// </summary>
		public bool AllowEditEmpty
		{
			get { return _allowEditEmpty; }
			set
			{
				_allowEditEmpty = value;
				UpdateOkState();
			}
		}

		public InsertItemDialog(Action<string, InsertItemDialog, IList<int>> itemInserted)
		{
			InitializeComponent();
			new BaseWindowDecorator(this).DecoreateWindow();
			_itemInserted = itemInserted;
			Controller = new CloseOnNoteDeletedController<InsertItemDialog>(this);
		}

		private void UpdateOkState()
		{
			btnOK.IsEnabled = AllowEditEmpty || txtItemName.Text.Length > 0;
		}

		private void txtItemName_TextChanged(object sender, TextChangedEventArgs e)
		{
			UpdateOkState();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (_itemInserted != null)
				_itemInserted(txtItemName.Text, this, grid.Tag as IList<int>);
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
