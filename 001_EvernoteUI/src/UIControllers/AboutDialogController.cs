using Evernote.Common.Constants;
using Evernote.Common.Logging;
using Evernote.Core.Helpers;
using Evernote.UI.Dialogs;
using Evernote.UI.Entities;
using Evernote.UI.Utils;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Evernote.UI.UIControllers
{
    public class AboutDialogController : BaseController<AboutDialog>
    {
        public AboutDialogController(AboutDialog control) : base(control)
        {
            control.txtVerion.Text = UI.Properties.Resources.AboutDialog_VersionFormat(ApplicationConstants.Instance.Version, ApplicationConstants.Instance.Revision);
            control.txtAbout.Text = UI.Properties.Resources.AboutDialog_AboutEvernote + "\n"
                                        + UI.Properties.Resources.About_Evernote.Replace("%ANR_RECO_COPYRIGHT%",
                                                InkWrapper.GetInkRecoCopyrightString("\r").Replace("\u0412\u00A9", "\u00A9")
                                            );

            DeviceSpecific? device = ApplicationContext.GetDeviceSpecificValues();
            // Device-specific builds add the device trademark and link to the device home page,
            // accepting a relative or absolute URI; an unparsable home page falls back to a fixed
            // address.
            if (ApplicationContext.IsDeviceSpecific && device != null)
            {
                control.txtAbout.Text += Environment.NewLine + device.Value.TradeMark;
                Uri uri;
                if (Uri.TryCreate(device.Value.HomePageLink, UriKind.RelativeOrAbsolute, out uri))
                {
                    control.hLink.NavigateUri = uri;
                }
                else
                {
                    control.hLink.NavigateUri = new Uri("http://www.notesapp.example");
                }
            }
            else
            {
                Uri uri;
                // Otherwise the link is set only when the website string parses as an absolute
                // URI; if it doesn't, NavigateUri stays null and no click handler is attached
                // below.
                if (Uri.TryCreate(ApplicationConstants.GetEvernoteLink(ApplicationConstants.EvernoteLink.EvernoteWebsite), UriKind.Absolute, out uri))
                {
                    control.hLink.NavigateUri = uri;
                }
            }

            if (control.hLink.NavigateUri != null)
            {
                control.hLink.Click += hLink_Click;
            }

            AddHandler(control, UIElement.KeyUpEvent, new KeyEventHandler(control_KeyUp));

            MainFormController mainformController = ExistingControllers.Instance.GetController<MainFormController>();
            if (mainformController != null)
            {
                // The title follows the main form's title when a main form controller exists;
                // otherwise the view keeps its own title.
                control.Title = mainformController.GetApplicationTitle(null);
            }
        }

        public override void Dispose()
        {
            // Removes the click handler that the constructor attached, before the base disposal
            // runs.
            _control.hLink.Click -= hLink_Click;
            base.Dispose();
        }

        private void control_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    _control.Close();
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private static void hLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri uri = ((Hyperlink)sender).NavigateUri;
                // The link goes through GetUrlWithProtocol with http before being started, which
                // covers the relative device links accepted above.
                Process.Start(uri.GetUrlWithProtocol("http"));
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public static AboutDialogController CreateDialog(Window parent)
        {
            var view = new AboutDialog();
            // A null parent leaves the dialog without an owner.
            if (parent != null)
            {
                view.Owner = parent;
            }
            // The controller is not created here; it is the one the new view exposes.
            return view.Controller;
        }

        public void Show()
        {
            _control.ShowCustomDialog();
        }

    }
}
