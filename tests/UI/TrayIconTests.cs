using Evernote.UI.Controls.CustomNotifyIcon.Interop;
using Xunit;

namespace Tests.UI
{
    public class TrayIconTests
    {
        [Theory]
        [InlineData(0x0205, MouseEvent.IconRightMouseUp)]               // versions 0 and 3: the message itself
        [InlineData((1 << 16) | 0x0203, MouseEvent.IconDoubleClick)]   // version 4: icon id in the high word
        [InlineData(0x0405, MouseEvent.BalloonToolTipClicked)]
        public void CallbackMessageGivesTheMouseEvent(long lParam, MouseEvent expected)
        {
            MouseEvent mouseEvent;
            Assert.True(WindowMessageSink.TryGetMouseEvent(lParam, out mouseEvent));
            Assert.Equal(expected, mouseEvent);
        }

        [Theory]
        [InlineData(0x0206)] // right double click
        [InlineData(0x007B)] // WM_CONTEXTMENU, sent after a right click in version 4
        [InlineData(0x0400)] // NIN_SELECT
        public void OtherCallbackMessagesGiveNoEvent(long lParam)
        {
            MouseEvent mouseEvent;
            Assert.False(WindowMessageSink.TryGetMouseEvent(lParam, out mouseEvent));
        }
    }
}
