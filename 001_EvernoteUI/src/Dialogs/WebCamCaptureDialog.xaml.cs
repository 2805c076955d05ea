/*
 * Code-behind for a custom dialog that builds its XAML content and then hands itself to a
 * WebCamCaptureDialogController, which is kept in Controller.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.UI.Controls;
using Evernote.UI.UIControllers;
using Evernote.UI.Utils;
using Bitmap = System.Drawing.Bitmap;
using ColorConverter = System.Windows.Media.ColorConverter;
using Image = System.Windows.Controls.Image;
using Path = System.IO.Path;

namespace Evernote.UI.Dialogs
{

    /// <summary>
    /// Interaction logic for WebCamCaptureDialog.xaml
    /// </summary>
    public partial class WebCamCaptureDialog : CustomDialog
    {
        public WebCamCaptureDialogController Controller { get; protected set; }



        #region "Constructors"

        public WebCamCaptureDialog()
        {
            InitializeComponent();



            // The controller is created only after InitializeComponent, so the named XAML elements
            // already exist when the controller's constructor receives this dialog.
            Controller = new WebCamCaptureDialogController(this);
        }
        #endregion


    }
}
