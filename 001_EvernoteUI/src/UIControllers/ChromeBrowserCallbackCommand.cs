/*
 * Browser callback commands numbered zero to five, with NotACommand at four and RegistrationDone
 * at five.
 */
namespace Evernote.UI.UIControllers
{
    public enum ChromeBrowserCallbackCommand
    {
        DoLogin,

        Sync,

        Close,

        BackgroundSync,

        NotACommand,
        RegistrationDone
    }
}
