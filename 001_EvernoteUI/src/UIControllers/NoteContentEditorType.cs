namespace Evernote.UI.UIControllers
{
    public enum NoteContentEditorType
    {
        /// <summary>
        /// Specifies the original note editor within the note tape.
        /// </summary>
        IntegratedEditor,

        /// <summary>
        /// Thumbnailer, Printer and EditorDialog mark editors created outside the note tape.
        /// </summary>
        Thumbnailer,

        Printer,

        EditorDialog,

        /// <summary>
        /// Specifies a chrome browser control.
        /// </summary>
        ChromeBrowser,
        Default = IntegratedEditor
    }
}
