/*
 * Builds the About window: it applies the standard decoration, attaches its controller and shows a
 * 48-by-48 application icon.
 */
using System.Windows.Media;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;

namespace Evernote.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog
    {    
        public AboutDialogController Controller { get; private set; }
        public AboutDialog()
        {
            InitializeComponent();
            new BaseWindowDecorator(this).DecoreateWindow();
			Controller = new AboutDialogController(this );

			ImageSource imageSource = ImageUtils.GetApplicationIconAsSource(48, 48);
			// A frozen image source is read-only and may be used across threads; freezing is
			// attempted only when CanFreeze allows it.
			if (imageSource.CanFreeze)
			{
				imageSource.Freeze();
			}
			icon.Source = imageSource;
        }
    }
}
