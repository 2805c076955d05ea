/*
 * Cache renewal callback; it may set isAsync and replace contents by reference.
 */
namespace Evernote.UI.UIControllers
{
    public delegate bool RenewCacheEventHandler(string resourceUrl, RenewCacheReason reason, int chromeWidth, int chromeHeight, ref bool isAsync, ref byte[] contents);
}
