/*
 * Contract for two settable strings, ChromeCoreCommand and ChromeCoreValue.
 */
namespace Evernote.UI.Controls
{
    public interface IChromeCommandElement
    {
        string ChromeCoreCommand { get; set; }
        string ChromeCoreValue { get; set; }
    }
}
