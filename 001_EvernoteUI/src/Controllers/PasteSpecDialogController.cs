using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;

namespace Evernote.UI.Controllers
{
	/// <summary>
	/// Controller of the paste-special dialog: the clipboard's formats to choose one from.
	/// </summary>
	public class PasteSpecDialogController : BaseController<PasteSpecDialog>
	{
		public PasteSpecDialogController(PasteSpecDialog control) : base(control)
		{
			AddClickHandler(control.btnOk, btnOk_Click);
			AddClickHandler(control.btnCancel, btnCancel_Click);
			AddLoadedHandler(control, control_Loaded);
		}

		/// <summary>
		/// Lists the clipboard's formats that can be pasted.
		/// </summary>
		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			_control.Title = Resources.PasteSpecialDialog_Title;
			IDataObject dataObject = Clipboard.GetDataObject();
			var choices = new List<KeyValuePair<string, string[]>>();
			AddChoice(choices, dataObject, Resources.PasteSpec_FormattedText, NoteDragDropController.RichTextDataFormats);
			AddChoice(choices, dataObject, Resources.PasteSpec_SimpleText, NoteDragDropController.TextDataFormats);
			AddChoice(choices, dataObject, Resources.PasteSpec_Bitmap, NoteDragDropController.ImageDataFormats);
			AddChoice(choices, dataObject, Resources.PasteSpec_FileDrop, new[] { DataFormats.FileDrop });

			_control.lstFormats.DisplayMemberPath = "Key";
			_control.lstFormats.ItemsSource = choices;
			_control.lstFormats.SelectedIndex = 0;
			_control.btnOk.IsEnabled = choices.Count > 0;
		}

		/// <summary>
		/// A choice, by its name, of the clipboard's formats of one kind, when it has any.
		/// </summary>
		private static void AddChoice(List<KeyValuePair<string, string[]>> choices, IDataObject dataObject, string name,
			IEnumerable<string> formats)
		{
			string[] present = dataObject == null ? new string[0] : formats.Where(dataObject.GetDataPresent).ToArray();
			if (present.Length > 0)
			{
				choices.Add(new KeyValuePair<string, string[]>(name, present));
			}
		}

		/// <summary>
		/// Pastes the clipboard in the chosen format and closes the dialog.
		/// </summary>
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (_control.lstFormats.SelectedItem is KeyValuePair<string, string[]>)
			{
				// Only the chosen kind's formats go to the editor's paste path.
				var choice = (KeyValuePair<string, string[]>)_control.lstFormats.SelectedItem;
				IDataObject clipboard = Clipboard.GetDataObject();
				var dataObject = new DataObject();
				foreach (string format in choice.Value)
				{
					object data = clipboard == null ? null : clipboard.GetData(format);
					if (data != null)
					{
						dataObject.SetData(format, data);
					}
				}

				NoteViewController noteView = NoteViewController.GetFocusedNoteController();
				ChromeController editor = noteView == null ? null : noteView.CurrentNoteEditor as ChromeController;
				if (editor != null)
				{
					editor.InsertData(dataObject);
				}
			}
			_control.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			_control.Close();
		}
	}
}
