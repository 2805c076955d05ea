/*
 * Extends TextBox so that a NullReferenceException thrown while gaining keyboard focus is caught
 * rather than propagated. After the failure it uses reflection to reach the text box's private
 * editor and selection objects and refresh the caret and highlight. Any other exception from the
 * base call still propagates.
 */
using System;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Input;
using Evernote.Common.Logging;

namespace Evernote.UI.Controls
{
	class SafeTextBox : TextBox
	{
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			try
			{
				base.OnGotKeyboardFocus(e);
			}
			catch (NullReferenceException)
			{
				try
				{
					// Reads the private _textEditor field of TextBoxBase, then that object's
					// _selection field.
					object _textEditor = typeof(System.Windows.Controls.Primitives.TextBoxBase)
						.InvokeMember("_textEditor", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
						null, this, null);

					object _selection = _textEditor.GetType()
						.InvokeMember("_selection",
						BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
						null, _textEditor, null);

					// The interface is resolved by assembly-qualified name; if it cannot be found
					// or a member is missing, the resulting exception is caught and logged below.
					Type _iTextSelection = Type.GetType("System.Windows.Documents.ITextSelection, PresentationFramework, Version=3.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");

					_iTextSelection
						.InvokeMember("RefreshCaret",
							BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod,
							null, _selection, null);

					_iTextSelection
						.InvokeMember("UpdateCaretAndHighlight",
							BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod,
							null, _selection, null);
				}
				catch (Exception ex)
				{
					Logger.Instance.Error(ex);
				}
			}
		}
	}
}
