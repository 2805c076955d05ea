/*
 * Handles PDF resources only: CanHandle lowercases the MIME type and compares it with
 * MimeTypeRegistry.TYPE_PDF, printing and rotation are refused, and HandleResource keeps the base
 * false.
 */
#region Using Directives

using System;
using System.Windows;

using System.Diagnostics.CodeAnalysis;
using Evernote.Common;
using Evernote.Common.Logging;
using Evernote.Common.Windows;

#endregion

namespace Evernote.Windows.ResourceViewerHandlers
{
    public class PdfHandler : BaseResourceHandler
    {
        public override bool CanHandle(string mimeType)
        {
            return mimeType.ToLower() == MimeTypeRegistry.TYPE_PDF;
        }

        public override bool CanPrint(string mimeType)
        {
            return false;
        }

        public override bool CanRotate()
        {
            return false;
        }
    }
}
