using System.Windows.Input;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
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

        // The editor reports keys by their virtual-key codes: the keypad's are not letters, and
        // Enter is found under its alias too.
        [Theory]
        [InlineData(97, Key.NumPad1)]
        [InlineData(109, Key.Subtract)]
        [InlineData(13, Key.Enter)]
        public void EditorKeyCodesGiveTheirKeys(int code, Key key)
        {
            Assert.Equal(key, NativeControlKeyHelper.GetKey(code));
        }
    }
}
