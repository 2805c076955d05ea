/*
 * Callback returning a corrected word, with a by-ref flag to stop execution.
 */
namespace Evernote.UI.UIControllers
{
    public delegate bool CorrectWordSpelling(string misspelledWord, out string correctWord, ref bool stopExecution);
}
