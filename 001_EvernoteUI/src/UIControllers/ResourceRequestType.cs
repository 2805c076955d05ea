namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// What a request from the browser loads, as the native engine numbers it: the page itself, a
    /// frame inside it, or (any other value) one of the page's sub-resources.
    /// </summary>
    public enum ResourceRequestType
    {
        MAIN_FRAME = 0,
        SUB_FRAME = 1
    }
}
