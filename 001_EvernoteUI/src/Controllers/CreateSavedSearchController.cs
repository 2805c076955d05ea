/*
 * Runs the dialog that saves the current search. At construction the controller acts as the
 * IQueryDefinitionBuilder for a snapshot of the active query's tokens, so each callback appends
 * one word and a space, and the result becomes the description text. OK stays disabled until the
 * name has non-whitespace text. On OK the name is trimmed, checked by the saved-search list
 * controller and matched against a name pattern; only then is the generated query stored on the
 * dialog, SearchInserted raised and the dialog closed.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	public class CreateSavedSearchController : BaseController<CreateSavedSearch>, IQueryDefinitionBuilder
	{
		public event Action<CreateSavedSearch> SearchInserted;
		private readonly StringBuilder _stringBuilder;
		public CreateSavedSearchController(CreateSavedSearch control)
			: base(control)
		{
			try
			{
				AppCommands.Instance.ResetFocus();

				_control.btnOK.Click += new RoutedEventHandler(btnOK_Click);
				_control.btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
				_control.txtName.TextChanged += new TextChangedEventHandler(txtName_TextChanged);

				// The builder must exist before Traverse, because the builder callbacks append to
				// it.
				_stringBuilder = new StringBuilder();
				QueryTokensInterpreter.Traverse(QueryDefinition.Instance.GetTokensSnapshot(), this);
				// TrimEnd drops the space that the last callback added.
				_control.txtDescription.Text = string.Format(Resources.CreateSavedSearch_NotesFrom, _stringBuilder.ToString().TrimEnd());
				control.btnOK.IsEnabled = false;
				control.txtName.Focus();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		public static CreateSavedSearchController CreateSavedSearchDialog(Window owner, SavedSearch search)
		{
			CreateSavedSearch dlg = new CreateSavedSearch();
			dlg.Owner = owner;
			// An existing search's Description pre-fills the name box.
			if (search != null)
				dlg.txtName.Text = search.Description;
			return dlg.Controller;
		}

		public bool? ShowDialog()
		{
			return _control.ShowCustomDialog();
		}

		private void txtName_TextChanged(object sender, TextChangedEventArgs e)
		{
			// A whitespace-only name keeps OK disabled.
			_control.btnOK.IsEnabled = !string.IsNullOrEmpty(_control.txtName.Text.Trim());
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_control.Close();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				_control.txtName.Text = _control.txtName.Text.Trim();
				if (!CheckName())
					return;
				if (SearchInserted != null)
				{
					// Accepts 1 to 100 characters with no control characters, no line or paragraph
					// separators, and no whitespace at either end; "My notes" matches, " My notes"
					// does not.
					if (Regex.IsMatch(_control.txtName.Text, "^[^\\p{Cc}\\p{Z}]([^\\p{Cc}\\p{Zl}\\p{Zp}]{0,98}[^\\p{Cc}\\p{Z}])?$"))
					{
						_control.Query = QueryDefinition.Instance.GenerateQuery();
						SearchInserted(_control);
					}
				}
				// The same test decides closing, so a name that fails it leaves the dialog open
				// and nothing is inserted.
				if (Regex.IsMatch(_control.txtName.Text, "^[^\\p{Cc}\\p{Z}]([^\\p{Cc}\\p{Zl}\\p{Zp}]{0,98}[^\\p{Cc}\\p{Z}])?$"))
					_control.Close();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
				// After any error the dialog is still closed.
				_control.Close();
			}
		}

		private bool CheckName()
		{
			SavedSearchListController controller = ExistingControllers.Instance.GetController(typeof(SavedSearchListController)) as SavedSearchListController;
			if (controller != null)
			{
				_control.txtName.Text = _control.txtName.Text.Trim();
				bool? enableCreateShortcut = controller.CheckSavedSearchDescription(_control.txtName.Text, string.Empty);
				// A null or false result counts as rejection; the name is selected so the user can
				// type over it.
				if (!enableCreateShortcut.GetValueOrDefault() || enableCreateShortcut == null)
				{
					_control.txtName.Focus();
					_control.txtName.SelectAll();
					return false;
				}
			}
			// Without a registered list controller no check is made and the name passes.
			return true;
		}

		#region Implementation of IQueryDefinitionBuilder

		public void AddText(string text)
		{
			_stringBuilder.Append(text);
			_stringBuilder.Append(" ");
		}

		public void AddToken(string text, QueryToken token)
		{
			_stringBuilder.Append(text);
			_stringBuilder.Append(" ");
		}

		public void SetNotebook(string name)
		{
			_stringBuilder.Append(name);
			_stringBuilder.Append(" ");
		}

		public void SetAnyOrAll(bool any)
		{
			// The any/all switch is written as its localized word.
			_stringBuilder.Append(any ? Resources.QueryAny : Resources.QueryAll);
			_stringBuilder.Append(" ");
		}
		#endregion
	}
}
