/*
 * A check box exposing a settable command name and command value through IChromeCommandElement.
 */
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
    public class ChromeCommandButton : CheckBox, IChromeCommandElement
    {
        public string ChromeCoreCommand { get; set; }
        public string ChromeCoreValue { get; set; }
    }
}
