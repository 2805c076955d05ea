using System.Windows.Forms;
using Evernote.UI.Controls;
using Evernote.UI.Dialogs;
using System.Windows;

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Fixed-size window, centered on screen, with no title set.
    /// </summary>
    class ChromeBrowserTrunkController : ChromeBrowserController
    {
        private const int PageWidth = 768;

        public override void SetChromeBrowserControl(ChromeBrowser control)
        {
            base.SetChromeBrowserControl(control);

            // Width is PageWidth plus one fixed frame border on each side, and SetInitialSize then
            // adds scroll bar sizes. For example, with a 3-pixel border the page width becomes 774
            // before scroll bars.
            control.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            control.ResizeMode = ResizeMode.NoResize;

            //set the width and height to show without scroll bars. 768 x X
            //for X we use hard coded sized to avoid problems if the original document layout changes, as well as caters for
            //for title and browsers controls.

            SetInitialSize(new Size(PageWidth + ((SystemInformation.FixedFrameBorderSize.Width) * 2), 660));
        }

        protected override void Decorate(BaseWindowDecorator decorator, DecorationOptions options)
        {
            options.SetTitle = false;
            options.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            base.Decorate(decorator, options);
        }

        protected override void OnChromeWrapperCreated(ChromeWrapper chromeWrapper)
        {
            base.OnChromeWrapperCreated(chromeWrapper);

            // The ChromeWrapper property is already set here, because it is assigned before
            // OnChromeWrapperCreated is called.
            ChromeWrapper.SetScrollMode(true, ScrollbarMode.ScrollbarAlwaysOff, ScrollbarMode.ScrollbarAlwaysOn);
        }
    }
}
