/*
 * A menu item exposing a settable command name and command value through IChromeCommandElement.
 */
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
    public class ChromeMenuItem : MenuItem, IChromeCommandElement
    {
        public string ChromeCoreCommand { get; set; }
        public string ChromeCoreValue { get; set; }
    }
}
