using Evernote.UI.Controls.CustomNotifyIcon.Interop;
using Xunit;

namespace Tests.UI
{
    public class TrayIconTests
    {
        [Theory]
        [InlineData(0x0205, MouseEvent.IconRightMouseUp)]               // versions 0 and 3: the message itself
        [InlineData((1 << 16) | 0x0203, MouseEvent.IconDoubleClick)]   // version 4: icon id in the high word
        public void CallbackMessageGivesTheMouseEvent(long lParam, MouseEvent expected)
        {
            MouseEvent mouseEvent;
            Assert.True(WindowMessageSink.TryGetMouseEvent(lParam, out mouseEvent));
            Assert.Equal(expected, mouseEvent);
        }

        [Fact]
        public void OtherCallbackMessagesGiveNoEvent()
        {
            MouseEvent mouseEvent;
            // WM_CONTEXTMENU, sent after a right click in version 4
            Assert.False(WindowMessageSink.TryGetMouseEvent(0x007B, out mouseEvent));
        }
    }
}
