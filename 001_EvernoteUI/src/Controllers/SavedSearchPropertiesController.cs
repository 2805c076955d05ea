/*
 * Drives the saved-search properties dialog. It wires the dialog's buttons and enables OK only for
 * a non-blank name. On OK it validates the name and query, raises SearchInserted with the dialog,
 * and closes it. Validation asks the registered SavedSearchListController to check the name,
 * rejects empty or malformed queries, and checks that every tag and notebook named in the query
 * exists.
 */
using System;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using System.Windows;
using Evernote.UI.Dialogs;
using Evernote.UI.UIControllers;
using System.Windows.Controls;
using Evernote.UI.Properties;
using System.Text.RegularExpressions;
using Evernote.UI.Entities;

namespace Evernote.UI.Controllers
{
    public class SavedSearchPropertiesController : BaseController<SavedSearchProperties>
    {
        #region Public Events

        public event Action<SavedSearchProperties> SearchInserted;

        #endregion Public Events

        #region Public Properties

        public SavedSearch Search { get; private set; }

        #endregion Public Properties

        #region Public methods

        public SavedSearchPropertiesController(SavedSearchProperties control, object search)
            : base(control)
        {
            _control.btnOK.Click += btnOK_Click;
            _control.btnCancel.Click += btnCancel_Click;
            // Binding and the name check are set up only when a SavedSearch is passed in.
            if (search != null && search is SavedSearch)
            {
                _control.grid.DataContext = search;
                _control.txtName.TextChanged += txtName_TextChanged;
            }

            Search = (SavedSearch)search;
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (_control != null)
                {
                    // OK stays disabled while the name is empty or whitespace only.
                    _control.btnOK.IsEnabled = !string.IsNullOrEmpty(_control.txtName.Text.Trim());
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        #endregion Public methods

        #region Private methods

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _control.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is trimmed before validation and before SearchInserted handlers read
                // the dialog; a failed check leaves the dialog open.
                _control.txtName.Text = _control.txtName.Text.Trim();
                if (!Validate())
                    return;

                if (SearchInserted != null)
                    SearchInserted(_control);

                _control.Close();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private bool Validate()
        {
            try
            {
                // When no SavedSearchListController is registered, every check is skipped and
                // Validate returns true.
                var savedController = ExistingControllers.Instance.GetController(typeof(SavedSearchListController)) as SavedSearchListController;
                if (savedController != null)
                {
                    _control.txtName.Text = _control.txtName.Text.Trim();
                    var tmp = (SavedSearch)_control.grid.DataContext;
                    // The name is checked only when it differs from the bound description; the
                    // current Search description is passed alongside, or an empty string when
                    // there is none.
                    if (tmp.Description != _control.txtName.Text)
                        if (savedController.CheckSavedSearchDescription(_control.txtName.Text,
                            Search != null ? Search.Description : string.Empty) != true)
                        {
                            _control.txtName.Focus();
                            _control.txtName.SelectAll();
                            return false;
                        }

                    if (string.IsNullOrEmpty(_control.txtQuery.Text))
                    {
                        var message = MessageBoxController.CreateMessageBoxSmall(GetTopWindow(), Resources.SavedSearchProperties_EmptyQuery, MessageBoxButton.OK);
                        message.ShowDialog();
                        return false;
                    }
                    
                    // Accepts 0 to 1024 characters with no control characters or line or paragraph
                    // separators, so a query containing a tab, or one of 1025 characters, is
                    // rejected without any message.
                    if (!Regex.IsMatch(_control.txtQuery.Text, "^[^\\p{Cc}\\p{Zl}\\p{Zp}]{0,1024}$"))
                        return false;
                    var tmpQuery = QueryStringParser.ParseQuery(_control.txtQuery.Text);
                    var tagOperatorResult = true;
                    var notebookOperatorResult = true;
                    // A tag term other than "*" must name an existing tag; otherwise a notebook
                    // term must match a notebook by name under the first notebook entry's Items.
                    foreach (var item in tmpQuery.Tokens)
                        if (item.hasTagOperator && item.TermWithoutStrippingQuotes != "*")
                            tagOperatorResult &= TagController.Instance.TagExists(item.TermWithoutStrippingQuotes);
                        else
                            if (item.hasNotebookOperator)
                                notebookOperatorResult &= Notebook.FindNotebookByName(
                                    NotebookController.Instance.Notebooks[0].Items, item.ClearTermValue) != null;
                   
                    if (!tagOperatorResult || !notebookOperatorResult)
                    {
                        var message = MessageBoxController.CreateMessageBoxSmall(GetTopWindow(), Resources.SavedSearchProperties_UnexistingItems, MessageBoxButton.OK);
                        message.ShowDialog();
                        return false;
                    }
                }
                    
                return true;
            }
            catch (Exception ex)
            {
                // Any exception counts as a failed validation, so the dialog stays open.
                Logger.Instance.Error(ex);
                return false;
            }
        }

        #endregion Private methods
    }
}
