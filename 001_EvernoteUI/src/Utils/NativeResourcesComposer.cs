/*
 * Builds one XML document for the current UI culture and passes it to
 * GlobalWrapper.LoadNativeResources. The root RES element holds three sections in a fixed order:
 * localized strings, one bitmap encoded as base64, and HTML templates. Each entry is written
 * through WriteTag as an element named after its key. The document is composed in one
 * StringBuilder that is passed down through the section methods.
 */
namespace Evernote.UI.Utils
{
    #region usings

    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Evernote.Core.NativeObjects;
    using Evernote.UI.Controllers;
    using Evernote.UI.Properties;

    #endregion

    public static class NativeResourcesComposer
    {
        #region Constants
        /// <summary>
        /// Prepended only when looking up string resources. The element name keeps the bare key, so
        /// "NOTE_UNTITLEDNOTE" is read from "NATIVE_NOTE_UNTITLEDNOTE" and written as
        /// &lt;NOTE_UNTITLEDNOTE&gt;.
        /// </summary>
        private const string ResourcePrefix = "NATIVE_";
        /// <summary>
        /// Each entry serves as both the element name and, with the prefix added, the resource
        /// name. The array order is the output order.
        /// </summary>
        static string[] StringResources = {
                                              "SCREENCAPTURE_RECTSIZETIP",
                                              "SCREENCAPTURE_DESKTOPTITLE",
                                              "SCREENCAPTURE_WINDOWTITLE",
                                              "INKRECO_EVERNOTECOPYRIGHT",
                                              "INKRECO_ALLRIGHTSRESERVED",
                                              "MAILNOTE_NODEFMAILCLIENT",
                                              "NOTEMERGER_SOURCEURL",
                                              "NOTEMERGER_AUTHOR",
                                              "NOTEMERGER_MAP",
                                              "NOTE_UNTITLEDNOTE"
                                          };
        /// <summary>
        /// These keys are looked up without the prefix.
        /// </summary>
        static string[] HtmlResources = {
                                            "HTMLTEMPLATE_MAIL",
                                            "HTMLTEMPLATE_MAIL_NOTE",
                                            "HTMLTEMPLATE_MAIL_TB",
                                            "HTMLTEMPLATE_MAIL_NOTE_TB",
                                            "HTMLTEMPLATE_PRINT",
                                            "HTMLTEMPLATE_PRINT_NOTE",
                                            "HTMLTEMPLATE_EXPORT",
                                            "HTMLTEMPLATE_EXPORT_NOTE"
                                        };
        #endregion

        #region Public methods

        public static string GetNativeResourcesXml()
        {
            StringBuilder builder = new StringBuilder();

            // This one culture sets the lang attribute and is used for every resource lookup, so
            // the whole document is in a single language.
            CultureInfo uiCulture = ApplicationController.Instance.Facade.UiCulture;

            // For example a culture of "en-US" writes <RES lang="en-US"> followed by a newline.
            builder.AppendFormat("<RES lang=\"{0}\">", uiCulture.Name);
            builder.AppendLine();
            PrepareStringSection(builder, uiCulture);
            PrepareImageSection(builder, uiCulture);
            PrepareHtmlSection(builder, uiCulture);
            builder.AppendLine("</RES>");

            return builder.ToString();
        }

        #endregion

        private static void PrepareStringSection(StringBuilder builder, CultureInfo uiCulture)
        {
            builder.AppendLine("<STRING>");
            foreach (string stringKey in StringResources)
            {
                // ResourceManager.GetString returns null for a missing name, and AppendFormat
                // writes a null argument as empty text, so a missing string gives an empty
                // element.
                WriteTag(builder, stringKey, Properties.Resources.ResourceManager.GetString(ResourcePrefix + stringKey, uiCulture), false);
            }
            builder.AppendLine("</STRING>");
        }

        private static void PrepareImageSection(StringBuilder builder, CultureInfo uiCulture)
        {
            builder.AppendLine("<BITMAP>");
           
            byte[] bitmapData = null;
            // The using block disposes the bitmap once its bytes have been copied out.
            using(Bitmap bitmap = Properties.Resources.ScreenCapture_XHairTip)
            {
                using (MemoryStream mstream = new MemoryStream())
                {
                    // Saves the image in BMP format to memory, then base64 encodes the bytes so
                    // the binary data fits in a text element.
                    bitmap.Save(mstream, System.Drawing.Imaging.ImageFormat.Bmp);
                    bitmapData = mstream.ToArray();
                }
            }
            if (bitmapData != null)
            {
                string base64Data = System.Convert.ToBase64String(bitmapData); 
                WriteTag(builder, "SCREENCAPTURE_CROSSHAIRTIP", base64Data, false);
            }
            builder.AppendLine("</BITMAP>");

        }

        private static void PrepareHtmlSection(StringBuilder builder, CultureInfo uiCulture)
        {
            builder.AppendLine("<HTML>");
            foreach (string htmlKey in HtmlResources)
            {
                // These lookups use the bare key without the prefix, as the note on HtmlResources
                // states.
                WriteTag(builder, htmlKey, Properties.Resources.ResourceManager.GetString(htmlKey, uiCulture), true);
            }
            builder.AppendLine("</HTML>");
        }

        /// <summary>
        /// Inserts the value verbatim between the opening and closing tags. With useCdata the value
        /// is wrapped in a CDATA section, so markup in the HTML templates is not parsed as part of
        /// the document.
        /// </summary>
        private static void WriteTag(StringBuilder builder, string tag, string value, bool useCdata)
        {
            if (useCdata)
            {
                builder.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", tag, value);
            }
            else
                builder.AppendFormat("<{0}>{1}</{0}>", tag, value);
        }

        /// <summary>
        /// Rebuilds the XML on each call, so it reflects the UI culture in effect at that moment.
        /// </summary>
        public static void SetNativeResources()
        {
            string nativeResourceXml = GetNativeResourcesXml();
            GlobalWrapper.LoadNativeResources(nativeResourceXml);
        }

    }
}
