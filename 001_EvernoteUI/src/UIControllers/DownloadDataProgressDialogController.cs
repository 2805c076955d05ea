/*
 * Progress dialog controller with no behaviour of its own: it only passes the dialog to
 * ProgressDialogController, so closing, cancel and progress handling all come from that base
 * class.
 */
using System.Windows;
using Evernote.Common.Logging;
using Evernote.Core.ImportExport;
using Evernote.Core.Managers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Dialogs;
using Evernote.UI.Properties;
using Page = Evernote.Core.ImportExport.Page;
using Evernote.UI.Entities.Localization;

namespace Evernote.UI.UIControllers
{
    public class DownloadDataProgressDialogController : ProgressDialogController
    {
        public DownloadDataProgressDialogController(ProgressDialog control)
            : base(control)
        {
        }
    }
}
