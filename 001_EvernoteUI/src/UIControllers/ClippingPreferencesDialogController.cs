/*
 * Drives the dialog where the user picks the default notebook for clips. When connected, the
 * constructor binds the combo box to the first notebook group's items and filters out special and
 * importing notebooks. It then preselects the saved default and records that selection; when
 * disconnected, both choice radio buttons are disabled. SelectionChanged keeps the last valid
 * index and value, and ItemsChanged uses them to restore a selection when items are added. OK
 * saves or resets the default in AppSettingsManager and closes; Dispose removes the two combo box
 * handlers.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.UI.Dialogs;
using Evernote.UI.Controllers;

namespace Evernote.UI.UIControllers
{
	public class ClippingPreferencesDialogController : BaseController<ClippingPreferencesDialog>
	{
		/// <summary>
		/// Last non-negative index and its Uid value, updated by
		/// cmbClippingNotebook_SelectionChanged and read when items are added.
		/// </summary>
		private int _lastSelectedIndex;
		private object _lastSelectedValue;
		private readonly object _defaultSelectedValue; // First selected value (first load)

		public ClippingPreferencesDialogController(ClippingPreferencesDialog control)
			: base(control)
		{
			this.AddClickHandler(control.btnOk, btnOk_Click);

			control.Loaded += control_Loaded;

			if (Facade.Connected)
			{
				_control.cmbClippingNotebook.ItemsSource = NotebookController.Instance.Notebooks[0].Items;
				_control.cmbClippingNotebook.Items.Filter = FilterItems;

				Notebook notebook = Facade.AppSettingsManager.DefaultClippingNotebook;

				if (notebook != null)
				{
					// Selecting by Uid gives null when the saved notebook is no longer in the
					// filtered list, which triggers the reset below.
					_control.cmbClippingNotebook.SelectedValue = notebook.Uid;

					// if user deleted notebook -> reset
					if (_control.cmbClippingNotebook.SelectedValue == null)
						Facade.AppSettingsManager.ResetDefaultClippingNotebook();
				}

				// A null selection or Uid 0 falls back to the select-notebook option with index 1
				// preselected. Otherwise the specific-destination option is checked only when a
				// saved notebook exists.
				if (_control.cmbClippingNotebook.SelectedValue == null || (int)_control.cmbClippingNotebook.SelectedValue == 0)
				{
					_control.rbUseSelectNotebook.IsChecked = true;

					_control.cmbClippingNotebook.SelectedIndex = 1;
				}
				else
				{
					control.rbSpecClipDest.IsChecked = !(notebook == null);
				}
				// Both the initial and the running value start from the selection left by the
				// branches above.
				_defaultSelectedValue = _lastSelectedValue = _control.cmbClippingNotebook.SelectedValue;
				_lastSelectedIndex = _control.cmbClippingNotebook.SelectedIndex;
				// Handlers are attached only now, so the initial selection made above does not
				// pass through SelectionChanged.
				_control.cmbClippingNotebook.SelectionChanged += cmbClippingNotebook_SelectionChanged;
				_control.cmbClippingNotebook.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
			}
			else
			{
				_control.rbSpecClipDest.IsEnabled = _control.rbUseSelectNotebook.IsEnabled = false;
			}
		}

		/// <summary>
		/// Focuses the select-notebook radio button on first load, then detaches itself so later
		/// Loaded events do nothing.
		/// </summary>
		private void control_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				_control.Loaded -= control_Loaded;
				_control.rbUseSelectNotebook.Focus();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		#region [ good

		/// <summary>
		/// Non-Notebook items always pass. Example: a notebook with Uid 5 passes unless
		/// FindNotebookByUid finds Uid 5 among the importing notebooks.
		/// </summary>
		private static bool FilterItems(object item)
		{
			// Allow all except default, all notebooks and all that marked for import
			return !(item is Notebook)
					|| ((((Notebook)item).Uid != 0)
						&& (((Notebook)item).Uid != -1)
						&& (Notebook.FindNotebookByUid(NotebookController.Instance.ImportingNotebooks, ((Notebook)item).Uid) == null));
		}

		/// <summary>
		/// Saves the chosen notebook only when no default exists or it differs in Uid or Name. If
		/// the combo box is disabled or empty, a stored default is reset, provided the
		/// select-notebook option is enabled. The dialog closes in both cases unless an exception
		/// is thrown first.
		/// </summary>
		private void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				if (_control.cmbClippingNotebook.IsEnabled && _control.cmbClippingNotebook.SelectedItem != null)
				{
					var notebook = (Notebook)_control.cmbClippingNotebook.SelectedItem;
					Notebook backup = Facade.AppSettingsManager.DefaultClippingNotebook;

					if (backup == null
						|| (notebook.Uid != backup.Uid
							|| notebook.Name != backup.Name)
						)
					{
						Facade.AppSettingsManager.DefaultClippingNotebook = notebook;
					}
				}
				else if (Facade.AppSettingsManager.DefaultClippingNotebook != null && _control.rbUseSelectNotebook.IsEnabled)
				{
					Facade.AppSettingsManager.ResetDefaultClippingNotebook();
				}

				_control.Close();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Detaches the combo box handlers before base disposal; errors are logged.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if (_control != null && _control.cmbClippingNotebook != null)
				{
					_control.cmbClippingNotebook.SelectionChanged -= cmbClippingNotebook_SelectionChanged;
					_control.cmbClippingNotebook.ItemContainerGenerator.ItemsChanged -= ItemContainerGenerator_ItemsChanged;
				}

				base.Dispose();
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Restores a selection after items are added. With no remembered value or index, index 0
		/// is chosen. Otherwise SelectionChanged is detached so the restore does not overwrite the
		/// remembered fields. The remembered Uid is reselected if present, else the index before
		/// it, else the last item. Example: remembered index 4, Uid gone, 3 items: 3 &lt; 3 is
		/// false, so index 2 is chosen.
		/// </summary>
		private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
		{
			try
			{
				// Returns early only when there was no initial value and the combo box is
				// disabled.
				if (_defaultSelectedValue == null && !_control.cmbClippingNotebook.IsEnabled)
					return;

				if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
				{
					if (_lastSelectedValue == null || _lastSelectedIndex < 0)
					{
						_control.cmbClippingNotebook.SelectedIndex = 0;
					}
					else
					{
						_control.cmbClippingNotebook.SelectionChanged -= cmbClippingNotebook_SelectionChanged;

						bool hasItem = false;
						foreach (var item in _control.cmbClippingNotebook.Items)
						{
							// Every item is cast to Notebook and the remembered value to int.
							if (((Notebook)item).Uid == (int)_lastSelectedValue)
							{
								hasItem = true;
								break;
							}
						}

						if (hasItem)
							_control.cmbClippingNotebook.SelectedValue = _lastSelectedValue;
						else if (_lastSelectedIndex - 1 < _control.cmbClippingNotebook.Items.Count)
							_control.cmbClippingNotebook.SelectedIndex = _lastSelectedIndex - 1;
						else
							_control.cmbClippingNotebook.SelectedIndex = _control.cmbClippingNotebook.Items.Count - 1;

						_control.cmbClippingNotebook.SelectionChanged += cmbClippingNotebook_SelectionChanged;
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Records values only for a real selection; a cleared selection (-1) keeps the previous
		/// ones for ItemsChanged.
		/// </summary>
		private void cmbClippingNotebook_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (_control.cmbClippingNotebook.SelectedIndex != -1)
				{
					_lastSelectedIndex = _control.cmbClippingNotebook.SelectedIndex;
					_lastSelectedValue = (int)_control.cmbClippingNotebook.SelectedValue;
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}
		#endregion
		#region Static

		/// <summary>
		/// Builds the dialog owned by the given window and returns the controller obtained from it;
		/// ShowDialog displays it.
		/// </summary>
		public static ClippingPreferencesDialogController CreateDialog(System.Windows.Window owner)
		{
			ClippingPreferencesDialog dialog = new ClippingPreferencesDialog
			{
				Owner = owner
			};

			return dialog.Controller;
		}
		#endregion
		public bool? ShowDialog()
		{
			return _control.ShowCustomDialog();
		}
	}
}
