/*
 * Lets the user edit the list of folders watched for automatic import, each tied to a notebook,
 * and stores that list as XML through the folder import manager. The constructor loads and parses
 * the saved config, drops folders whose notebook is no longer in the notebook list, and binds the
 * remaining ObservableCollection to the dialog's list. Add, delete and path edits then change that
 * collection in place. OK writes it back with SaveFolderImport and closes; Cancel closes with
 * DialogResult false without calling it. A static lock is shared by the path-edit handler and the
 * OK handler, and _isReallyClose lets the Cancel handler veto a single Closing event.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;

using ComboBox = System.Windows.Controls.ComboBox;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using SelectionChangedEventHandler = System.Windows.Controls.SelectionChangedEventHandler;

using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;
using CancelEventHandler = System.ComponentModel.CancelEventHandler;
using ControlsEnum = Evernote.UI.Controls.WaterMarkedTextBox;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MessageBoxButton = System.Windows.MessageBoxButton;
using IOPath = System.IO.Path;

#endregion using directives

namespace Evernote.UI.UIControllers
{
	public class AutoUpdateFolderDialogController : BaseController<AutoUpdateFolderDialog>
	{
		/// <summary>
		/// Fallback notebook Uid, used when no notebook is marked default and when a notebook combo
		/// box loads with no selection; it is compared as text against Notebook.Uid.ToString().
		/// </summary>
		private const string _defaultNotebookUid = "0";
        private readonly ObservableCollection<Folder> _folders;
        private readonly List<Notebook> _notebooks;
	    /// <summary>
	    /// When false, the next Closing event is cancelled and the flag is set back to true, so
	    /// only one close is vetoed; only btnCancel_Click clears it.
	    /// </summary>
	    private bool _isReallyClose;
    	/// <summary>
    	/// Text the path box held when it gained focus, restored on lost focus if the edited path
    	/// is rejected.
    	/// </summary>
    	private string _lastPath;
		
		public AutoUpdateFolderDialogController(AutoUpdateFolderDialog control)
			: base(control)
		{
		    _isReallyClose = true;
			AddClickHandler(_control.btnOk, btnOk_Click);
			AddClickHandler(_control.btnCancel, btnCancel_Click);
			AddClickHandler(_control.btnAdd, btnAdd_Click);
			AddClickHandler(_control.btnDelete, btnDelete_Click);
			AddHandler(_control.list, UIElement.KeyDownEvent, new KeyEventHandler(list_KeyDown));
			AddHandler(_control.list, System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler(list_SelectionChanged));

		    _control.Closing += _control_Closing;
		    _control.CmbNotebookListLoaded += ucFileImpor_CmbNotebookListLoaded;
            _control.TxtPath_OnGotFocus += _control_TxtPath_OnGotFocus;
            _control.TxtPath_OnLostFocus += _control_TxtPath_OnLostFocus;
			// When not connected, _folders and _notebooks stay null and the list gets no
			// ItemsSource.
			if (Facade.Connected)
			{
				string config = Facade.FolderImportManager.LoadConfig();
				_notebooks = NotebookController.Instance.GetNotebooksExceptAll();
				_folders = ParseXmlConfig(config);
			    bool hasDelete = false;
				// After a Remove, later items shift down by one, so i-- makes the loop revisit the
				// same index; e.g. for [A,B,C] with B's notebook gone, B is removed at i=1, i
				// drops to 0, and the loop's increment checks C at index 1.
				for (int i = 0; i < _folders.Count; i++)
				{
					int folderIndex = i;
					if (_notebooks.FirstOrDefault(n => n.Uid.ToString() == _folders[folderIndex].Notebook) == null)
					{
						_folders.Remove(_folders[i]);
						i--;
					    hasDelete = true;
					}
				}
			    // Saves the pruned list at once, so the config no longer refers to missing
			    // notebooks even if the dialog is then cancelled.
			    if (hasDelete)
			    {
			        SaveFolderImport();
			    }
			    _control.list.ItemsSource = _folders;
			}
		}

        /// <summary>
        /// Normalizes the path after editing by trimming whitespace and stripping trailing slashes
        /// of both kinds. For example, "C:\Data\/ " becomes "C:\Data\/", then "C:\Data\", then
        /// "C:\Data". The box text is rewritten only when a slash was removed. The change is
        /// reverted to _lastPath if the directory does not exist or the path is now listed more
        /// than once.
        /// </summary>
        private void _control_TxtPath_OnLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                lock (_syncLock)
                {
                    var textBox = (WaterMarkedTextBox)sender;
                    string path = textBox.Text.Trim();
                    if (path.EndsWith("/"))
                    {
                        path = path.TrimEnd('/');
                        if (path.EndsWith("\\"))
                        {
                            path = path.TrimEnd('\\');
                        }
                        textBox.Text = path;
                    }
                    if (path.EndsWith("\\"))
                    {
                        path = path.TrimEnd('\\');
                        if (path.EndsWith("/"))
                        {
                            path = path.TrimEnd('/');
                        }
                        textBox.Text = path;
                    }
                    if (!System.IO.Directory.Exists(path) || IsDublicateFolder(path))
                    {
                        textBox.Text = _lastPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void _control_TxtPath_OnGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captures the text before editing so a rejected change can be undone on lost
                // focus.
                _lastPath = ((WaterMarkedTextBox)sender).Text;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void _control_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Cancels the close only when btnCancel_Click cleared the flag, and re-arms it so
                // the next close goes through.
                e.Cancel = !_isReallyClose;
                _isReallyClose = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

	    private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
	    {
	        try
	        {
	            // The Delete button is enabled only while at least one folder is selected.
	            _control.btnDelete.IsEnabled = _control.list.SelectedItems.Count > 0;
	        }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
	    }

	    private void list_KeyDown(object sender, KeyEventArgs e)
	    {
	        try
	        {
	            // Delete removes folders only when focus is not in a path text box, where the key
	            // must keep editing text.
	            if (e.Key == Key.Delete && !(Keyboard.FocusedElement is WaterMarkedTextBox))
	            {
	                RemoveSelectedItems();
	            }
	        }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
	    }

		/// <summary>
		/// Unhooks the four events the constructor subscribed with +=, then lets the base class
		/// finish disposal.
		/// </summary>
		public override void Dispose()
		{
		    try
		    {
                if (_control != null)
                {
                    _control.CmbNotebookListLoaded -= ucFileImpor_CmbNotebookListLoaded;
                    _control.TxtPath_OnGotFocus -= _control_TxtPath_OnGotFocus;
                    _control.TxtPath_OnLostFocus -= _control_TxtPath_OnLostFocus;
                    _control.Closing -= _control_Closing;
                }
			
			    base.Dispose();
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		    }
		}

		#region Implementation

		/// <summary>
		/// Builds one Folder per child of the root element, copying each known attribute only when
		/// present, so missing ones keep the Folder defaults. A null or empty config yields an
		/// empty collection. An exception from LoadXml is not caught here and reaches the
		/// constructor.
		/// </summary>
		private static ObservableCollection<Folder> ParseXmlConfig(string config)
		{
			var folders = new ObservableCollection<Folder>();
			if (!string.IsNullOrEmpty(config))
			{
				var doc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the config are not
				// fetched.
				doc.XmlResolver = null;
				doc.LoadXml(config);
				if (doc.DocumentElement != null && doc.DocumentElement.HasChildNodes)
				{
					XmlNodeList nodes = doc.DocumentElement.ChildNodes;
					foreach (XmlNode node in nodes)
					{
						var folder = new Folder();
						XmlAttribute attr = node.Attributes["delete_after_import"];
						if (attr != null)
						{
							folder.DeleteAfterImport = attr.Value;
						}
						attr = node.Attributes["root"];
						if (attr != null)
						{
							folder.Root = attr.Value;
						}
						attr = node.Attributes["drive"];
						if (attr != null)
						{
							folder.Drive = attr.Value;
						}
						attr = node.Attributes["notebook"];
						if (attr != null)
						{
							folder.Notebook = attr.Value;
						}
						attr = node.Attributes["path"];
						if (attr != null)
						{
							folder.Path = attr.Value;
						}
						attr = node.Attributes["recursive"];
						if (attr != null)
						{
							folder.Recursive = attr.Value;
						}

						// Rejoins the root that SaveFolderImport split off, e.g. root "C:\" and
						// path "Data\In" give Path "C:\Data\In"; if there is no root attribute and
						// Root is null, concatenation leaves Path unchanged.
						folder.Path = folder.Root + folder.Path;

						folders.Add(folder);
					}
					
				}
			}
			return folders;
		}

		#endregion Implementation

		#region Events

		/// <summary>
		/// Whenever a notebook combo box loads, it gets the notebook list; if its bound value
		/// matches none of them (SelectedIndex &lt; 0), the fallback Uid is selected.
		/// </summary>
		private void ucFileImpor_CmbNotebookListLoaded(object sender, RoutedEventArgs e)
		{
            try
            {
                var box = (ComboBox)sender;
                box.ItemsSource = _notebooks;
                if (box.SelectedIndex < 0)
                {
                    box.SelectedValue = _defaultNotebookUid;
                }
            }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
		}

		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
		    try
		    {
                RemoveSelectedItems();
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		    }
		}

        /// <summary>
        /// Walks SelectedItems while removing folders. When a folder leaves the bound collection it
        /// also leaves the selection, so i-- keeps the next selected item from being skipped. A
        /// failed Remove just moves on.
        /// </summary>
        private void RemoveSelectedItems()
        {
            try
            {
                if (_control.list.SelectedItem != null)
                {
                    var items = _control.list.SelectedItems;

                    for (int i = 0; i < items.Count; i++)
                    {
                        var folder = items[i] as Folder;
                        if ((folder != null) && _folders.Remove(folder))
                        {
                            i--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }


		/// <summary>
		/// Shows a folder browser owned by the main window. An exact duplicate is rejected with a
		/// message. Otherwise the new folder gets the default notebook's Uid, or the fallback Uid
		/// when none is marked default.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
		    try
		    {
		        using (var fdlg = new System.Windows.Forms.FolderBrowserDialog())
		        {
		            System.Windows.Forms.DialogResult result = fdlg.ShowDialog(BaseController.GetMainIWin32Window());
		            if (result == System.Windows.Forms.DialogResult.OK && !IsDublicateFolderNewCreated(fdlg.SelectedPath))
		            {
		                Notebook defaultNotebook = _notebooks.Find(n => n.IsDefaultNotebook);
		                string notebookUid = defaultNotebook != null ? defaultNotebook.Uid.ToString() : _defaultNotebookUid;
		                _folders.Add(new Folder(notebookUid, fdlg.SelectedPath));
		            }
		        }
		    }
		    catch (Exception ex)
		    {
		        Logger.Instance.Error(ex);
		    }
		}

        /// <summary>
        /// Compares paths exactly, so "C:\Data" and "C:\Data\" count as different here. It shows
        /// the message and returns true on a match; an exception is logged and treated as no
        /// duplicate.
        /// </summary>
        private bool IsDublicateFolderNewCreated(string path)
        {
            try
            {
                if (_folders.FirstOrDefault(f => f.Path == path) != null)
                {
                    MessageBoxController messageBox = MessageBoxController.CreateMessageBoxSmall(_control, Resources.FileImportTab_FolderAlreadyExist,
                        MessageBoxButton.OK);
                    messageBox.ShowDialog();

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Ignores trailing backslashes when comparing and reports a duplicate only when more than
        /// one entry matches, so a single match does not count; exceptions are logged and return
        /// false.
        /// </summary>
        private bool IsDublicateFolder(string path)
        {
            try
            {

                var doubles = _folders.Where(
                    f =>
                    {
                        string p1 = f.Path.TrimEnd('\\');
                        string p2 = path.TrimEnd('\\');
                        return p1 == p2;
                    }).ToList();
                if (doubles.Count > 1)
                {
                    MessageBoxController messageBox = MessageBoxController.CreateMessageBoxSmall(_control, Resources.FileImportTab_FolderAlreadyExist, MessageBoxButton.OK);
                    messageBox.ShowDialog();

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return false;
        }

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
		    try
		    {
                // ControlsEnum is WaterMarkedTextBox. When Escape is held while a path box has
                // focus, the click does not close the dialog and clears _isReallyClose, so the
                // next Closing event is cancelled.
                if (Keyboard.IsKeyDown(Key.Escape) && Keyboard.FocusedElement is ControlsEnum)
                {
                    _isReallyClose = false;
                    return;
                }

                _control.DialogResult = false;
                _control.Close();
            }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                // Same static lock as the lost-focus handler, shared by all dialog instances.
                lock (_syncLock)
                {
                    // Enter pressed inside a path box only commits the edit; it does not save and
                    // close.
                    if (Keyboard.IsKeyDown(Key.Return) && Keyboard.FocusedElement is ControlsEnum)
                    {
                        return;
                    }
                    SaveFolderImport();

                    _control.DialogResult = true;
                    _control.Close();
                }
            }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
		}

		/// <summary>
		/// Writes the folders as hand-built XML, splitting each Path at its first separator of
		/// either kind. For "C:\Data\In", i1=2 and i2=-1, so Min gives -1, Max gives 2, and the
		/// result is root "C:\" and path "Data\In". For "C:/a\b", Min(4,2) gives 2. With no
		/// separator, Root and Path are kept as they are. Path, root and drive values are
		/// XML-escaped.
		/// </summary>
		private void SaveFolderImport()
		{
		    try
		    {
                var builder = new StringBuilder();

                // With _folders null, the builder stays empty and an empty string is saved.
                if (_folders != null)
                {
                    builder.AppendLine("<AUTOIMPORT>");
                    foreach (Folder folder in _folders)
                    {
                        builder.AppendLine("<FOLDER ");
                        builder.AppendFormat(" delete_after_import=\"{0}\" ", folder.DeleteAfterImport);
                        builder.AppendFormat(" notebook=\"{0}\" ", folder.Notebook);
                        if (!string.IsNullOrEmpty(folder.Path))
                        {
                            int i1 = folder.Path.IndexOf("\\");
                            int i2 = folder.Path.IndexOf("/");
                            int index = Math.Min(i1, i2);
                            if (index == -1)
                            {
                                index = Math.Max(i1, i2);
                            }
                            string root = folder.Root;
                            string path = folder.Path;
                            if (index != -1)
                            {
                                // Only local copies are split, so the Folder objects still bound
                                // to the list keep their full Path.
                                root = folder.Path.Substring(0, index + 1);
                                path = folder.Path.Substring(index + 1);
                            }
                            builder.AppendFormat(" path=\"{0}\" ", System.Security.SecurityElement.Escape(path));
                            if (!string.IsNullOrEmpty(root))
                            {
                                builder.AppendFormat(" root=\"{0}\" ", System.Security.SecurityElement.Escape(root));
                            }
                            if (!string.IsNullOrEmpty(folder.Drive))
                            {
                                builder.AppendFormat(" drive=\"{0}\" ", System.Security.SecurityElement.Escape(folder.Drive));
                            }
                        }
                        builder.AppendFormat(" recursive=\"{0}\" ", folder.Recursive);
                        builder.AppendLine(" />");
                    }
                    builder.AppendLine("</AUTOIMPORT>");
                }

                Facade.FolderImportManager.SaveConfig(builder.ToString());
            }
	        catch (Exception ex)
	        {
	            Logger.Instance.Error(ex);
	        }
		}

		#endregion Events

		#region Static

		private static readonly object _syncLock = new object();

		/// <summary>
		/// Builds the dialog window with the given owner and returns the controller it exposes; the
		/// caller then calls ShowDialog on it.
		/// </summary>
		public static AutoUpdateFolderDialogController CreateDialog(Window owner)
		{
			var control = new AutoUpdateFolderDialog();
			control.Owner = owner;
		    return control.Controller;
		}

		public bool? ShowDialog()
		{
			// Puts initial focus on the Add button before showing the dialog modally.
			_control.btnAdd.Focus();
			return _control.ShowCustomDialog();
		}
		#endregion Static
	}
}
