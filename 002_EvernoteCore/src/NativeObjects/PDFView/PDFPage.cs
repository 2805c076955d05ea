/*
 * Keeps one page of a PDFDocument open as a native page handle and renders it to a device context.
 * Open releases any current page before loading the new one and throws if loading fails. Close
 * does nothing on an already closed page and is called from both Dispose and the finalizer, so the
 * handle is released whether or not the caller disposes. While no page is open, _page is
 * IntPtr.Zero and _pageIndex is -1.
 */
using System;
using Evernote.Common.Exceptions;

namespace Evernote.Core.NativeObjects.PDFView
{
    public class PDFPage : IDisposable
    {
        private PDFDocument _document;
        private IntPtr _page;
        private int _pageIndex = -1;

        public PDFPage(PDFDocument document)
        {
            _document = document;
        }

        public PDFPage(PDFDocument document, int pageIndex)
        {
            _document = document;
            Open(pageIndex);
        }

        ~PDFPage()
        {
            Close();
        }

        public void Open(int pageIndex)
        {
            Close();
            _page = PDFViewWrapper.FPDF_LoadPage(_document.Document, pageIndex);
            if (_page == IntPtr.Zero)
            {
                throw new EvernoteException(PDFView.GetErrorCodeString());
            }
            _pageIndex = pageIndex;

            // Dispose suppresses finalization, so a page reopened after Dispose registers here
            // again to have its handle released by the finalizer.
            GC.ReRegisterForFinalize(this);
        }

        public void Close()
        {
            if (_page == IntPtr.Zero)
            {
                return;
            }
            PDFViewWrapper.FPDF_ClosePage(_page);
            _page = IntPtr.Zero;
            _pageIndex = -1;
        }

        public void Render(IntPtr dc, int x, int y, int width, int height)
        {
            // Draws into the rectangle at x, y of size width by height; the last two arguments are
            // passed as 0.
            PDFViewWrapper.FPDF_RenderPage(dc, _page, x, y, width, height, 0, 0);
        }

        public double Width
        {
            get
            {
                return PDFViewWrapper.FPDF_GetPageWidth(_page);
            }
        }

        public double Height
        {
            get
            {
                return PDFViewWrapper.FPDF_GetPageHeight(_page);
            }
        }

        public IntPtr Page
        {
            get
            {
                return _page;
            }
        }

        /// <summary>
        /// Explicit implementation, so it can be reached only through an IDisposable reference such
        /// as a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }
    }
}
