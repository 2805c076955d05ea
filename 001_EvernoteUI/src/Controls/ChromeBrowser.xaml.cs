/*
 * Dialog window that keeps a reference to its ChromeBrowserController and clears that reference
 * when the controller raises OnDisposed. SetController both stores the controller and subscribes
 * to its disposal, so a reference set through the property setter alone is never cleared this way.
 */
using System.Windows;
using System.Windows.Controls;
using Evernote.UI.UIControllers;
using Evernote.Common.Logging;
using System.Windows.Controls.Primitives;
using Evernote.UI.Dialogs;
using Evernote.UI.Controllers;

namespace Evernote.UI.Controls
{
	/// <summary>
	/// Interaction logic for ChromeBrowser.xaml
	/// </summary>
    
	public partial class ChromeBrowser : CustomDialog
	{

        #region Properties

    
        public ChromeBrowserController Controller
        {
            get;
            protected set;
        }
        #endregion Properties

        #region Constructors

        public ChromeBrowser()
        {
            InitializeComponent();
        }
       
        #endregion Constructors

        #region Methods

        internal void SetController(ChromeBrowserController controller)
        {
            Controller = controller;
            controller.OnDisposed += Controller_OnDisposed;
        }

        private void Controller_OnDisposed(BaseController<ChromeBrowser> obj)
        {
            // Clears only when the disposed controller is still the current one, so disposal of an
            // earlier controller replaced by a later SetController call leaves the newer one in
            // place.
            if (obj == Controller)
                Controller = null;
        }
       
        #endregion Methods

    }
}
