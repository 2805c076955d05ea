/*
 * Drives the editor's right-click menu (cmGeneral) for ChromeControl. When ChromeWrapper raises
 * ShowContextMenu, ChromeWrapper_ShowContextMenu rebuilds the menu and then opens it. It adds
 * spelling suggestions at the top and fills Open With. It shows the picture, PDF or audio submenu
 * that matches the clicked resource, and enables items from the note and selection state. Each
 * leaf ChromeMenuItem present at construction is routed to ContextMenuItem_Click, which dispatches
 * on the sender to dialogs, AppCommands calls or editor commands. A note switch makes InitNote
 * queue a background task that collects open-with associations for the note's resource extensions
 * into CurrentAssociations, which PopulateOpenWithItem then reads or extends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evernote.Common.Logging;
using Evernote.Core;
using Evernote.Core.Entities;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects.PDFView;
using Evernote.Core.TaskProcessorCore;
using Evernote.UI.Controllers;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Properties;
using Evernote.UI.Utils;
using FontDialogSample;
using Microsoft.Win32;

namespace Evernote.UI.UIControllers
{
	public class ChromeContextMenuController : BaseController<UI.Controls.ChromeControl>
	{
		/// <summary>
		/// Keys for the custom events' delegates in _handlerList. Lookup is by object identity, so
		/// the add/remove accessors and the places that raise the events must use the same static
		/// field.
		/// </summary>
		private static readonly object EncryptKey = new object();
		private static readonly object DecryptKey = new object();
		private static readonly object EncryptionHrefChangedKey = new object();

		//Object to sync access for current controller instance
		private object _sync = new object();
		
		//Object to sync access for assiciations task
		private object _syncAssocTask = new object();
		
		/// <summary>
		/// This only filters the Save As dialog's list. _dialog_FileOk picks the save format from
		/// the extension of the name the user actually chooses.
		/// </summary>
		private const string OpenDialogFilter = "Image Files(*.jpg; *.jpeg; *.gif; *.bmp)|*.jpg; *.jpeg; *.gif; *.bmp";
		/// <summary>
		/// Number of entries AddSpellSuggestions inserted at the top of cmGeneral on the last
		/// opening: suggestions, two separators and the add-to-dictionary item. The next opening
		/// removes exactly this many items from index 0.
		/// </summary>
		private int _suggestionsCount = 0;
		
		/// <summary>
		/// Editor controller used for selection queries, resource editing and PDF tooltips. Dispose
		/// sets it to null.
		/// </summary>
		ChromeController _chromeController;
		
		/// <summary>
		/// Used to store associcaions for supported extensions.
		/// </summary>
		private System.Collections.Hashtable _currentAssociations;
		
		/// <summary>
		/// Used to store associations for one note content.
		/// </summary>
		public System.Collections.Hashtable CurrentAssociations
		{
			get
			{
				System.Collections.Hashtable associations;
				// The lock covers only reading or replacing the reference. Calls made on the
				// returned table, such as Clear or the indexer in PopulateOpenWithItem, run
				// outside it.
				lock (_sync)
				{
					associations = _currentAssociations;
				}
				return associations;
			}
			set
			{
				lock (_sync)
				{
					_currentAssociations = value;
				}
			}
		}

		/// <summary>
		/// The latest associations task. It is replaced only when a different note UID arrives or
		/// no task exists yet. It is assigned under _syncAssocTask, the same lock
		/// PopulateOpenWithItem holds while it waits on the task.
		/// </summary>
		private GetOpenWithAssociationsTask _getAssociationsTask;
		/// <summary>
		/// UID of the note the current task was built for. It starts at 0, so a note with UID 0
		/// gets a task only through the null check on _getAssociationsTask.
		/// </summary>
		private int _previousNoteUID;

		/// <summary>
		/// Raised by ContextMenuItem_Click when cmEncrypt is clicked.
		/// </summary>
		public event Action Encrypt
		{
			add { _handlerList.AddHandler(EncryptKey, value); }
			remove { _handlerList.RemoveHandler(EncryptKey, value); }
		}

		/// <summary>
		/// The argument is true for cmDecryptPermanently and false for cmShowEncrypted.
		/// </summary>
		public event Action<bool> Decrypt
		{
			add { _handlerList.AddHandler(DecryptKey, value); }
			remove { _handlerList.RemoveHandler(DecryptKey, value); }
		}

		/// <summary>
		/// Raised while the menu is being built over an encrypted image, with the DataContext note
		/// and the image source.
		/// </summary>
		public event Action<Note, string> EncryptionHrefChanged
		{
			add { _handlerList.AddHandler(EncryptionHrefChangedKey, value); }
			remove { _handlerList.RemoveHandler(EncryptionHrefChangedKey, value); }
		} 
		
		/// <summary>
		/// Subscribes to the wrapper's ShowContextMenu, the menu's Opened/Closed events,
		/// OnOpenWithClick and NoteController's DisplayNoteChanging. Dispose detaches
		/// DisplayNoteChanging and OnOpenWithClick itself; the AddHandler and AddClickHandler
		/// registrations go through BaseController.
		/// </summary>
		public ChromeContextMenuController(UI.Controls.ChromeControl control, ChromeController chromeController)
			: base(control)
		{
			_chromeController = chromeController;
			
			//register for context menu events
			_control.Controller.ChromeWrapper.ShowContextMenu += ChromeWrapper_ShowContextMenu;
			
			AddHandler(_control.cmGeneral, ContextMenu.OpenedEvent, cmGeneral_Opened);
			AddHandler(_control.cmGeneral, ContextMenu.ClosedEvent, cmGeneral_Closed);

			_control.OnOpenWithClick += _control_OnOpenWithClick;

			// Attaches ContextMenuItem_Click to the leaf items present now. Items created later,
			// such as spelling suggestions, attach their own handlers.
			SetMenuHandler(control.cmGeneral.Items);

			UI.Controllers.NoteController.Instance.DisplayNoteChanging += NoteController_DisplayNoteChanging;
		}

		/// <summary>
		/// Gives the opened menu keyboard focus. ChromeWrapper_ShowContextMenu put focus on the
		/// browser host just before opening, and cmGeneral_Closed hands it back.
		/// </summary>
		void cmGeneral_Opened(object sender, RoutedEventArgs e)
		{
			_control.cmGeneral.Focus();
		}

		/// <summary>
		/// Any exception, including one from base.Dispose, is logged and not rethrown.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				UI.Controllers.NoteController.Instance.DisplayNoteChanging -= NoteController_DisplayNoteChanging;
				if (Control != null)
				{
					_control.OnOpenWithClick -= _control_OnOpenWithClick;
					
					_chromeController = null;
					_control = null;
				}
				base.Dispose();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Handles a click on a generated Open With entry, whose DataContext is the OpenWithOption.
		/// cmGeneral.Tag still holds the imageSrc stored when the menu opened. That source is
		/// lowercased and passed, with the option's command line, to EditResource. Clicks whose
		/// source is not a MenuItem with an option, or made while Tag is null, are ignored.
		/// </summary>
		void _control_OnOpenWithClick(object sender, RoutedEventArgs e)
		{
			try
			{
				MenuItem item = e.OriginalSource as MenuItem;
				if (item != null)
				{
					OpenWithOption option = item.DataContext as OpenWithOption;
					if (option != null)
					{
						if (_control.cmGeneral.Tag != null)
						{
							string href = (string)_control.cmGeneral.Tag;
							href = href.ToLower();

							_chromeController.EditResource(href, option.CommandLine);

							// Stops the routed click from bubbling further up the menu tree.
							e.Handled = true;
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
		/// Moves focus back to the controller only if the native browser host still has it. Open
		/// With is then emptied so stale options cannot linger; PopulateOpenWithItem refills it on
		/// the next opening.
		/// </summary>
		private void cmGeneral_Closed(object sender, RoutedEventArgs e)
		{
			try
			{
				if (_control.Controller != null && !_control.Controller.Disposed)
				{
					//when closing the menu, ensure that the ContentPanel will have the keyboard focus
					if (Keyboard.FocusedElement == _control.Controller.ChromiumHwndHost)
					{
						_control.Controller.Focus();
					}
				}

				if (_control.miOpenWith != null && _control.miOpenWith.Items != null)
				{
					_control.miOpenWith.Items.Clear();
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Rebuilding associations when the displayed note changes lets the lookup run in the
		/// background before any menu is opened.
		/// </summary>
		private void NoteController_DisplayNoteChanging(Note note)
		{
			InitNote(note);
		}

		/// <summary>
		/// Clears the shared table in place, which may be the very object a finished task returned.
		/// </summary>
		private void ClearAssociations()
		{
			if (CurrentAssociations != null)
			{
				CurrentAssociations.Clear();
			}
		}

		/// <summary>
		/// Queues one GetOpenWithAssociationsTask per note. Extensions get a leading dot to match
		/// the dotted form Path.GetExtension yields when the menu opens: a resource with Extension
		/// "pdf" becomes ".pdf". Showing the same UID again while a task exists queues nothing.
		/// </summary>
		private void GetOpenWithItems(Note note)
		{
			if (note != null && note.Resources != null && note.Resources.Count > 0)
			{
				// A note without resources queues nothing and leaves the task and _previousNoteUID
				// unchanged. PopulateOpenWithItem may then wait on the previous note's task.
				if (note.Uid != _previousNoteUID || _getAssociationsTask == null)
				{
					_previousNoteUID = note.Uid;
					var extensions = note.Resources.Select(r => '.' + r.Extension).ToArray();
					
					lock (_syncAssocTask)
					{
						_getAssociationsTask = new GetOpenWithAssociationsTask(extensions);
					}
					// Priority and the completion handler are set before PushTask, so the handler
					// is attached before the processor can run the task.
					_getAssociationsTask.Priority = TaskPrioirty.High;
					_getAssociationsTask.ExecuteCompleted += AssociationsTask_ExecuteCompleted;

					TaskProcessorController.Instance.PushTask(_getAssociationsTask);
				}
			}	
		}

		/// <summary>
		/// Replaces CurrentAssociations with the task's result. A result that is not a Hashtable
		/// turns into null through the `as` cast, and PopulateOpenWithItem then creates a fresh
		/// table when it caches.
		/// </summary>
		private void AssociationsTask_ExecuteCompleted(Task arg1, TaskFinishEventArgs arg2)
		{
		    try
		    {
                CurrentAssociations = arg2.Result as System.Collections.Hashtable;
		    }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
		}
		
		/// <summary>
		/// FileOk handler of the picture Save As dialog. It fetches the original bytes for the URL
		/// kept in cmPictureSaveAs.CommandParameter, decodes them with System.Drawing and
		/// re-encodes them by the chosen extension: bmp, png, gif, jpg/jpeg. Any other extension
		/// falls back to JPEG. Example: "photo.PNG" splits to "PNG", is lowercased to "png" and is
		/// saved as PNG.
		/// </summary>
		private void _dialog_FileOk(object sender, CancelEventArgs e)
		{
			SaveFileDialog dialog = (SaveFileDialog)sender;
			try
			{
				string src = _control.cmPictureSaveAs.CommandParameter as string;

				//find resource by url (html never gets out of DB scope)
				byte[] resourceContents = _control.Controller.GetResourceContents(src);

				// A name with no dot yields the whole name here. It matches no branch, so the
				// image is saved as JPEG.
				string ext = dialog.SafeFileName.Split('.').LastOrDefault();
				ext = ext.ToLower();
				ImageFormat format = ImageFormat.Jpeg;

				if (ext == "bmp")
				{
					format = ImageFormat.Bmp;
				}
				else if (ext == "png")
				{
					format = ImageFormat.Png;
				}
				else if (ext == "jpg" || ext == "jpeg")
				{
					format = ImageFormat.Jpeg;
				}
				else if (ext == "gif")
				{
					format = ImageFormat.Gif;
				}

				if (format == null)
				{
					return;
				}

				// GDI+ needs the source stream open while an image read with FromStream is in use,
				// so Save runs inside the using block.
				using (MemoryStream stream = new MemoryStream(resourceContents))
				{
					System.Drawing.Image image = System.Drawing.Image.FromStream(stream);
					image.Save(dialog.FileName, format);
				}

			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// Walks the menu tree recursively. An item with children is only a container, so it gets
		/// no click handler itself, only its leaves do. Entries that are not ChromeMenuItem, such
		/// as separators, are skipped.
		/// </summary>
		private void SetMenuHandler(ItemCollection collection)
		{
			try
			{
				if (collection != null)
				{
					foreach (object obj in (collection))
					{
						ChromeMenuItem item = obj as ChromeMenuItem;
						if (item != null)
						{
							if (item.HasItems)
							{
								SetMenuHandler(item.Items);
							}
							else
							{
								AddClickHandler(item, ContextMenuItem_Click);
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}
		
		/// <summary>
		/// The same cmGeneral is reused for every right-click, so each flag an earlier opening
		/// changed must be set again here. The steps run in order: suggestions are inserted, the
		/// encrypted flag sets the generic visibility of top-level items, and then specific items
		/// are overridden. Those overrides cover the encrypt item, the media submenus, the editing
		/// items and the table items. Only after all that is the menu opened. Any exception is
		/// logged, and the menu then stays closed.
		/// </summary>
		private void ChromeWrapper_ShowContextMenu(int x, int y, ContextMenuMediaType type, string href, string imageSrc, 
			string selctedText, string misspeledWord)
		{
			//removes suggestions from previous contextmenu raising
			try
			{
				// Tag keeps the clicked resource source for OpenResource and for the Open With
				// click handler.
				_control.cmGeneral.Tag = imageSrc;
				// Suggestions apply only to text. A non-empty word is trimmed and kept only when
				// no image was clicked. Example: " teh " with a null imageSrc becomes "teh"; with
				// any imageSrc it becomes null, and AddSpellSuggestions only removes the old
				// entries.
				misspeledWord = string.IsNullOrEmpty(misspeledWord)? null: misspeledWord.Trim();
				misspeledWord = string.IsNullOrEmpty(imageSrc) ? misspeledWord : null;
				
				AddSpellSuggestions(misspeledWord);

				// Only image media can count as encrypted. Subscribers to EncryptionHrefChanged
				// are told about such an image before the menu is built.
				bool isEncrypted = type == ContextMenuMediaType.MediaTypeImage && Resource.IsCrypt(imageSrc);
				Action<Note, string> encryptionHrefChanged = (Action<Note, string>)_handlerList[EncryptionHrefChangedKey];
				if (isEncrypted && encryptionHrefChanged != null)
				{
					encryptionHrefChanged((Note)_control.DataContext, imageSrc);
				}

				bool isAttachment = type == ContextMenuMediaType.MediaTypeImage && !isEncrypted && !Resource.IsTodoItem(imageSrc);

				// Sets the hyperlink submenu state from the link helper for the current selection.
				InitHyperlinkMenu(type, href);

				bool isHyperlink = !string.IsNullOrEmpty(href);

				// Top-level pass. Over an encrypted image, only items whose CommandParameter is
				// "decrypt" are shown and separators are hidden. Otherwise those items are hidden
				// and everything else is shown. Submenu items are not touched here.
				foreach (object obj in _control.cmGeneral.Items)
				{
					ChromeMenuItem item = obj as ChromeMenuItem;
					if (item != null)
					{
						bool visibility = true;
						var decrypt = item.CommandParameter != null && item.CommandParameter.ToString() == "decrypt";
						visibility &= isEncrypted ? decrypt : !decrypt;
						item.Visibility = visibility ? Visibility.Visible : Visibility.Collapsed;


						// The encrypt item is hidden when an image was clicked, or when the
						// selected HTML contains an img whose src starts with the given prefix.
						if (item == _control.cmEncrypt)
						{
							var selectedHTML = _chromeController.ChromeWrapper.GetSelectedHTML();
							if (!string.IsNullOrEmpty(selectedHTML)
								&& selectedHTML.Contains(@"<img src=""en-resource://database/pprotect"))
							{
								item.Visibility = Visibility.Collapsed;
							}
							else
							{
								item.Visibility = type == ContextMenuMediaType.MediaTypeImage ? Visibility.Collapsed : Visibility.Visible;
							}
						}

					}
					else if (obj is Separator)
					{
						((Separator)obj).Visibility = isEncrypted ? Visibility.Collapsed : Visibility.Visible;
					}
				}

				bool isPDF = false;

				bool isMusic = false;

				bool indentDisabled = _chromeController.IndentDisabled();

				bool listEnabled = AppCommands.Instance.ListEnabled();

				if (isAttachment)
				{
					// The extension is lowercased before it is used as a key for Open With and for
					// the MIME lookup.
					string extension = Path.GetExtension(imageSrc).ToLower();
					try
					{
						// An Open With failure is logged and does not stop the rest of the menu
						// from being built.
						PopulateOpenWithItem(extension);
					}
					catch (Exception ex)
					{
						Logger.Instance.Error(ex);
					}
					_control.miOpen.Visibility = Visibility.Visible;
					_control.sepOpenMenu.Visibility = Visibility.Visible;

					// The MIME type reclassifies the attachment. Audio and PDF get their own
					// submenus and clear isAttachment. Images keep it, which shows the picture
					// submenu. Anything else clears it, so no media submenu appears, but Open and
					// Open With stay visible.
					string mimeType = Resource.GetMimeType(extension);
					if (Resource.MimeIsAudio(mimeType))
					{
						isAttachment = false;
						isMusic = true;
						_control.cmMusic.CommandParameter = imageSrc;
					}
					else if (Resource.MimeIsPdf(mimeType))
					{
						isAttachment = false;
						isPDF = true;

						int resourceId, pageNo;
						// Pages are numbered from zero here. Example: with 3 pages and pageNo 2,
						// Next is disabled and Previous enabled; with pageNo 0 it is the reverse.
						// These enabled states are the bounds SetPdfPage relies on.
						int uId = Resource.GetResourceIdFromUrl(imageSrc, out resourceId, out pageNo);

						// When the document is not loaded, both arrows are disabled and
						// cmPDF.CommandParameter keeps its previous value.
						PDFDocument document = Facade.PDFDocumentManager.Get(uId);
						if (document != null)
						{
							int pageCount = document.PageCount;

							_control.cmPDFNext.IsEnabled = (pageNo < pageCount - 1);
							_control.cmPDFPrevious.IsEnabled = (pageNo != 0);

							_control.cmPDF.CommandParameter = imageSrc;
							_chromeController.HidePdfToolTip();
						}
						else
						{
							_control.cmPDFNext.IsEnabled = false;
							_control.cmPDFPrevious.IsEnabled = false;
						}
						// The searchable-PDF save is offered only when the resource has
						// alternative data, which OnSavePdfDocument later loads.
						_control.cmPDFSaveSearchablePdfAs.IsEnabled = Facade.ResourceManager.HasAlternativeResources(uId);
					}
					else if (Resource.MimeIsImage(mimeType))
					{
						_control.cmPictureSaveAs.CommandParameter = imageSrc;
					}
					else
					{
						isAttachment = false;
					}
				}
				else
				{
					// Over text, links or encrypted images, the whole Open block is hidden.
					_control.miOpen.Visibility = Visibility.Collapsed;
					_control.miOpenWith.Visibility = Visibility.Collapsed;
					_control.sepOpenMenu.Visibility = Visibility.Collapsed;
				}
				

				//set visibility for picture menu
				_control.cmPicture.Visibility = isAttachment ? Visibility.Visible : Visibility.Collapsed;
				_control.cmPDF.Visibility = isPDF ? Visibility.Visible : Visibility.Collapsed;
				_control.cmMusic.Visibility = isMusic ? Visibility.Visible : Visibility.Collapsed;

				// With an encrypted image, cmList keeps the visibility the generic loop gave it.
				if (!isEncrypted)
				{
					_control.cmIndent.Visibility = !indentDisabled ? Visibility.Visible : Visibility.Collapsed;
					_control.cmList.Visibility = listEnabled ? Visibility.Visible : Visibility.Collapsed;
				}
				else
				{
					_control.cmIndent.Visibility = Visibility.Collapsed;
				}

				// Editing items need a note in DataContext that is not deleted.
				bool isNoteOpened = CurrentNote != null && !CurrentNote.IsDeletedNote;

				// Cut needs a selection and an editable note. Copy further down needs only a
				// selection, so it also works in deleted notes.
				_control.cmCut.IsEnabled = isNoteOpened && !string.IsNullOrEmpty(_chromeController.ChromeWrapper.GetSelectedHTML());

				_control.cmFont.IsEnabled = isNoteOpened && AppCommands.Instance.FontDialogEnabled(_chromeController);

				// Paste state comes from the editor of the focused note view, taken from
				// NoteViewController, and not from _chromeController.
				var focusedController = NoteViewController.GetFocusedNoteController();
				var editor = focusedController.CurrentNoteEditor;
				_control.cmPaste.IsEnabled = isNoteOpened && AppCommands.Instance.CanPaste(editor, indentDisabled);
				_control.cmPastePlain.IsEnabled = isNoteOpened && editor.SupportPaste(Clipboard.GetDataObject())
				    && AppCommands.Instance.CanPasteAsPlainText();

				_control.cmSelectall.IsEnabled = _chromeController.ChromeWrapper.CanSelectAll();

				_control.cmCopy.IsEnabled = !string.IsNullOrEmpty(_chromeController.ChromeWrapper.GetSelectedHTML());

				// The chained assignment gives every listed item the same value, isNoteOpened.
				_control.cmAlign.IsEnabled = _control.cmNumberedList.IsEnabled = _control.cmBulletedList.IsEnabled = 
                    _control.cmInsertTable.IsEnabled = _control.cmAttachFiles.IsEnabled = _control.cmList.IsEnabled =
                    _control.cmIndent.IsEnabled = _control.cmToDo.IsEnabled = _control.cmHorizontalRule.IsEnabled = isNoteOpened;

			    _control.cmInsertTable.Visibility = (!isEncrypted && !isHyperlink) ? Visibility.Visible : Visibility.Collapsed;
				_control.cmAttachFiles.Visibility = (!isEncrypted && !indentDisabled && !isHyperlink) ? Visibility.Visible : Visibility.Collapsed;
				_control.cmHorizontalRule.Visibility = (!isEncrypted && !isHyperlink) ? Visibility.Visible : Visibility.Collapsed;
				_control.cmToDo.Visibility = (!isEncrypted && !indentDisabled && !isHyperlink) ? Visibility.Visible : Visibility.Collapsed;

				// Row and column items appear only while the selection is inside a table.
				Visibility selectionInsideTableVisibility = isNoteOpened && _chromeController.ChromeWrapper.SelectionInsideTable() ? Visibility.Visible : Visibility.Collapsed;
				_control.cmAddTableRow.Visibility = _control.cmRemoveTableRow.Visibility = _control.cmAddTableColumn.Visibility =
				_control.cmRemoveTableColumn.Visibility = selectionInsideTableVisibility;
				
				// Without a note, the check-all and uncheck-all items keep their earlier enabled
				// state.
				if (CurrentNote != null)
				{
					var imgs = _chromeController.ChromeWrapper.GetImageCollection();
					_control.cmCheckAll.IsEnabled = _control.cmUncheckAll.IsEnabled = AppCommands.Instance.HasToDoItems(imgs);
				}
				
				_control.cmEncrypt.IsEnabled = AppCommands.Instance.EncryptionChromeContextMenuEnabled(_chromeController, CurrentNote);

				_control.cmShowEncrypted.IsEnabled = _control.cmDecryptPermanently.IsEnabled = isNoteOpened;

				// Focus goes to the native host before opening. cmGeneral_Closed compares focus
				// against this host to decide whether to hand focus back to the controller.
				_control.Controller.ChromiumHwndHost.Focus();

				_control.cmGeneral.IsOpen = true;
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Visibility comes from LinkEnabled. When a helper exists and a link operation is
		/// possible, the add/edit item is labelled Insert or Edit according to CanAdd and carries
		/// the helper as CommandParameter. ContextMenuItem_Click reads that parameter and then
		/// clears it.
		/// </summary>
		private void InitHyperlinkMenu(ContextMenuMediaType type, string href)
		{
			var linkHelper = HtmlActionHelper.GetHtmlLinkHelper(_chromeController.ChromeWrapper);
			_control.cmHyperlink.Visibility = _chromeController.LinkEnabled(linkHelper)? Visibility.Visible: Visibility.Collapsed;
			if (linkHelper != null)
			{
				var res = linkHelper.Value;
				if (res.CanDoLinkOperation)
				{
					_control.cmRemoveHyperlink.IsEnabled = res.CanRemove;
					_control.cmAddOrEditHyperlink.IsEnabled = res.CanAdd | res.CanEdit;
					_control.cmAddOrEditHyperlink.Header = res.CanAdd ? Evernote.UI.Properties.Resources.ChromeContextMenu_Insert :
						Evernote.UI.Properties.Resources.ChromeContextMenu_Edit;
					_control.cmAddOrEditHyperlink.CommandParameter = res;
				}
				_control.cmHyperlink.IsEnabled = res.CanDoLinkOperation && !CurrentNote.IsDeletedNote;
			}
		}

		/// <summary>
		/// Finds open-with options for one dotted extension. If a task was queued, it waits for it
		/// and reads CurrentAssociations. On a miss, or with no task, it queries OpenWith
		/// synchronously and caches the result under the extension, creating the table if needed.
		/// Example: a ".docx" missing from the task result is looked up once, and later openings
		/// reuse it until a note switch clears the table.
		/// </summary>
		private void PopulateOpenWithItem(string extension)
		{
			List<OpenWithOption> options = null;
			bool associationsAlredyExist = false;
			if (_getAssociationsTask != null)
			{
				lock (_syncAssocTask)
				{
					if (!_getAssociationsTask.IsCompleted)
					{
						// WaitOne runs while the lock is held, so GetOpenWithItems cannot swap in
						// a new task during the wait.
						_getAssociationsTask.WaitOne();
					}
				}
				
				if (CurrentAssociations.ContainsKey(extension))
				{
					options = CurrentAssociations[extension] as List<OpenWithOption>;
					associationsAlredyExist = true;
				}
			}

			if (!associationsAlredyExist)
			{
				OpenWith openWith = new OpenWith(extension);
				options = openWith.GetOpenWithOptions();
				if (CurrentAssociations == null)
				{
					CurrentAssociations = new System.Collections.Hashtable();
				}
				CurrentAssociations[extension] = options;
			}
			
			// Cleared on every call, so options from the previous attachment never mix in. An
			// empty or null list hides the submenu.
			_control.miOpenWith.Items.Clear();

			if (options != null && options.Count > 0)
			{
				foreach (var option in options)
				{
					_control.miOpenWith.Items.Add(option);
				}
				_control.miOpenWith.Visibility = Visibility.Visible;
			}
			else
			{
				_control.miOpenWith.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Removes the previous opening's entries from the top; each RemoveAt(0) shifts the rest
		/// up. Then, when spell-as-you-type is on and suggestions exist, it inserts them above the
		/// fixed items. Each suggestion goes in at index 0, so the last one ends up first. For
		/// suggestions A, B the top becomes B, A, separator, Add to dictionary, separator, and
		/// _suggestionsCount is 5.
		/// </summary>
		private void AddSpellSuggestions(string misspeledWord)
		{
			for (int i = 0; i < _suggestionsCount; i++)
				_control.cmGeneral.Items.RemoveAt(0);
			_suggestionsCount = 0;

			if (!string.IsNullOrEmpty(misspeledWord) && SpellCheckController.EnableCheckSpellingAsYouType)
			{
				List<string> suggestions = null;
				try
				{
					suggestions = SpellCheckController.Instance.CrossLanguageSuggest(misspeledWord);
				}
				catch (Exception e)
				{
					Logger.Instance.Error(e);
				}

				if (suggestions != null && suggestions.Count > 0)
				{
					foreach (var suggestion in suggestions)
					{
						ChromeMenuItem item = new ChromeMenuItem();
						AddClickHandler(item, suggestionMenuItem_Click);
						item.Header = suggestion;
						item.FontWeight = FontWeights.Bold;
						_control.cmGeneral.Items.Insert(0, item);
						_suggestionsCount++;
					}
					_control.cmGeneral.Items.Insert(suggestions.Count, new Separator());
					_suggestionsCount++;

					ChromeMenuItem addItem = new ChromeMenuItem();
					AddClickHandler(addItem, AddToDictionaryClick);
					addItem.Header = Evernote.UI.Properties.Resources.ChromeMenu_AddToDictionary;
					// ChromeCoreValue carries the word that AddToDictionaryClick adds.
					addItem.ChromeCoreValue = misspeledWord;
					_control.cmGeneral.Items.Insert(_suggestionsCount++, addItem);
					_control.cmGeneral.Items.Insert(_suggestionsCount++, new Separator());

				}
			}
		}

		/// <summary>
		/// The suggestion's header text replaces the misspelled word in the editor.
		/// </summary>
		void suggestionMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				_control.Controller.ChromeWrapper.ReplaceMisspeledWordText(((MenuItem)sender).Header.ToString());
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// The marker is removed from the editor first, then the word is added to the spelling
		/// dictionary.
		/// </summary>
		void AddToDictionaryClick(object sender, RoutedEventArgs e)
		{
			try
			{
				_control.Controller.ChromeWrapper.RemoveMisspelledMarker();
				SpellCheckController.Instance.Add(((ChromeMenuItem)sender).ChromeCoreValue);
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}
		
		/// <summary>
		/// The three steps must run in this order: seed the dialog from the selection, which
		/// records InitStyle, then show it, then apply only what differs from InitStyle.
		/// </summary>
		public void ShowFontDialog()
		{
			var controller = FontChooserDialogController.CreateDialog(GetParentWindow());

			InitFontChooserSelectionStyle(controller.Control);
			controller.ShowDialog();
			UpdateSelectedTextWithNewFont(controller);
		}

		/// <summary>
		/// Builds a SelectionStyle from the dialog result and compares each attribute with
		/// InitStyle. Only attributes that differ become toggle or set commands, so unchanged
		/// attributes are never re-sent. A null controller or Result does nothing.
		/// </summary>
		private void UpdateSelectedTextWithNewFont(FontChooserDialogController fontChooserController)
		{
			try
			{
				if (fontChooserController == null || fontChooserController.Result == null)
				{
					return;
				}

				FontChooserDialogController.FontChooserResult fontResult = fontChooserController.Result;
				SelectionStyle style = new SelectionStyle();

				style.HasBold = fontResult.HasBold;
				style.HasItalic = fontResult.HasItalic;
				style.HasUnderline = fontResult.HasUnderline;
				style.HasStrikeout = fontResult.HasStrikeout;

				DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();
				string fontName = fontResult.FontFamily;
				// A family matching the default font is stored under the default font's Name and
				// flagged DefaultFontFamily. This matches the form the original style can carry.
				if (DefaultFont.IsMatch(fontName))
				{
					style.FontFamily = defaultFont.Name;
					style.DefaultFontFamily = true;
				}
				else
				{
					style.FontFamily = fontName;
				}

				// The point size is mapped to the editor's size value through the FontSizes table.
				// A size with no matching Pt entry leaves FontSize null.
				style.FontSize = null;
				if (fontResult.FontSize.HasValue)
				{
					var sizeInPoints = (double)fontResult.FontSize.Value;
					var fontSize = AppCommands.Instance.FontSizes.Find(fs => sizeInPoints == fs.Pt);
					if (fontSize != null)
						style.FontSize = AppCommands.Instance.FontSizes.GetChromeFontSize(fontSize);
				}

				style.ForeColor = string.Empty;

				// The stylable controller records the last font family and size applied here.
				StylableChromeController controller = ExistingControllers.Instance.GetController<StylableChromeController>();

				SelectionStyle orgStyle = fontChooserController.Control.InitStyle;

				if (style.HasBold != orgStyle.HasBold)
				{
					_control.Controller.ExecuteCommand(EditorCommands.ToggleBold, string.Empty);
				}

				if (style.HasItalic != orgStyle.HasItalic)
				{
					_control.Controller.ExecuteCommand(EditorCommands.ToggleItalic, string.Empty);
				}

				// When both decorations change, the commands that turn one off are sent before
				// those that turn one on. Example: the original has underline only and the new
				// style has strikethrough only, so ToggleUnderline runs first, then Strikethrough.
				if (style.HasUnderline != orgStyle.HasUnderline && style.HasStrikeout != orgStyle.HasStrikeout)
				{
					if (!style.HasUnderline)
						_control.Controller.ExecuteCommand(EditorCommands.ToggleUnderline, string.Empty);
					if (!style.HasStrikeout)
						_control.Controller.ExecuteCommand(EditorCommands.Strikethrough, string.Empty);

					if (style.HasUnderline)
						_control.Controller.ExecuteCommand(EditorCommands.ToggleUnderline, string.Empty);
					if (style.HasStrikeout)
						_control.Controller.ExecuteCommand(EditorCommands.Strikethrough, string.Empty);
				}
				else
				{
					if (style.HasUnderline != orgStyle.HasUnderline)
					{
						_control.Controller.ExecuteCommand(EditorCommands.ToggleUnderline, string.Empty);
					}

					if (style.HasStrikeout != orgStyle.HasStrikeout)
					{
						_control.Controller.ExecuteCommand(EditorCommands.Strikethrough, string.Empty);
					}
				}

				if (style.FontFamily != orgStyle.FontFamily || style.DefaultFontFamily != orgStyle.DefaultFontFamily)
				{
					// A default font name is sent as defaultFont.GetStyle(fontName) instead of the
					// raw name.
					if (defaultFont.IsDefaultFont(fontName))
					{
						_control.Controller.ExecuteCommand(EditorCommands.FontName, defaultFont.GetStyle(fontName));
					}
					else
					{
						_control.Controller.ExecuteCommand(EditorCommands.FontName, fontName);
					}
					controller.PreviousFontFamily = fontName;
				}


				if (style.FontSize != orgStyle.FontSize)
				{
					_control.Controller.ExecuteCommand(EditorCommands.FontSize, style.FontSize);
					controller.PreviousFontSize = style.FontSize;
				}
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// Seeds the dialog from the current selection style and stores that style as InitStyle,
		/// the baseline UpdateSelectedTextWithNewFont compares against.
		/// </summary>
		private void InitFontChooserSelectionStyle(FontChooser fontChooser)
		{
			try
			{
				if (fontChooser == null) return;

				var style = _control.Controller.ChromeWrapper.GetSelectionStyle();
				fontChooser.InitStyle = style;

				try
				{
					// The decoration handlers are detached while the check boxes are set, so
					// seeding them does not fire textDecorationCheckStateChanged. The finally
					// block reattaches them even if setting a box throws.
					fontChooser.underlineCheckBox.Checked -= fontChooser.textDecorationCheckStateChanged;
					fontChooser.underlineCheckBox.Unchecked -= fontChooser.textDecorationCheckStateChanged;
					fontChooser.strikethroughCheckBox.Checked -= fontChooser.textDecorationCheckStateChanged;
					fontChooser.strikethroughCheckBox.Unchecked -= fontChooser.textDecorationCheckStateChanged;

					fontChooser.underlineCheckBox.IsChecked = style.HasUnderline;
					fontChooser.strikethroughCheckBox.IsChecked = style.HasStrikeout;
				}
				finally
				{
					fontChooser.underlineCheckBox.Checked += fontChooser.textDecorationCheckStateChanged;
					fontChooser.underlineCheckBox.Unchecked += fontChooser.textDecorationCheckStateChanged;
					fontChooser.strikethroughCheckBox.Checked += fontChooser.textDecorationCheckStateChanged;
					fontChooser.strikethroughCheckBox.Unchecked += fontChooser.textDecorationCheckStateChanged;
				}

				string fontName = string.Empty;
				FontFamilyListItem fontFamilyItem = null;

				var source = (IEnumerable<FontFamilyListItem>)fontChooser.fontFamilyList.ItemsSource;

				// The name is normalized. For the default family it is swapped for the default
				// font's description, the text the list shows. Without a matching list entry, the
				// text box still shows the name but nothing is selected.
				if (!string.IsNullOrEmpty(style.FontFamily))
				{
					fontName = DefaultFont.NormalizDescr(style.FontFamily);
					if (style.DefaultFontFamily)
					{
						DefaultFont defaultFont = ApplicationContext.GetDefaultFontFamily();

						if (fontName.ToLower() == defaultFont.Name.ToLower())
							fontName = defaultFont.Descr;
					}

					foreach (var fontFamily in source)
					{
						if (fontFamily.Text == fontName)
						{
							fontFamilyItem = fontFamily;
							break;
						}
					}
				}

				fontChooser.fontFamilyTextBox.Text = fontName;
				fontChooser.fontFamilyList.SelectedItem = fontFamilyItem;

				string fontSize = string.Empty;
				FontSizeListItem fontSizeListItem = null;

				// The editor size is converted to its point value as text and matched against the
				// size list. If no entry matches, nothing is selected.
				if (!string.IsNullOrEmpty(style.FontSize))
				{
					var fontSizes = AppCommands.Instance.FontSizes;
					var fs = fontSizes.GetFontSize(style.FontSize, FontSizes.RetValue.Chrome);
					if (fs != null)
						fontSize = fs.Pt.ToString();
						
					foreach (FontSizeListItem item in fontChooser.sizeList.Items)
					{
						if (item.Text == fontSize)
						{
							fontSizeListItem = item;
							break;
						}
					}
				}

				fontChooser.sizeList.SelectedItem = fontSizeListItem;

				fontChooser.Bold = style.HasBold;
				fontChooser.Italic = style.HasItalic;
				// Refreshes the typeface selection after Bold and Italic are set.
				fontChooser.InvalidateTypefaceListSelection();
			}
			catch (Exception ex)
			{
				Logger.Instance.Error(ex);
			}
		}

		/// <summary>
		/// For a new link there must be selected text; with none, no dialog is shown. The dialog's
		/// fields are set through its InsertItemDialog base. Without an old href, the caret is
		/// placed in the prefilled text; with one, the old href replaces that text.
		/// </summary>
		public void ShowInsertHyperlinkDialog(bool isNew, string oldHref)
		{
			try
			{
				string caption;
				if (isNew)
				{
					caption = _control.Controller.ChromeWrapper.GetSelectedText();
					if (string.IsNullOrEmpty(caption))
					{
						return;
					}
				}

				AddRemoveEditHyperlinkDialog dialog = new AddRemoveEditHyperlinkDialog(insertHyperlink_OK);
				if (_control.Controller.CurrentNote != null)
				{
					dialog.Controller.NoteId = _control.Controller.CurrentNote.Uid;
				}
				InsertItemDialog dialog1 = dialog;

				if (isNew)
					dialog1.Title = Evernote.UI.Properties.Resources.ChromeContextMenu_AddLink;
				else
					dialog1.Title = Evernote.UI.Properties.Resources.ChromeContextMenu_SetLink;

				dialog1.lblItemDescription.Content = Evernote.UI.Properties.Resources.ChromeContextMenu_Adress;
				dialog1.txtItemName.MaxLength = 4096;
				dialog1.Owner = GetParentWindow();
				
				if (string.IsNullOrEmpty(oldHref))
				{
					dialog1.txtItemName.Select(6, 0);
				}
				else
				{
					dialog1.txtItemName.Text = oldHref;
				}
							
				dialog1.IsNew = isNew;
				// The dialog is shown through the base class's Invoke. insertHyperlink_OK receives
				// the entered URL.
				Action action = () => dialog1.ShowCustomDialog();
				this.Invoke(action);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}
		
		/// <summary>
		/// Null when DataContext is not a Note.
		/// </summary>
		private Note CurrentNote
		{
			get { return _control.DataContext as Note; }
		}

		/// <summary>
		/// One handler serves every leaf item. Branches compare the sender by reference with named
		/// items, so named items are handled before the generic ChromeCoreCommand branch. The PDF
		/// and music branches after that branch are reached only when the item's ChromeCoreCommand
		/// is empty. Any exception, such as Enum.Parse rejecting an unknown command name, is
		/// logged.
		/// </summary>
		void ContextMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (sender is ChromeMenuItem)
				{
					ChromeMenuItem item = (ChromeMenuItem)sender;
					if (sender == _control.cmPastePlain)
					{
						AppCommands.Instance.PasteAsPlainText();
					}
					else if (sender == _control.cmFont)
					{
						ShowFontDialog();
					}
					else if (sender == _control.miOpen)
					{
						OpenResource();
					}
					else if (sender == _control.cmPictureSaveAs)
					{
						// If the URL maps to a resource of the current note, that resource's file
						// name becomes the proposed name. Otherwise the last segment of the URL is
						// used.
						string src = (string)_control.cmPictureSaveAs.CommandParameter;
						int uid = Resource.GetResourceIdFromUrl(src);
						if (uid != 0 && _chromeController.CurrentNote != null && _chromeController.CurrentNote.Resources.Count > 0)
						{
							var res = _chromeController.CurrentNote.Resources.Find(r => r.Uid == uid);
							if (res != null)
							{
								src = res.TryGetFileName();
							}
						}
						SaveFileDialog dialog = new SaveFileDialog();
						dialog.Filter = OpenDialogFilter;
						dialog.FileName = Path.GetFileName(src);
						dialog.FileOk += _dialog_FileOk;
						dialog.ShowDialog(GetParentWindow());
					}
					else if (sender == _control.cmHorizontalRule)
					{
						AppCommands.Instance.InsertHorizontalRule();
					}
					else if (sender == _control.cmInsertCheckbox)
					{
						AppCommands.Instance.InsertTodo();
					}
					else if (sender == _control.cmCheckAll)
					{
						AppCommands.Instance.SetToDoCheckState(true);
					}
					else if (sender == _control.cmUncheckAll)
					{
						AppCommands.Instance.SetToDoCheckState(false);
					}
					else if (sender == _control.cmAddOrEditHyperlink)
					{
						if (_control.cmAddOrEditHyperlink.CommandParameter != null)
						{
							// The helper stored when the menu opened decides between new and edit
							// and supplies the existing href. Clearing it makes a later click
							// without reopening the menu do nothing.
							var res = (HtmlLinkHelper)_control.cmAddOrEditHyperlink.CommandParameter;
							ShowInsertHyperlinkDialog(res.CanAdd, res.Href);
							_control.cmAddOrEditHyperlink.CommandParameter = null;
						}
					}
					else if (sender == _control.cmRemoveHyperlink)
					{
						AppCommands.Instance.RemoveHyperlink();
					}
					else if (sender == _control.cmEncrypt)
					{
						Action encryptAction = (Action)_handlerList[EncryptKey];
						if (encryptAction != null)
						{
							encryptAction();
						}
					}
					else if (sender == _control.cmShowEncrypted || sender == _control.cmDecryptPermanently)
					{
						Action<bool> decryptAction = (Action<bool>)_handlerList[DecryptKey];
						if (decryptAction != null)
						{
							// True only for the permanent decrypt item.
							decryptAction(_control.cmDecryptPermanently == sender);
						}
					}
					else if (sender == _control.cmInsertTable)
					{
						AppCommands.Instance.InsertTable();
					}
					else if (sender == _control.cmRemoveTableRow || sender == _control.cmRemoveTableColumn)
					{
						// The user confirms the deletion. Any result other than Cancel runs the
						// item's own ChromeCoreCommand, parsed into EditorCommands by name.
						string msg = (sender == _control.cmRemoveTableRow)
										? Evernote.UI.Properties.Resources.MessageBox_DeleteTableRow
										: Evernote.UI.Properties.Resources.MessageBox_DeleteTableColumn;

						var msgController = MessageBoxController.DeleteTablePartMessageBox(AppCommands.Instance.GetFocusedWindow(), msg);
						msgController.NoteId = _chromeController.CurrentNote.Uid;

						var result = msgController.ShowDialog();

						if (result != MessageBoxResult.Cancel)
						{
							EditorCommands command = (EditorCommands)Enum.Parse(typeof(EditorCommands), item.ChromeCoreCommand);
							_control.Controller.ExecuteCommand(command, item.ChromeCoreValue ?? "");
						}
					}
					else if (sender == _control.cmAttachFiles)
					{
						AppCommands.Instance.AttachFiles();
					}
					else if (sender == _control.cmIncrease || sender == _control.cmDecrease)
					{
						bool indentDisabled = _control.Controller.IndentDisabled();
						if (!indentDisabled)
						{
							if (sender == _control.cmIncrease)
							{
								AppCommands.Instance.IncreaseIndent();
							}
							else
							{
								AppCommands.Instance.DecreaseIndent();
							}
						}
					}
					else if (!string.IsNullOrEmpty(item.ChromeCoreCommand))
					{
						// Generic path: the item's ChromeCoreCommand is parsed by name, and a null
						// ChromeCoreValue is sent as an empty string.
						EditorCommands command = (EditorCommands)Enum.Parse(typeof(EditorCommands), item.ChromeCoreCommand);
						_control.Controller.ExecuteCommand(command, item.ChromeCoreValue ?? "");
					}
					else if (sender == _control.cmPDFNext || sender == _control.cmPDFPrevious)
					{
						var next = sender == _control.cmPDFNext;
						SetPdfPage(_control.cmPDF.CommandParameter as string, next);
						_control.cmPDF.CommandParameter = null;
					}
					else if (sender == _control.cmPDFSaveAs || sender == _control.cmPDFSaveSearchablePdfAs)
					{
						SaveDocument(
							_control.cmPDF.CommandParameter as string,
							Evernote.UI.Properties.Resources.PDFFilesFilter,
							sender == _control.cmPDFSaveSearchablePdfAs);
						_control.cmPDF.CommandParameter = null;
					}
					else if (sender == _control.cmMusicSave)
					{
						// The filter is built from the extension: "song.mp3" gives "MP3|*.mp3".
						// The parameter is cleared first, so a repeated click without reopening
						// the menu finds nothing to save.
						var src = _control.cmMusic.CommandParameter as string;
						_control.cmMusic.CommandParameter = null;
						var extention = Path.GetExtension(src);
						if (extention != null)
						{
							var filter = extention.TrimStart('.').ToUpper() + "|*" + extention;
							SaveDocument(src, filter);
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
		/// Moves a PDF page image one page forward or back by rewriting the src of its img in the
		/// editor. The URL is parsed into its ID parts and page, then rebuilt with the new page and
		/// the original extension. Only the first img whose Src equals the URL is updated.
		/// </summary>
		internal void SetPdfPage(string url, bool next)
		{
			if (string.IsNullOrEmpty(url)) { return; }
			if (_chromeController == null || _chromeController.Disposed) { return; }

			int oldUId, pageNo;
			var resourceId = Resource.GetResourceIdFromUrl(url, out oldUId, out pageNo);

			// This can go below 0 or past the last page. Bounds are enforced by the callers: the
			// enabled state set when the menu opened, and the editor's check of a clicked arrow.
			int pageNumber = pageNo + (next ? 1 : -1);
			
			var imgs = _chromeController.ChromeWrapper.GetImageCollection();
			if (imgs == null) { return; }
			
			foreach (var img in imgs)
			{
				if (img.Src == url)
				{
					img.UpdateImageSrc(Resource.GetResourceUrl(resourceId, oldUId, pageNumber,
						Path.GetExtension(url).Trim('.')));
					break;
				}
			}
		}

		/// <summary>
		/// Plain save of the stored content, used for audio.
		/// </summary>
		private void SaveDocument(string url, string filter)
		{
			SaveDocument(url, filter, false);
		}

		/// <summary>
		/// Resolves the resource from the current note, or creates one from the ID, and loads file
		/// info when FileName is empty so the dialog can propose a name. It flags whether
		/// alternative data is wanted and passes the resource to OnSavePdfDocument through the
		/// dialog's Tag.
		/// </summary>
		private void SaveDocument(string url, string filter, bool alternative)
		{
			try
			{
				if (String.IsNullOrEmpty(url))
				{
					return;
				}

				var id = Resource.GetResourceIdFromUrl(url);

				var resource = _chromeController.CurrentNote.Resources.Find(r => r.Uid == id);

				if (resource == null)
				{
					resource = new Resource(id);
				}

				if (string.IsNullOrEmpty(resource.FileName))
				{
					Facade.ResourceManager.LoadResourceInDBThread(resource, ResourceLoad.RLFileInfo);
				}

				resource.IsAlternative = alternative;

				var dialog = new SaveFileDialog {Filter = filter, FileName = Path.GetFileName(resource.FileName)};
				dialog.FileOk += OnSavePdfDocument;
				dialog.Tag = resource;
				dialog.ShowDialog(GetParentWindow());
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		/// <summary>
		/// For an alternative request, a fresh Resource is loaded with alternative data and
		/// replaces the one from Tag. Otherwise content is loaded only when it is null or empty.
		/// Tag is cleared so the dialog drops its reference.
		/// </summary>
		private void OnSavePdfDocument(object sender, CancelEventArgs e)
		{
			try
			{
				var dialog = (SaveFileDialog)sender;
				var resource = dialog.Tag as Resource;
				dialog.Tag = null;

				if (resource == null)
				{
					Logger.Instance.Error("There are no resources in the Dialog Tag 'OnSavePdfDocument'");
					return;
				}

				if (resource.IsAlternative)
				{
					resource = new Resource(resource.Uid);
					Facade.ResourceManager.LoadResourceInDBThread(resource, ResourceLoad.RLWithAlternativeData);
				}
				else if (resource.Content == null || resource.Content.Length == 0)
				{
					Facade.ResourceManager.LoadResourceInDBThread(resource, ResourceLoad.RLContent);
				}

				File.WriteAllBytes(dialog.FileName, resource.Content);
			}
			catch (Exception exception)
			{
				Logger.Instance.Error(exception);
			}
		}

		internal void SetToDoCheckState(bool state)
		{
			var imgs = _control.Controller.ChromeWrapper.GetImageCollection();

			int checkState = 0, itemNum = 0;
			foreach (var img in imgs)
			{
				if (Resource.IsTodoItem(img.Src, out checkState, out itemNum))
				{
					if (state && checkState == 1 || !state && checkState == 0)
					{
						continue;
					}

					img.UpdateImageSrc(string.Format("en-resource://database/check{0}:{1}",
						state ? 1 : 0,
						itemNum));
				}
			}
		}
		
		private void OpenResource()
		{
			string href = (string)_control.cmGeneral.Tag;
			_chromeController.EditResource(href);
		}

		/// <summary>
		/// An absolute URL with scheme en-resource returns the note's loaded content, or loads a
		/// fresh Resource through ResourceManager when that content is absent. Any other URL is
		/// passed to the wrapper's SafelyGetImageContents.
		/// </summary>
		public byte[] GetImageContents(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme == "en-resource")
			{
				int resourceId = Resource.GetResourceIdFromUrl(url);
				var res = _control.Controller.CurrentNote.Resources.Find(res1 => res1.Uid == resourceId);
				if (res != null && res.Content != null)
				{
					return res.Content;
				}
				var r = new Resource(resourceId);
				Facade.ResourceManager.LoadResourceInDBThread(r, ResourceLoad.RLContent);
				return r.Content;
			}
			return _control.Controller.ChromeWrapper.SafelyGetImageContents(url);
		}

		/// <summary>
		/// Validates the entered URL. An empty entry just closes the dialog. Text that does not
		/// parse gets an http scheme through UriBuilder. An unsupported scheme shows an error and
		/// leaves the dialog open, so the user can correct the entry.
		/// </summary>
		private void insertHyperlink_OK(string url, InsertItemDialog dialog, IList<int> NoteUids)
		{
			try
			{
				if (string.IsNullOrEmpty(url))
				{
					dialog.Close();
					return;
				}

				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				{
					// Text that already starts with the http prefix but did not parse is rejected
					// instead of being prefixed a second time.
					if (!url.ToLower().StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter))
					{
						UriBuilder builder = new UriBuilder(Uri.UriSchemeHttp, url);
						url = builder.ToString();
						if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
						{
							FireWrongHyperLinkContentError();
							return;
						}
					}
					else
					{
						FireWrongHyperLinkContentError();
						return;
					}
				}
				//we don't need support all types of hyper-links
				if (!HtmlUtils.SupportSheme(uri.Scheme))
				{
					FireWrongHyperLinkContentError();
					return;
				}
				dialog.Close();

				// UriBuilder adds a trailing slash to a bare host. TrimEnd removes it, along with
				// any trailing slashes the user typed.
				url = url.TrimEnd('/');

				// The link is created through AppCommands' current editor controller, not
				// _chromeController, and that editor is marked changed.
				var chromeController = AppCommands.Instance.GetChromeController();
				chromeController.ChromeWrapper.ExecuteCoreCommand(EditorCommands.CreateLink.ToString(), url);
				chromeController.HasChanges = true;
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		/// <summary>
		/// Modal OK box telling the user the address is not acceptable.
		/// </summary>
		private void FireWrongHyperLinkContentError()
		{
			var controller = MessageBoxController.CreateOkMessageBox(GetParentWindow(),
				Evernote.UI.Properties.Resources.InsertHyperlink_WrongContent, true);
			controller.ShowDialog();
		}

		/// <summary>
		/// Associations are cleared before the null check, so a null note still discards the
		/// previous note's table.
		/// </summary>
		public void InitNote(Note note)
		{
			try{
				ClearAssociations();
				if (note == null) return;
				
				GetOpenWithItems(note);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e);
			}
		}

		/// <summary>
		/// Looks through font chooser dialogs owned by this window and renames the first list item
		/// matching the default font to the current default description. It returns after that
		/// first rename, so at most one item in one dialog changes.
		/// </summary>
		public void UpdateDefaultFont()
		{
			var controllers = ExistingControllers.Instance.GetControllers<FontChooserDialogController>();
			if (controllers != null && controllers.Count > 0)
			{
				foreach (var controller in controllers)
				{
					if (controller.Control.Owner == GetParentWindow())
					{
						var source = (IEnumerable<FontFamilyListItem>)controller.Control.fontFamilyList.ItemsSource;
						foreach (var fontFamily in source)
						{
							if (DefaultFont.IsMatch(fontFamily.Text))
							{
								var defaultFont = ApplicationContext.GetDefaultFontFamily();
								fontFamily.SetDisplayName(defaultFont.Descr);
								return;
							}
						}
					}
				}
			}
		}
	}
}
