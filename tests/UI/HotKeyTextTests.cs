using System.Windows.Input;
using Evernote.UI.UIControllers;
using Xunit;

namespace Tests.UI
{
    public class HotKeyTextTests
    {
        // The options page and the tray menu show a global hot key as its gesture text.
        [Fact]
        public void GestureTextNamesTheModifiersThenTheKey()
        {
            var info = new KeyMapInfo { Modifiers = KeyMapInfo.GetModifiers(ModifierKeys.Control | ModifierKeys.Alt), Key = Key.N };

            Assert.Equal("Ctrl+Alt+N", info.GetInputGestureText());
        }
    }
}
