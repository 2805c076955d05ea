/*
 * Activity log window that closes on Escape but keeps its own title and resize mode, then hands
 * its logic to ActivityLogDialogController. On each size change after loading, the controller's
 * scroll subscription is dropped before the base layout handling runs. It is restored later at
 * ApplicationIdle priority. Once the controller reports disposal, the property is cleared and
 * resizes stop calling it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Evernote.Common.Logging;
using Evernote.UI.Controls;
using Evernote.UI.Properties;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for ActivityDialog.xaml
    /// </summary>
    public partial class ActivityDialog
    {
        public ActivityLogDialogController Controller { get; protected set; }

        public ActivityDialog()
        {
            InitializeComponent();
            BaseWindowDecorator bwd = new BaseWindowDecorator(this);

            bwd.AllowCloseOnEscape = true;
            DecorationOptions options = DecorationOptions.DefaultOptions;
            // The chained assignment turns off both title and resize-mode setting, so the values
            // from the XAML stay in effect.
            options.SetTitle = options.SetResizeMode = false;
            bwd.DecoreateWindow(options);
            Controller = new ActivityLogDialogController(this);

            Controller.OnDisposed += new Action<BaseController<ActivityDialog>>(Controller_OnDisposed);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            try
            {
                // IsLoaded keeps early size changes during construction and first layout from
                // touching the scroll subscription.
                if (Controller != null && IsLoaded)
                {
                    Controller.UnSubscribeOnScrolling();
                }
                base.OnRenderSizeChanged(sizeInfo);
                if (Controller != null && IsLoaded)
                {
                    var action = new Action(Controller.SubscribeOnScrolling);
                    // ApplicationIdle defers re-subscribing until the dispatcher has finished the
                    // pending layout work for this resize.
                    Controller.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure in resize handling does not
                // reach the caller.
                Logger.Instance.Error(ex);
            }
        }

        void Controller_OnDisposed(BaseController<ActivityDialog> obj)
        {
            Controller = null;
        }
    }
}
