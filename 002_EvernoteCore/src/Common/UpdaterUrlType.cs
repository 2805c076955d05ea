namespace Evernote.Common.Constants
{
    /// <summary>
    /// Which update channel the updater asks (ApplicationConstants.GetUpdaterUrl); stored by name in
    /// the user's settings.
    /// </summary>
    public enum UpdaterUrlType
    {
        Hourly,
        Preview,
        Production
    }
}
