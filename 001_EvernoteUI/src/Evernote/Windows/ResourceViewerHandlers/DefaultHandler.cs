/*
 * Catch-all handler: it accepts every MIME type and reports success from HandleResource without
 * reading the data or context, while printing and rotation stay unsupported.
 */
#region Using Directives

using Evernote.Common.Logging;
using Evernote.Common.Windows;

#endregion

namespace Evernote.Windows.ResourceViewerHandlers
{
    public class DefaultHandler : BaseResourceHandler
    {
        public override bool CanHandle(string mimeType)
        {
            return true;
        }

        public override bool CanPrint(string mimeType)
        {
            return false;
        }

        public override bool CanRotate()
        {
            return false;
        }

        public override bool HandleResource(
            byte[] data, 
            string mimeType, 
            ResourcePresentationContext context)
        {
            // Returns true whatever arrives, including empty data.
            return true;
        }
    }
}
