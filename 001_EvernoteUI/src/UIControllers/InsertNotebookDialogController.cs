/*
 * Drives the dialog that either creates a notebook or edits an existing one's name and default
 * flag. The static factories build the dialog, give it a Notebook (which becomes its DataContext)
 * and set the initial visibility and enabled state; the caller then calls ShowDialog, and the
 * handlers wired in the constructor react to typing, the local/synchronized choice, OK and Cancel.
 * A Uid of zero marks a notebook not yet created. On OK the name is checked through CheckName, and
 * only then are the name, the default flag and, for a new notebook, the local flag written back
 * onto the Notebook. A tree item that had keyboard focus when the dialog opened gets focus back
 * when it closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Evernote.Common;
using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls.CustomTreeView;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;

namespace Evernote.UI.UIControllers
{
    public class InsertNotebookDialogController : BaseController<InsertNotebookDialog>
    {
        /// <summary>
        /// Set only when keyboard focus was on a TreeListItem at construction; otherwise null, and
        /// control_Closed restores nothing.
        /// </summary>
        private readonly IInputElement _lastFocusedElement;

        public InsertNotebookDialogController(InsertNotebookDialog control)
            : base(control)
        {
            // Read before the ResetFocus call below, so the tree item that held focus is known
            // before focus is reset.
            if (Keyboard.FocusedElement is TreeListItem)
            {
                _lastFocusedElement = Keyboard.FocusedElement;
            }


            AppCommands.Instance.ResetFocus();

            control.btnOK.Click += btnOK_Click;
            control.btnCancel.Click += btnCancel_Click;
            control.rbLocal.Checked += rb_Checked;
            control.rbSynchronized.Checked += rb_Checked;
            control.txtName.TextChanged += txtName_TextChanged;
            control.txtUrlSharing.MouseUp += txtUrlSharing_MouseUp;
            // Focus and select the name so typing replaces the whole name at once.
            control.txtName.Focus();
            control.txtName.SelectAll();

            control.Closed += control_Closed;
        }

        /// <summary>
        /// Returns focus to the remembered tree item, passing its current selection state. The cast
        /// cannot fail because the field is only ever assigned a TreeListItem. Errors are logged
        /// and never reach the closing window.
        /// </summary>
        private void control_Closed(object sender, EventArgs e)
        {
            try
            {
                if (_lastFocusedElement != null)
                {
                    TreeListItem item = (TreeListItem) _lastFocusedElement;
                    item.Focus(item.IsSelected);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Opens the notebook's sharing link through Process.Start. The link is built from the sync
        /// auth token and the notebook's remote guid. An empty guid means the notebook has no
        /// remote id, so the click does nothing. CreateUpdateDialog shows this text only in that
        /// non-empty case.
        /// </summary>
        private void txtUrlSharing_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Guid guid = NotebookController.Instance.GetGuid(Notebook.Uid);
                if (guid != Guid.Empty)
                {
                    string authToken = SyncController.Instance.GetAuthToken();

                    System.Diagnostics.Process.Start(ApplicationConstants.GetSharingLink(authToken, guid));
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void txtName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // OK stays disabled while the name is empty or only whitespace. For example, "   "
                // trims to "" and disables it. The trimmed text is not written back here;
                // CheckName does that.
                _control.btnOK.IsEnabled = !String.IsNullOrEmpty(_control.txtName.Text.Trim());
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // A local notebook cannot be the default, so the box is cleared and locked. A
                // synchronized one can be the default only if another synchronized notebook
                // exists. When none exists, the box is locked and checked, so the first
                // synchronized notebook always becomes the default.
                if (sender == _control.rbLocal)
                {
                    _control.chkIsDefault.IsChecked = _control.chkIsDefault.IsEnabled = false;
                }
                else
                {
                    _control.chkIsDefault.IsEnabled = NotebookController.Instance.ExistSyncNotebook;
                    _control.chkIsDefault.IsChecked = Notebook.IsDefaultNotebook || !NotebookController.Instance.ExistSyncNotebook;
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _control.DialogResult = false;
            _control.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CheckName trims the name box as a side effect, so the name read below has no
                // leading or trailing spaces. On failure, focus goes back to the name and the
                // dialog stays open.
                if (CheckName != true)
                {
                    _control.txtName.Focus();
                    _control.txtName.SelectAll();
                    return;
                }

                // Uses .Value on IsChecked, which throws if the box is indeterminate. The catch
                // below logs that, and the dialog stays open.
                bool isDefaultNotebook = _control.chkIsDefault.IsChecked.Value;
                string name = _control.txtName.Text;

                // A non-zero Uid means an existing notebook. When the name changes, the default
                // flag is set inside a BeginEdit/EndEdit pair and the name is assigned after
                // EndEdit. The finally block makes EndEdit run even if setting the flag throws.
                if (Notebook.Uid != 0)
                {
                    if (Notebook.Name != name)
                    {
                        try
                        {
                            Notebook.BeginEdit();
                            Notebook.IsDefaultNotebook = isDefaultNotebook;
                        }
                        finally
                        {
                            Notebook.EndEdit();
                        }
                        Notebook.Name = name;
                    }
                    else
                    {
                        Notebook.IsDefaultNotebook = isDefaultNotebook;
                    }
                }
                else
                {
                    // Only a new notebook takes its local/synchronized flag from the radio
                    // buttons; an existing notebook's flags are never changed here.
                    Notebook.NotebookFlags = _control.rbLocal.IsChecked == true ? NotebookFlags.IsLocal : NotebookFlags.None;
                    Notebook.Name = name;
                    Notebook.IsDefaultNotebook = isDefaultNotebook;
                }
                    
                // DialogResult becomes true only after every write succeeded; any exception is
                // logged and leaves the dialog open.
                _control.DialogResult = true;
                _control.Close();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(exception);
            }
        }

        /// <summary>
        /// Builds the properties dialog for an existing notebook. The sharing link shows only for a
        /// non-local notebook with a remote guid. The default box is enabled only for a
        /// synchronized notebook that is not already the default, so the current default cannot be
        /// unchecked here.
        /// </summary>
        public static InsertNotebookDialogController CreateUpdateDialog(Notebook notebook, Window owner)
        {
            Guid guid = NotebookController.Instance.GetGuid(notebook.Uid);

            bool sharingEnabled = false;
            if(guid != Guid.Empty)
            {
                sharingEnabled = true;
            }

            InsertNotebookDialog dialog = new InsertNotebookDialog
                                              {
                                                  Owner = owner,
                                                  Title = Resources.InsertNotebook_PropertiesHeader,
                                                  Controller = { Notebook = notebook },
                                                  txtUrlSharing =
                                                  {
                                                      Visibility = !notebook.IsLocal && sharingEnabled
                                                                   ? Visibility.Visible
                                                                   : Visibility.Collapsed
                                                  },
                                                   chkIsDefault = { IsEnabled = !notebook.IsLocal && !notebook.IsDefaultNotebook }
                                              };

            return dialog.Controller;
        }

        /// <summary>
        /// Builds the dialog for a new notebook: Uid 0, empty name, no flags. The notebook is
        /// pre-marked as default when no synchronized notebook exists yet, and the default box is
        /// editable only when one does.
        /// </summary>
        public static InsertNotebookDialogController CreateInsertDialog(Window owner)
        {
            bool existSyncNotebook = NotebookController.Instance.ExistSyncNotebook;

            Notebook notebook = new Notebook(0, string.Empty, NotebookFlags.None) { IsDefaultNotebook = !existSyncNotebook };

            InsertNotebookDialog dialog = new InsertNotebookDialog
                                              {
                                                  Owner = owner,
                                                  Controller = { Notebook = notebook },
                                                  txtUrlSharing = { Visibility = Visibility.Collapsed },
                                                  chkIsDefault = { IsEnabled = !notebook.IsLocal && existSyncNotebook }
                                              };

            return dialog.Controller;
        }

        /// <summary>
        /// Setting the notebook also makes it the dialog's DataContext, so bindings show its
        /// values. Only the factories in this class set it.
        /// </summary>
        public Notebook Notebook
        {
            get { return _notebook; }
            private set
            {
                if (_notebook != value)
                {
                    _notebook = value;
                    _control.DataContext = _notebook;
                }
            }
        }

        public bool? ShowDialog()
        {
            return _control.ShowCustomDialog();
        }

        /// <summary>
        /// Trims the name box in place, then accepts the name when it is unchanged or when
        /// NotebookListController.CheckNotebookName approves it against the old name. It also
        /// requires the notebook to exist already, to be local, or to pass
        /// ValidationAmountSyncNotebooks. It returns false when no NotebookListController is
        /// registered or on any exception.
        /// </summary>
        private bool CheckName
        {
            get
            {
                try
                {
                    var controller = ExistingControllers.Instance.GetController(typeof(NotebookListController)) as NotebookListController;

                    if (controller != null)
                    {
                        _control.txtName.Text = _control.txtName.Text.Trim();
                        if ((Notebook.Name == _control.txtName.Text || controller.CheckNotebookName(_control.txtName.Text, Notebook.Name) == true) &&
                            (Notebook.Uid != 0 || _control.rbLocal.IsChecked == true || NotebookController.Instance.ValidationAmountSyncNotebooks(_control)))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Instance.Error(exception);
                }

                return false;
            }
        }

        private Notebook _notebook;
    }
}
