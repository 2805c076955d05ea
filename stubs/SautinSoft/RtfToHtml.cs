// Replacement for SautinSoft's RtfToHtml (a commercial library that is not served), with only the
// members the note client calls. The conversion itself is done by the RtfPipe package.
// It has no licence logic of its own: Serial is kept as given and not checked.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using RtfPipe;

namespace SautinSoft
{
    public enum eOutputFormat
    {
        HTML_401,
        XHTML_10_Transitional,
    }

    public enum eEncoding
    {
        UTF_8,
    }

    public enum eHtmlParts
    {
        Html_completely,
        HtmlFragment,
    }

    /// <summary>
    /// An image taken out of the RTF; the HTML refers to it by Cid.
    /// </summary>
    public class SautinImage
    {
        public Image Img { get; set; }
        public string Cid { get; set; }
    }

    public class RtfToHtml
    {
        public class ImageStyleOptions
        {
            /// <summary>
            /// True puts each image into the HTML as a data address; false hands it out in the
            /// images list.
            /// </summary>
            public bool IncludeImageInHtml { get; set; }
        }

        public class TextStyleOptions
        {
            public bool InlineCSS { get; set; }
        }

        public RtfToHtml()
        {
            ImageStyle = new ImageStyleOptions { IncludeImageInHtml = true };
            TextStyle = new TextStyleOptions { InlineCSS = true };
            HtmlParts = eHtmlParts.Html_completely;
        }

        public eOutputFormat OutputFormat { get; set; }
        public eEncoding Encoding { get; set; }
        public string Serial { get; set; }
        public eHtmlParts HtmlParts { get; set; }
        public ImageStyleOptions ImageStyle { get; private set; }
        public TextStyleOptions TextStyle { get; private set; }

        /// <summary>
        /// Converts an RTF document to HTML. Unless images go inline, each picture is added to
        /// images as a SautinImage and its img tag points at the image's Cid.
        /// </summary>
        public string ConvertString(string rtf, ArrayList images)
        {
            var settings = new RtfHtmlSettings();
            int count = 0;
            settings.ImageUriGetter = picture =>
            {
                if (ImageStyle.IncludeImageInHtml || images == null)
                    return "data:" + picture.MimeType() + ";base64," + Convert.ToBase64String(picture.Bytes);
                var cid = string.Format("image{0}{1}", ++count, Extension(picture.MimeType()));
                images.Add(new SautinImage { Img = Image.FromStream(new MemoryStream(picture.Bytes)), Cid = cid });
                return cid;
            };
            var html = Rtf.ToHtml(rtf, settings);
            if (HtmlParts == eHtmlParts.Html_completely)
                html = "<html><body>" + html + "</body></html>";
            return html;
        }

        private static string Extension(string mimeType)
        {
            switch (mimeType)
            {
                case "image/png": return ".png";
                case "image/jpeg": return ".jpg";
                case "image/gif": return ".gif";
                case "image/bmp": return ".bmp";
                default: return ".wmf";
            }
        }
    }
}
