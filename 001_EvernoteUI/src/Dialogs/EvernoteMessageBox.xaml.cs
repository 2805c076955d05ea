using System.Windows;
using Evernote.Common.Logging;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Dialogs
{
    public partial class EvernoteMessageBox
    {
        public MessageBoxController Controller { get; protected set; }

        public MessageBoxResult Result { get; set; }

        public EvernoteMessageBox()
            :
                this(false, null)
        {
        }

        public EvernoteMessageBox(bool determineOwner, Window preferedOwner)
        {
	        this.InitializeComponent();

			Controller = new MessageBoxController(this, determineOwner, preferedOwner);
            BaseWindowDecorator.AdjustPositionAtStart(this);
            // Each button's Tag carries the result it stands for: left is Yes, center No, right
            // Cancel.
            btnLeft.Tag = MessageBoxResult.Yes;
            btnCenter.Tag = MessageBoxResult.No;
            btnRight.Tag = MessageBoxResult.Cancel;

            // Drops the controller reference once it is disposed, so Controller can be null
            // afterwards.
            Controller.OnDisposed += Controller_OnDisposed;
            var source = ImageUtils.GetApplicationIconAsSource(48, 48);
            // Frozen only when possible; a frozen image is read-only and can be shared across
            // threads.
            if (source.CanFreeze)
            {
                source.Freeze();
            }
            icon.Source = source;
        }

        void Controller_OnDisposed(BaseController<EvernoteMessageBox> obj)
        {
            Controller = null;
        }
    }
}
