/*
 * Renders one page of a PDF document into PNG bytes through two native calls, scaling the page to
 * the width of the hosting control. In the default editor it also draws a navigation strip in the
 * top-right corner: a PDF icon, a previous-page arrow, a "current/total" label and a next-page
 * arrow. CalcLayout writes the strip's rectangles into instance fields, and DrawControls and
 * HitTest each recompute them before use. A click therefore maps to the part that was drawn only
 * when HitTest gets the same image width and page count used for rendering.
 */
using System;
using System.Linq;
using Evernote.Core.NativeObjects.PDFView;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Evernote.UI.Entities;
using Evernote.UI.Controls;
using System.Windows.Forms;

namespace Evernote.UI.UIControllers
{
    public class PDFPreviewRenderer
    {
        public enum HitTestResult
        {
            Nowhere,
            PDFImageIcon,
            PrevPageIcon,
            NextPageIcon,
            PageNumber
        }

        /// <summary>
        /// Gap in pixels between the strip and the top and right edges of the image.
        /// </summary>
        const int _topMargin = 4;
        const int _rightMargin = 4;
        const int _ctrlSpacing = 0;
        /// <summary>
        /// Page label format. CalcLayout measures it with the total on both sides, so the strip
        /// width does not depend on the current page.
        /// </summary>
        const string _pageCountFmt = "{0}/{1}";

        /// <summary>
        /// Icon strips are loaded once for the type and shared by all renderers.
        /// </summary>
        static ImageStrip _pdfIcon = ImageStrip.FromResource("LocalResources/PDFCtrl_PDFIcon.png");
        static ImageStrip _prevPage = ImageStrip.FromResource("LocalResources/PDFCtrl_PrevPage.png");
        static ImageStrip _nextPage = ImageStrip.FromResource("LocalResources/PDFCtrl_NextPage.png");

        PDFDocument _doc = null;

        /// <summary>
        /// The same font is used by MeasureString in CalcLayout and by DrawString in DrawControls,
        /// so the label fits the width reserved for it.
        /// </summary>
        Font _font = new Font("Tahoma", 16, GraphicsUnit.Pixel);

        RectangleF _controlRect = new RectangleF();
        RectangleF _pdfIconRect = new RectangleF();
        RectangleF _prevPageRect = new RectangleF();
        RectangleF _pageTextRect = new RectangleF();
        RectangleF _nextPageRect = new RectangleF();

        [DllImport("Evernote.NativeCore.dll")]
        static extern IntPtr PDFRender_CreateBitmap(IntPtr pdfPage, int cx, int cy, int dx, int dy);

        [DllImport("Evernote.NativeCore.dll")]
        static extern void PDFRender_DeleteBitmap(IntPtr hBitmap);

        public PDFPreviewRenderer(PDFDocument doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Tests the outer strip rectangle first, then each part. A point outside the strip, or
        /// inside it but on none of the four parts, gives Nowhere. The window's Graphics is used
        /// only to measure the label.
        /// </summary>
        public HitTestResult HitTest(ChromiumHwndHost chromiumHwndHost, int x, int y, int imageWidth, int imageHeight, int pageCount)
        {
            using (Graphics gx = Graphics.FromHwnd(chromiumHwndHost.Handle))
            {
                CalcLayout(gx, imageWidth, imageHeight, pageCount);
                if (_controlRect.Contains(x, y))
                {
                    if (_pdfIconRect.Contains(x, y))
                        return HitTestResult.PDFImageIcon;
                    else
                    {
                        if (_prevPageRect.Contains(x, y))
                            return HitTestResult.PrevPageIcon;
                        else
                        {
                            if (_nextPageRect.Contains(x, y))
                                return HitTestResult.NextPageIcon;
                            else
                            {
                                if (_pageTextRect.Contains(x, y))
                                    return HitTestResult.PageNumber;
                            }
                        }
                    }
                }
            }

            return HitTestResult.Nowhere;
        }

        /// <summary>
        /// Renders the first page with pageCount 0 and no margins. Controls are drawn only when
        /// pageCount is above zero, so the thumbnail has no navigation strip.
        /// </summary>
        public void RenderThumbnailImage(ChromiumHwndHost chromiumHwndHost, out byte[] imageData)
        {
            RenderPreviewImage(0, 0, chromiumHwndHost, 0, 0, 0, 0, out imageData);
        }

        public void RenderPreviewImage(int pageIndex, int pageCount, ChromiumHwndHost chromiumHwndHost, int leftMargin, int topMargin, int rightMargin, int bottomMargin, out byte[] imageData)
        {
            using (PDFPage pdfPage = new PDFPage(_doc, pageIndex))
            {
                float dpix, dpiy;
                using (Graphics gx = Graphics.FromHwnd(chromiumHwndHost.Handle))
                {
                    dpix = gx.DpiX;
                    dpiy = gx.DpiY;
                }

                // Only the ratio of these two values is used below, to keep the page's aspect
                // ratio at the target width. The dpi factors change that ratio only when
                // horizontal and vertical dpi differ.
                double widthInInches = pdfPage.Width * dpix / 72;
                double heigthInInches = pdfPage.Height * dpiy / 72;

                double pageWidthInInches = 0;

                // Printer output fits between the print margins; other editors leave room for two
                // vertical scroll bar widths.
                if (chromiumHwndHost.NoteContentEditorType == NoteContentEditorType.Printer)
                {
                    pageWidthInInches = chromiumHwndHost.ActualWidth - leftMargin - rightMargin;
                }
                else
                {
                    pageWidthInInches = chromiumHwndHost.ActualWidth - 2 * SystemInformation.VerticalScrollBarWidth;
                }

                // Example: a width of 800 less two 17-pixel scroll bars gives 766; a page scaled
                // to 816 by 1056 then gives 766 * 1056 / 816 ≈ 991.3.
                double pageHeightInInches = pageWidthInInches * heigthInInches / widthInInches;

                int imageOffset = 2;

                // calculate image boundary
                int imageWidth = (int)(pageWidthInInches + 0.5) + 2 * imageOffset;
                // Rounding plus a 2-pixel offset on each side takes the example to 770 by 995. The
                // same offset goes to the native call as dx and dy.
                int imageHeight = (int)(pageHeightInInches + 0.5) + 2 * imageOffset;
                // A host with no usable width would give a zero or negative size, so the image
                // falls back to 1 by 1.
                if (imageWidth <= 0 || imageHeight <= 0)
                {
                    imageWidth = 1;
                    imageHeight = 1;
                }

                //
                // create bitmap from page
                //

                IntPtr bitmapHandle = PDFRender_CreateBitmap(pdfPage.Page, imageWidth, imageHeight, imageOffset, imageOffset);

                // FromHbitmap makes a GDI+ copy, so the native bitmap stays owned here and is
                // freed with PDFRender_DeleteBitmap after this block.
                using (System.Drawing.Bitmap bitmap = System.Drawing.Image.FromHbitmap(bitmapHandle))
                {
                    // Stamps the screen dpi into the bitmap so the PNG carries it.
                    bitmap.SetResolution(dpix, dpiy);

                    //
                    // draw controls
                    //

                    using (Graphics gx = Graphics.FromImage(bitmap))
                    {
                        // Navigation is drawn only for the default editor with a known page count,
                        // so printed and thumbnail images stay plain.
                        if (chromiumHwndHost.NoteContentEditorType == NoteContentEditorType.Default && pageCount > 0)
                        {
                            DrawControls(gx, imageWidth, imageHeight, pageIndex, pageCount);
                        }
                    }

                    //
                    // convert to png
                    //

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        bitmap.Save(memStream, ImageFormat.Png);
                        imageData = memStream.ToArray();
                    }
                }

                //
                // delete bitmap
                //

                PDFRender_DeleteBitmap(bitmapHandle);
            }
        }

        /// <summary>
        /// The strip is as wide as the three icons plus the measured label and as tall as the
        /// tallest icon. It is right-aligned with a 4-pixel margin, and its parts follow left to
        /// right without gaps. Example: icons 24 wide and a 40-pixel label on a 770-pixel image
        /// give a 112-wide strip starting at x = 654.
        /// </summary>
        private void CalcLayout(Graphics gx, int imageWidth, int imageHeight, int pageCount)
        {
            SizeF textRect = gx.MeasureString(string.Format(_pageCountFmt, pageCount, pageCount), _font);

            int controlWidth = _pdfIcon.ImageWidth
                + _prevPage.ImageWidth
                + (int)textRect.Width
                + _nextPage.ImageWidth;

            int controlHeight = _pdfIcon.ImageHeight;
            if (controlHeight < _prevPage.ImageHeight)
                controlHeight = _prevPage.ImageHeight;

            if (controlHeight < _nextPage.ImageHeight)
                controlHeight = _nextPage.ImageHeight;

            int x = imageWidth - _rightMargin - controlWidth;
            int y = _topMargin;

            _controlRect = new RectangleF(x, y, controlWidth, controlHeight);

            _pdfIconRect = new RectangleF(x, y, _pdfIcon.ImageWidth, controlHeight);
            x += _pdfIcon.ImageWidth;

            _prevPageRect = new RectangleF(x, y, _prevPage.ImageWidth, controlHeight);
            x += _prevPage.ImageWidth;

            _pageTextRect = new RectangleF(x, y, textRect.Width, controlHeight);
            x += (int)textRect.Width;

            _nextPageRect = new RectangleF(x, y, _nextPage.ImageWidth, controlHeight);
            x += _nextPage.ImageWidth;
        }

        private void DrawControls(Graphics gx, int imageWidth, int imageHeight, int pageIndex, int pageCount)
        {
            CalcLayout(gx, imageWidth, imageHeight, pageCount);

            // fill control background
            gx.FillRectangle(Brushes.White, _controlRect);

            // draw content

            _pdfIcon.Draw(gx, _pdfIconRect.X, _pdfIconRect.Y);

            // Previous is disabled on the first page and next on the last. With pageIndex 0 of 5
            // the label reads "1/5" and only next is active.
            _prevPage.Draw(gx, _prevPageRect.X, _prevPageRect.Y, pageIndex > 0 ? ImageStrip.ImageState.Normal : ImageStrip.ImageState.Disabled);

            StringFormat format = new StringFormat(StringFormatFlags.NoClip);
            format.LineAlignment = StringAlignment.Center;
            format.Alignment = StringAlignment.Center;
            // The label is one-based and is centred in its rectangle without clipping.
            gx.DrawString(string.Format(_pageCountFmt, 1 + pageIndex, pageCount), _font, Brushes.Black, _pageTextRect, format);

            _nextPage.Draw(gx, _nextPageRect.X, _nextPageRect.Y, 1 + pageIndex < pageCount ? ImageStrip.ImageState.Normal : ImageStrip.ImageState.Disabled);
        }

        private void DrawImage2(Graphics gx, int x, int y, string resourcePath, ImageStrip.ImageState imageState)
        {
            using (ImageStrip strip = ImageStrip.FromResource(resourcePath))
            {
                strip.Draw(gx, x, y, imageState);
            }
        }
    }
}
