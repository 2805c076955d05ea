/*
 * Resource viewer handler whose virtual methods all answer false, HandleResource included, so a
 * subclass claims support only for the checks it overrides.
 */
#region Using Directives

using System.Windows;
using Evernote.Common.Logging;

#endregion

namespace Evernote.Windows.ResourceViewerHandlers
{
    /// <summary>
    /// Base class for all resource handlers. Returns false for all questions.
    /// </summary>
    public class BaseResourceHandler : IResourceHandler
    {
        public virtual bool CanHandle(string mimeType)
        {
            return false;
        }

        public virtual bool CanPrint(string mimeType)
        {
            return false;
        }

        public virtual bool CanRotate()
        {
            return false;
        }

        public virtual bool HandleResource(byte[] data, string mimeType, ResourcePresentationContext context)
        {
            return false;
        }
    }
}
