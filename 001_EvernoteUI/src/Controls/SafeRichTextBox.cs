using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common;
using Evernote.Common.Logging;
using System.Windows;
using System.Windows.Input;

namespace Evernote.UI.Controls
{
    /// <summary>
    /// Rich text box that catches the NullReferenceException which can occur when it gets keyboard focus,
    /// and then refreshes the caret and selection highlight through reflection.
    /// </summary>
    class SafeRichTextBox : System.Windows.Controls.RichTextBox
    {
        /// <summary>
        /// Only a NullReferenceException from the base focus handling is absorbed; any other
        /// exception still propagates to the caller.
        /// </summary>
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
                    // Reads the private _textEditor field declared on TextBoxBase. A rename or
                    // removal in the framework makes this throw, which the outer catch logs.
                    object editor = typeof(TextBoxBase)
                        .InvokeMember("_textEditor",
                        System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.GetField,
                        null, this, null);

                    // The selection object is reached through the editor's private _selection
                    // field, so it depends on the framework's internal layout too.
                    object textSelection = editor.GetType()
                        .InvokeMember("_selection",
                        System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.GetField,
                        null, editor, null);


                    // Using "System.Type.GetType" is useful if you need to use an external assembly,
                    // this way you are not forced to include it before hand.
                    Type t = Type.GetType("System.Windows.Documents.ITextSelection, " +
                                            "PresentationFramework, Version=3.0.0.0, " +
                                            "Culture=neutral, PublicKeyToken=31bf3856ad364e35");

                    // Refreshing the caret first, then updating caret and highlight, restores the
                    // visual selection state that the failed base call left incomplete.
                    t.InvokeMember("RefreshCaret",
                        System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.InvokeMethod,
                        null, textSelection, null);

                    t.InvokeMember("UpdateCaretAndHighlight",
                        System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.InvokeMethod,
                        null, textSelection, null);
                }
                catch (Exception ex)
                {
                    // Failures of the reflection path are only logged, so focus handling never
                    // throws out of this override.
                    Logger.Instance.Error(ex);
                }
            }

        }
    }
}
