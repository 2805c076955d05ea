/*
 * Spell-check callback reporting misspelling position and length by reference, with a stop flag.
 */
namespace Evernote.UI.UIControllers
{
    public delegate void SpellCheckDelegate(string word, ref int misspellPos, ref int messpelLength, bool manualExectuion, ref bool stopExecution);
}
