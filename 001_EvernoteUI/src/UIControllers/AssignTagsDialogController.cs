using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Dialogs;

namespace Evernote.UI.UIControllers
{
	/// <summary>
	/// Controller of the dialog that assigns tags to the selected notes: the available tags (as a
	/// list or a tree, the unassigned ones optionally hidden), the tags chosen, and a new tag.
	/// </summary>
	public class AssignTagsDialogController : BaseController<AssignTagsDialog>
	{
		public AssignTagsDialogController(AssignTagsDialog control) : base(control)
		{
			AddClickHandler(control.btnOK, btnOK_Click);
			AddClickHandler(control.btnCancel, btnCancel_Click);
			AddClickHandler(control.btnAdd, btnAdd_Click);
			AddClickHandler(control.btnDeselectAll, btnDeselectAll_Click);
			AddLoadedHandler(control, control_Loaded);
		}

		/// <summary>
		/// Fills the available tags and marks those the selected notes have.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			List<Note> notes = NoteController.Instance.SelectedNotes;
			_notes = new HashSet<int>(notes == null ? Enumerable.Empty<int>() : notes.Select(n => n.Uid));
			_tags = new List<Tag>();
			// Tags is the tag tree's visible rows, the root first; its open branches' rows follow it,
			// so the walk starts at the root alone.
			AddTags(TagController.Instance.Tags.Take(1));

			// The tags chosen are the list's selection, which the right-hand list shows.
			_control.lstTags.ItemsSource = _tags;
			foreach (Tag tag in _tags.Where(IsAssigned))
			{
				_control.lstTags.SelectedItems.Add(tag);
			}
			_control.lstSelectedTags.ItemsSource = _control.lstTags.SelectedItems;
			AddClickHandler(_control.chkHideUnassigned, chkHideUnassigned_Click);
		}

		/// <summary>
		/// The selected notes' ids.
		/// </summary>
		private HashSet<int> _notes;

		/// <summary>
		/// Every tag, parents before their subtags, and the tags typed in here.
		/// </summary>
		private List<Tag> _tags;

		private void AddTags(IEnumerable<Tag> tags)
		{
			foreach (Tag tag in tags)
			{
				// The root and the empty tag (uid 0 and -1) are no tags to assign.
				if (tag.Uid > 0)
				{
					_tags.Add(tag);
				}
				if (tag.SubTags != null)
				{
					AddTags(tag.SubTags);
				}
			}
		}

		/// <summary>
		/// Whether the tag is on any of the selected notes.
		/// </summary>
		private bool IsAssigned(Tag tag)
		{
			return tag.Notes.Any(_notes.Contains);
		}

		/// <summary>
		/// Hides the tags that are on no note, except the chosen ones.
		/// </summary>
		private void chkHideUnassigned_Click(object sender, RoutedEventArgs e)
		{
			ICollectionView view = CollectionViewSource.GetDefaultView(_tags);
			if (_control.chkHideUnassigned.IsChecked == true)
			{
				view.Filter = item => ((Tag)item).Notes.Count > 0 || _control.lstTags.SelectedItems.Contains(item);
			}
			else
			{
				view.Filter = null;
			}
		}

		/// <summary>
		/// Assigns the chosen tags to the selected notes and closes the dialog.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// true adds the notes to a tag (a tag typed in here goes by its name and is created),
			// false takes them off; tags that stay as they are are left out.
			var changes = new Hashtable();
			foreach (Tag tag in _tags)
			{
				bool chosen = _control.lstTags.SelectedItems.Contains(tag);
				if (chosen && (tag.Uid <= 0 || !_notes.All(tag.Notes.Contains)))
				{
					changes[tag.Uid > 0 ? (object)tag.Uid : tag.Name] = true;
				}
				else if (!chosen && tag.Uid > 0 && IsAssigned(tag))
				{
					changes[tag.Uid] = false;
				}
			}

			if (changes.Count > 0 && _notes.Count > 0)
			{
				TagController.Instance.AddRemoveNotesToTags(changes, _notes);
			}
			_control.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_control.Close();
		}

		/// <summary>
		/// Creates the tag typed in the new-tag box and chooses it.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			string name = _control.txtNewTag.Text.Trim();
			if (name.Length == 0)
			{
				return;
			}

			Tag tag = _tags.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
			if (tag == null)
			{
				// The name is checked as the tag list checks a new tag's name; the tag itself is
				// created with the notes on OK.
				TaglistController tagList = ExistingControllers.Instance.GetController<TaglistController>();
				if (!TagController.Instance.ValidationAmountTags(_control)
					|| (tagList != null && tagList.CheckTagName(_control.txtNewTag, false, name, string.Empty) != true))
				{
					return;
				}
				tag = new Tag { Name = name };
				_tags.Add(tag);
				CollectionViewSource.GetDefaultView(_tags).Refresh();
			}

			_control.lstTags.SelectedItems.Add(tag);
			_control.txtNewTag.Clear();
		}

		private void btnDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			_control.lstTags.UnselectAll();
		}
	}
}
