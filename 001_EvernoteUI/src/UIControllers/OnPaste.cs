/*
 * Paste callback for file paths that can stop execution by reference.
 */
namespace Evernote.UI.UIControllers
{
	public delegate void OnPaste(string[] files, ref bool stopExecution);
}
