/*
 * Sort-and-group header for notes. Radio buttons pick the sort field, one checkbox sets ascending
 * order and another turns grouping on or off. Each user choice is reported through
 * SortingCriterionChanged, SortOrderChanged or ShowInTheGroupsChanged. The constructor loads all
 * three settings from the static last values on NoteContainerController. SetSortOrder and
 * SetShowGroup update only the checkbox and the cached fields. The click and checked handlers
 * report to subscribers and close the cmbSort drop-down.
 */
using Evernote.Core.Entities;
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Evernote.UI.Controls
{
	public partial class SortHeader : UserControl
	{
		/// <summary>
		/// Starts at CREATED and is overwritten by every SelectSortField call, including the one
		/// the constructor makes.
		/// </summary>
		private NoteSortField _lastSortField = NoteSortField.CREATED;

		private bool _isEditing;

		private bool _lastAscending;

		private bool _lastShowGroup;

		public bool ShowInTheGroups
		{
			get;
			private set;
		}

		public event Action<NoteSortField> SortingCriterionChanged;

		public event Action<bool> SortOrderChanged;

		public event Action<bool> ShowInTheGroupsChanged;

		public SortHeader()
		{
			this.InitializeComponent();
			this.SelectSortField(Evernote.UI.UIControllers.NoteContainerController.LastSortField);
			this.SetSortOrder(Evernote.UI.UIControllers.NoteContainerController.LastSortOrder);
			this.SetShowGroup(Evernote.UI.UIControllers.NoteContainerController.ShowInGroups);
		}

		/// <summary>
		/// Maps the field to its radio button and checks it; RELEVANCE maps to rbSize. A field with
		/// no case here leaves every button as it was, but it is still stored in _lastSortField.
		/// </summary>
		public void SelectSortField(NoteSortField sort)
		{
			this._lastSortField = sort;
			RadioButton radioButton = null;
			switch (sort)
			{
			case NoteSortField.TITLE:
				radioButton = this.rbTitle;
				break;
			case NoteSortField.CREATED:
				radioButton = this.rbDateCreated;
				break;
			case NoteSortField.UPDATED:
				radioButton = this.rbDateUpdated;
				break;
			case NoteSortField.SOURCE_URL:
				radioButton = this.rbSourceURL;
				break;
			case NoteSortField.RELEVANCE:
				radioButton = this.rbSize;
				break;
			}
			if (radioButton != null)
			{
				radioButton.IsChecked = new bool?(true);
			}
		}

		public void SetSortOrder(bool ascending)
		{
			this._lastAscending = ascending;
			if (this.chkSortOrder != null)
			{
				// The Click handler is detached while IsChecked is assigned and reattached right
				// after, so the assignment runs with no handler attached.
				this.chkSortOrder.Click -= new RoutedEventHandler(this.chkSortOrder_Click);
				this.chkSortOrder.IsChecked = new bool?(ascending);
				this.chkSortOrder.Click += new RoutedEventHandler(this.chkSortOrder_Click);
			}
		}

		public void SetShowGroup(bool value)
		{
			this._lastShowGroup = value;
			this.ShowInTheGroups = value;
			if (this.chkShowGroup != null)
			{
				// Same detach, assign and reattach pattern as SetSortOrder; ShowInTheGroups is
				// updated above even when chkShowGroup is null.
				this.chkShowGroup.Click -= new RoutedEventHandler(this.chkShowGroup_Click);
				this.chkShowGroup.IsChecked = new bool?(value);
				this.chkShowGroup.Click += new RoutedEventHandler(this.chkShowGroup_Click);
			}
		}

		private void cmbSort_Checked(object sender, RoutedEventArgs e)
		{
			// The sender's TabIndex is used as the combo index, so the mapping below assumes each
			// radio button's TabIndex equals its position, 0 to 4.
			this.cmbSort.SelectedIndex = ((RadioButton)sender).TabIndex;
			this.cmbSort.IsDropDownOpen = false;
			if (this.SortingCriterionChanged != null)
			{
				// Index 0 gives TITLE, 1 CREATED, 2 UPDATED, 3 SOURCE_URL and 4 RELEVANCE; any
				// other index, including -1, keeps this CREATED default. For example, a TabIndex
				// of 2 raises UPDATED.
				NoteSortField arg = NoteSortField.CREATED;
				int selectedIndex = this.cmbSort.SelectedIndex;
				if (selectedIndex != 0)
				{
					if (selectedIndex != 1)
					{
						if (selectedIndex != 2)
						{
							if (selectedIndex != 3)
							{
								if (selectedIndex == 4)
								{
									arg = NoteSortField.RELEVANCE;
								}
							}
							else
							{
								arg = NoteSortField.SOURCE_URL;
							}
						}
						else
						{
							arg = NoteSortField.UPDATED;
						}
					}
					else
					{
						arg = NoteSortField.CREATED;
					}
				}
				else
				{
					arg = NoteSortField.TITLE;
				}
				this.SortingCriterionChanged(arg);
			}
		}

		private void chkSortOrder_Click(object sender, RoutedEventArgs e)
		{
			if (this._isEditing)
			{
				return;
			}
			if (this.SortOrderChanged != null)
			{
				Action<bool> handler = this.SortOrderChanged;
				bool? isChecked = ((CheckBox)sender).IsChecked;
				// An indeterminate (null) IsChecked is reported as false.
				handler(isChecked.GetValueOrDefault() && isChecked.HasValue);
			}
			this.cmbSort.IsDropDownOpen = false;
		}

		private void chkShowGroup_Click(object sender, RoutedEventArgs e)
		{
			if (this._isEditing)
			{
				return;
			}
			bool? isChecked = ((CheckBox)sender).IsChecked;
			// The property is set before the event is raised, so handlers that read
			// ShowInTheGroups see the new value.
			this.ShowInTheGroups = isChecked.GetValueOrDefault() && isChecked.HasValue;
			if (this.ShowInTheGroupsChanged != null)
			{
				this.ShowInTheGroupsChanged(this.ShowInTheGroups);
			}
			this.cmbSort.IsDropDownOpen = false;
		}
	}
}
