/*
 * Converts between ENML and HTML through the native Evernote.NativeCore library, passing managed
 * callbacks that the native code invokes while it parses. Public events store subscriber handlers
 * in private delegate fields, and the private callbacks unmarshal native pointers to strings, call
 * those handlers with the current Note, and write the possibly changed strings back as new
 * CoTaskMem Unicode buffers. Both directions also rewrite tags with regular expressions: img tags
 * in HTML and en-media tags in ENML keep only their first type attribute. NormalizeHtml chains the
 * two conversions into an HTML to ENML to HTML round trip. The mode chosen there decides which
 * crypt, resource and image handlers take part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Base;
using Evernote.Core.Entities;
using Evernote.Core.Exceptions;
using Resource = Evernote.Core.Entities.Resource;

namespace Evernote.Core.NativeObjects
{
    /// <summary>
    /// Note, StartParams and the event handlers must be set before converting, because the native
    /// callbacks read them during the native call.
    /// </summary>
    public class ENConverter : NativeObject
    {
        /// <summary>
        /// Returned to the native HTML-to-ENML parser for each recognized resource.
        /// InternalOnResourceRecognized falls back to saveAsImg, and OnResourceIgnoreAction always
        /// returns remove.
        /// </summary>
        public enum ImageAction_e
        {
            ImageAction_remove,
            ImageAction_saveAsImg,
            ImageAction_convertToEnMedia
        }

        /// <summary>
        /// Cast to int and passed unchanged as the flags argument of ConvertENMLtoHTML, so All is
        /// 0, InnerHtml is 1 and DropLinks is 2.
        /// </summary>
        public enum ConvertEnml2HtmlMode
        {
            All,
            InnerHtml,
            DropLinks
        }

        /// <summary>
        /// RawENMLPaste and RawENMLpaste are aliases with the same value as AllInternalPaste.
        /// NormalizeHtml treats any value other than All and AllInternalPaste the same way.
        /// </summary>
        public enum ConvertHtml2EnmlMode
        {
            All,
            RichText,
            AllInternalPaste,
            CONVERT_PLAINTEXT,
            PreventWarning,
            RawENMLPaste = AllInternalPaste,
            RawENMLpaste = AllInternalPaste
        }

        /// <summary>
        /// The IntPtr-based delegates are the signatures the native library calls. The OnNote*
        /// delegates below are the string-based ones that subscribers implement.
        /// </summary>
        public delegate void OnImageMedia([In, Out] ref IntPtr hash, [In, Out] ref int width);
        public delegate ImageAction_e OnResourceRecognizedInHTML([In, Out] ref IntPtr res, [In, Out] ref IntPtr md5, [In, Out] ref IntPtr type);
        public delegate ImageAction_e OnNativeResourceRecognizedInHTML(ENConverter converter, ref string res,
            ref string md5, ref string type, Note note);


        public delegate void OnAudioMedia([In, Out] ref IntPtr url, [In, Out] ref IntPtr button);

        /// <summary>
        /// The native side supplies these strings as wide strings, which the LPWStr marshaling
        /// turns into managed strings before the call.
        /// </summary>
        public delegate void OnCryptedContent([MarshalAs(UnmanagedType.LPWStr)] string crypted,
                                              int id,
                                              [MarshalAs(UnmanagedType.LPWStr)] string hint,
                                              [MarshalAs(UnmanagedType.LPWStr)] string cipher,
                                              [MarshalAs(UnmanagedType.LPWStr)] string length);

        public delegate int OnGetFontSize(ref string fontSize);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "ConvertENMLtoHTML")]
        private static extern bool ConvertENMLtoHTML(byte[] enml,
                                                     out IntPtr html,
                                                     OnImageMedia onImageMedia,
                                                     OnAudioMedia onAudioMedia,
                                                     OnAudioMedia onPdfMedia,
                                                     OnCryptedContent onCryptedContent,
                                                     out int size,
                                                     out ENError error,
                                                     int flags);

        [DllImport("Evernote.NativeCore.dll", EntryPoint = "ConvertHTMLtoENML")]
        private static extern bool ConvertHTMLtoENML(byte[] html,
                                                     out IntPtr enml,
                                                     out int count,
                                                     OnResourceRecognizedInHTML onImageMedia,
                                                     HTMLtoENMLCryptContent onCrypt,
                                                     HTMLtoENMLGetFontSize getFontSizeCallback,
                                                     out ENError error);


        public delegate void HTMLtoENMLCryptContent(int index,
                                                    [In, Out] ref IntPtr crypted, 
                                                    [In, Out] ref IntPtr hint, 
                                                    [In, Out] ref IntPtr cipher,
                                                    [In, Out] ref IntPtr length);

        public delegate int HTMLtoENMLGetFontSize(
            [In, Out] ref IntPtr getFontSizeCallback);

        /// <summary>
        /// The handlers receive the strings by ref, so a subscriber can replace a hash, url or
        /// button text and the callback sends that replacement back to native code.
        /// </summary>
        public delegate void OnNoteImageMedia(ref string hash, ref int width, Note note, ENConverter converter);
        public delegate void OnNoteAudioMedia(ref string url, ref string button, Note note, ENConverter converter);
        public delegate void OnNoteCryptedContent(ENConverter converter, Note note,
           string crypted, int id, string hint, string cipher, string length);

        public const string ImageRegexPattern = @"<img[^>]+>";
        /// <summary>
        /// Captures the value of a double-quoted src attribute in the named group "src".
        /// </summary>
        public const string ImageSrcRegex = @"src\s*=\s*""(?<src>[^""]+)""";

        /// <summary>
        /// _sync serializes whole ENML-to-HTML conversions. _syncObject serializes the subscriber
        /// calls made from native callbacks.
        /// </summary>
        readonly Object _sync = new object();
        readonly Object _syncObject = new Object();

        OnNoteImageMedia ImageMediaParsedAction;
        OnNoteAudioMedia AudioMediaParsedAction;
        OnNoteAudioMedia PdfMediaParsedAction;
        OnNativeResourceRecognizedInHTML ResourceRecognizedInHTMLAction;
        OnNoteCryptedContent CryptedContentHandler;
        OnGetFontSize GetFontSizeHandler;

        /// <summary>
        /// Matches img tags with at least one character after "img", in any case.
        /// </summary>
        readonly Regex findImageRe = new Regex(ImageRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        readonly Regex findEnMedia = new Regex("<en-media[^>]+>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// This pattern is case-sensitive and only matches double-quoted type attributes. Evaluator
        /// uses it to find duplicates.
        /// </summary>
        readonly Regex findTypesRe = new Regex("type=\"[^\"]*\"");

        public ConversionType Type { get; set; }
        public HashSet<int> ActualResources = new HashSet<int>();

        public object Tag { get; set; }

        public Note Note { get; set; }

        public NormalizeParams StartParams { get; set; }

        /// <summary>
        /// The add and remove accessors in these events are marked Synchronized, so they lock on
        /// this instance and concurrent subscriptions cannot lose a handler.
        /// </summary>
        public event OnNoteImageMedia ImageMedia
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ImageMediaParsedAction += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ImageMediaParsedAction -= value; }
        }

        public event OnNoteAudioMedia AudioMedia
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { AudioMediaParsedAction += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { AudioMediaParsedAction -= value; }
        }

        public event OnNoteAudioMedia PdfMedia
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { PdfMediaParsedAction += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { PdfMediaParsedAction -= value; }
        }

        public event OnNativeResourceRecognizedInHTML ResourceRecognized
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ResourceRecognizedInHTMLAction += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ResourceRecognizedInHTMLAction -= value; }
        }

        public event OnNoteCryptedContent CryptedContent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { CryptedContentHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { CryptedContentHandler -= value; }
        }

        public event OnGetFontSize GetFontSizeAction
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { GetFontSizeHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { GetFontSizeHandler -= value; }
        }

        /// <summary>
        /// Uses mode All and keeps img tags, with duplicate type attributes removed.
        /// </summary>
        public string ConvertEnmlToHtml(string enml)
        {
            return ConvertEnmlToHtml(enml, ConvertEnml2HtmlMode.All, Evaluator);
        }

        /// <summary>
        /// The result is the UTF-8 HTML built by native code, after imageEvaluator has rewritten
        /// each img tag. A null enml returns an empty string without calling native code.
        /// </summary>
        public string ConvertEnmlToHtml(string enml, ConvertEnml2HtmlMode flags, MatchEvaluator imageEvaluator)
        {
            lock(_sync)
            {
                if (enml == null)
                {
                    return String.Empty;
                }

                ENError error;
                IntPtr htmlPtr;

                Encoding utf8 = new UTF8Encoding();
                // Duplicate type attributes are removed from en-media tags before the text reaches
                // the native parser.
                enml = findEnMedia.Replace(enml, Evaluator);
                // The trailing NUL makes the byte buffer end like a C string for the native side.
                var enmlBytes = utf8.GetBytes(enml + "\0");

                int size;
                ConvertENMLtoHTML(enmlBytes, out htmlPtr, OnImageMediaParsed, OnAudioMediaParsed, OnPdfMediaParsed, OnCryptedContentCallback, out size, out error, (int)flags);
                // The native error is handed to ExceptionManager before any output is read.
                ExceptionManager.ThrowException(error, false);

                string html = null; 
                byte[] htmlBytes;

                ArrayUtils.CreateArray(htmlPtr, size, out htmlBytes, true); 
                // A null array from the native buffer is treated as empty output, which yields an
                // empty HTML string.
                htmlBytes = htmlBytes ?? new byte[0];
                html = utf8.GetString(htmlBytes);
                html = findImageRe.Replace(html, imageEvaluator); 
                return html;
            }          
        }

        /// <summary>
        /// Keeps the first type attribute of a tag and deletes each later one, searching again
        /// after every removal because the indexes shift. Example: &lt;en-media type="image/png"
        /// hash="h" type="image/gif"&gt; becomes &lt;en-media type="image/png" hash="h" &gt;.
        /// </summary>
        private string Evaluator(Match match)
        {
            string img = match.Value;
            MatchCollection types = findTypesRe.Matches(img);
            while (types.Count > 1)
            {
                img = img.Remove(types[1].Index, types[1].Length);
                types = findTypesRe.Matches(img);
            }
            return img;
        }

        /// <summary>
        /// Used as the image evaluator when images must be dropped, so every img tag becomes empty.
        /// </summary>
        private string RemoveImageEvaluator(Match match)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sends HTML through ConvertHtmlToEnml and back through ConvertEnmlToHtml. Links are
        /// rewritten first. By default encrypted blocks get no content, every resource is removed
        /// and every img tag is stripped. Only All and AllInternalPaste keep resources and images.
        /// </summary>
        public string NormalizeHtml(string html, ConvertHtml2EnmlMode convertMode, ConvertEnml2HtmlMode toHtmlMode)
        {
            Regex regexLink = new Regex(String.Format(@"<A[^>]+>"), RegexOptions.IgnoreCase);
            html = regexLink.Replace(html, ReplaceHref);
            HTMLtoENMLCryptContent crypter = null;
            OnResourceRecognizedInHTML mediaRecognizer = OnResourceIgnoreAction;
            HTMLtoENMLGetFontSize fontSizeGetter = InternalOnGetFontSize;
            MatchEvaluator imgRemover = RemoveImageEvaluator;
            if (convertMode == ConvertHtml2EnmlMode.All || convertMode == ConvertHtml2EnmlMode.AllInternalPaste)
            {
                // The two crypt handlers differ only in their source: All reads
                // Note.CryptedContents, while AllInternalPaste reads
                // StartParams.Data.CryptedContents.
                if (convertMode == ConvertHtml2EnmlMode.All)
                    crypter = InternalHTMLtoENMLCrypt;
                else
                {
                    crypter = InternalHTMLtoENMLCrypt2;
                }
                mediaRecognizer = InternalOnResourceRecognized;
                imgRemover = Evaluator;
            }
            string enml = ConvertHtmlToEnml(html, mediaRecognizer, crypter, fontSizeGetter);
            html = ConvertEnmlToHtml(enml, toHtmlMode, imgRemover);
            return html;
        }

        /// <summary>
        /// Rewrites a single &lt;a ...&gt; tag. A tag without a double-quoted href stays unchanged.
        /// A link that Resource.GetResourceIdFromUrl maps to a nonzero id is deleted. A valid URL
        /// becomes a bare &lt;a href="..."&gt; that drops any other attributes. Anything else stays
        /// as it was.
        /// </summary>
        private string ReplaceHref(Match match)
        {
            Regex regexLink = new Regex("href=\"(?<href>[^\"]+)\"", RegexOptions.IgnoreCase);
            string href = regexLink.Match(match.Value).Groups["href"].Value;
            if (string.IsNullOrEmpty(href))
            {
                return match.Value;
            }
            if (Resource.GetResourceIdFromUrl(href) != 0)
            {
                return string.Empty;
            }
            string anchor;
            string baseUrl = Note != null ? Note.BaseUrl : null;
            if (TryGetValidUrl(href, baseUrl, out anchor))
            {
                return anchor;
            }
            return match.Value;
        }

        public static bool TryGetValidUrl(string href, string baseUrl, out string anchor)
        {
            try
            {
                anchor = null;
                if (string.IsNullOrEmpty(href))
                {
                    return false;
                }
                String res = href;
                Uri uri;
                string newUri = res;
                //check uri with protocol
                if (!(Uri.TryCreate(res, UriKind.Absolute, out uri)) && !res.ToLower().StartsWith("http://"))
                {
                    newUri = "http://" + res.Trim();
                }
               
                if (Uri.TryCreate(newUri, UriKind.Absolute, out uri) && uri.Scheme != "en-resource")
                {
                    //use original uri (with protocol MAILTO:, PHONE:, SMS:) or without protocol
                    anchor = string.Format("<a href=\"{0}\">", uri.OriginalString);
                }
                if (anchor != null)
                {
                    return true;
                }
                //check relative uri
                if (Uri.TryCreate(res, UriKind.Relative, out uri) && !string.IsNullOrEmpty(baseUrl))
                {
                    anchor = string.Format("<a href=\"{0}\">", baseUrl + '/' + res.TrimStart('/'));
                }
                return (anchor != null);
            }
            catch (Exception ex)
            {
                // The inputs are attached to the exception's Data before rethrowing, and the bare
                // throw keeps the original stack trace.
                ex.Data["Href"] = href;
                ex.Data["BaseUrl"] = baseUrl;
                throw;
            }
        }

        /// <summary>
        /// This is the full conversion: resources go to the ResourceRecognized subscribers,
        /// encrypted blocks are filled from Note and font sizes come from GetFontSizeAction.
        /// </summary>
        public string ConvertHtmlToEnml(string html)
        {
            return ConvertHtmlToEnml(html, InternalOnResourceRecognized, InternalHTMLtoENMLCrypt, InternalOnGetFontSize);
        }

        /// <summary>
        /// Unlike ConvertEnmlToHtml, this overload takes no lock. A null html reaches native code
        /// as just the NUL terminator, because concatenating null with "\0" yields "\0".
        /// </summary>
        public string ConvertHtmlToEnml(string html, OnResourceRecognizedInHTML onResourceAction, HTMLtoENMLCryptContent onCryptedContentAction, HTMLtoENMLGetFontSize onGetFontSizeAction)
        {
            IntPtr enmlPtr;
            ENError error;
            Encoding utf8 = new UTF8Encoding();
            if (!String.IsNullOrEmpty(html))
            {
                // Img tags are cleaned of duplicate type attributes before native parsing. The
                // en-media tags in the produced ENML get the same cleanup afterwards.
                html = findImageRe.Replace(html, Evaluator);
            }
            var htmlBytes = utf8.GetBytes(html + "\0");
            int size;
            ConvertHTMLtoENML(htmlBytes, out enmlPtr, out size, onResourceAction, onCryptedContentAction, onGetFontSizeAction, out error);
            ExceptionManager.ThrowException(error, false);
            byte[] enmlBytes;
            ArrayUtils.CreateArray(enmlPtr, size, out enmlBytes, true);
            enmlBytes = enmlBytes ?? new byte[0];
            string enml = utf8.GetString(enmlBytes);
            enml = findEnMedia.Replace(enml, Evaluator);
            return enml;
        }

        /// <summary>
        /// Native code asks for encrypted block number index. When a CryptedContent with that Id
        /// exists, its crypted text, hint and cipher are written out as new CoTaskMem Unicode
        /// strings; when none exists, the pointers are left as native code passed them. Any
        /// exception, including one from a null Note, is logged instead of propagating into native
        /// code.
        /// </summary>
        private void InternalHTMLtoENMLCrypt(int index, ref IntPtr crypted, ref IntPtr hint, ref IntPtr cipher,
                                             ref IntPtr length)
        {
            try
            {
                CryptedContent content = Note.CryptedContents.FirstOrDefault(c => c.Id == index);
                if (content != null)
                {
                    crypted = Marshal.StringToCoTaskMemUni(content.Crypted);
                    hint = Marshal.StringToCoTaskMemUni(content.Hint);
                    cipher = Marshal.StringToCoTaskMemUni(content.Cipher);
                    length = Marshal.StringToCoTaskMemUni("64");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void InternalHTMLtoENMLCrypt2(int index, ref IntPtr crypted, ref IntPtr hint, ref IntPtr cipher,
                                             ref IntPtr length)
        {
            try
            {
                CryptedContent content = StartParams.Data.CryptedContents.FirstOrDefault(c => c.Id == index);
                if (content != null)
                {
                    crypted = Marshal.StringToCoTaskMemUni(content.Crypted);
                    hint = Marshal.StringToCoTaskMemUni(content.Hint);
                    cipher = Marshal.StringToCoTaskMemUni(content.Cipher);
                    length = Marshal.StringToCoTaskMemUni("64");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Unmarshals the resource, hash and type, lets the subscriber edit them, and returns the
        /// subscriber's action. Without a subscriber, or when one throws, the action is saveAsImg
        /// and the pointers stay unchanged.
        /// </summary>
        private ImageAction_e InternalOnResourceRecognized(ref IntPtr res, ref IntPtr md5, ref IntPtr type)
        {
            try
            {
                if (ResourceRecognizedInHTMLAction != null)
                {
                    lock (_syncObject)
                    {
                        var resource = res.ToStringUniFromBstr();
                        var hash = md5.ToStringUniFromBstr();
                        var t = type.ToStringUniFromBstr();
                        var result = ResourceRecognizedInHTMLAction(this, ref resource, ref hash, ref t, Note);
                        
                        res = Marshal.StringToCoTaskMemUni(resource);
                        md5 = Marshal.StringToCoTaskMemUni(hash);
                        type = Marshal.StringToCoTaskMemUni(t);
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return ImageAction_e.ImageAction_saveAsImg;
        }

        /// <summary>
        /// Returns the subscriber's number for the font-size string. It returns 0 when there is no
        /// subscriber, the string is null, or the handler throws. Changes the handler makes to the
        /// string are not passed back to native code.
        /// </summary>
        private int InternalOnGetFontSize(ref IntPtr fontSize)
        {
            try
            {
                if (GetFontSizeHandler != null)
                {
                    var size = fontSize.ToStringUniFromBstr();
                    if (size != null)
                    {
                        return GetFontSizeHandler(ref size);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
            return 0;
        }

        private ImageAction_e OnResourceIgnoreAction(ref IntPtr res, ref IntPtr md5, ref IntPtr type)
        {
            return ImageAction_e.ImageAction_remove;
        }

        /// <summary>
        /// The width goes to the handler by ref directly, so an edit reaches native code without
        /// any conversion. Only the hash needs to be copied into a new buffer.
        /// </summary>
        private void OnImageMediaParsed(ref IntPtr hash, ref int width)
        {
            try
            {
                if (ImageMediaParsedAction != null)
                {
                    lock (_syncObject)
                    {
                        string str = hash.ToStringUniFromBstr();
                        ImageMediaParsedAction(ref str, ref width, Note, this);
                        hash = Marshal.StringToCoTaskMemUni(str);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The strings arrive already marshaled. Unlike the media callbacks, this one calls its
        /// handler without taking _syncObject.
        /// </summary>
        private void OnCryptedContentCallback(string crypted, int id, string hint, string cipher, string length)
        {
            try
            {
                if (CryptedContentHandler != null)
                {
                    CryptedContentHandler(this, Note, crypted, id, hint, cipher, length);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// The audio and PDF callbacks follow the same pattern: they unmarshal url and button text,
        /// let the subscriber replace them, and write both back as new buffers.
        /// </summary>
        private void OnAudioMediaParsed(ref IntPtr url, ref IntPtr button)
        {
            try
            {
                if (AudioMediaParsedAction != null)
                {
                    lock (_syncObject)
                    {
                        var str = url.ToStringUniFromBstr();
                        var str1 = button.ToStringUniFromBstr();
                        AudioMediaParsedAction(ref str, ref str1, Note, this);
                        url = Marshal.StringToCoTaskMemUni(str);
                        button = Marshal.StringToCoTaskMemUni(str1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        private void OnPdfMediaParsed(ref IntPtr url, ref IntPtr button)
        {
            try
            {
                if (PdfMediaParsedAction != null)
                {
                    lock (_syncObject)
                    {
                        var str = url.ToStringUniFromBstr();
                        var str1 = button.ToStringUniFromBstr();
                        PdfMediaParsedAction(ref str, ref str1, Note, this);
                        url = Marshal.StringToCoTaskMemUni(str);
                        button = Marshal.StringToCoTaskMemUni(str1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Drops the references to the Note and the Tag and empties ActualResources before the base
        /// class releases its own state.
        /// </summary>
        public override void Dispose()
        {
            Note = null;
            ActualResources.Clear();
            Tag = null;
            base.Dispose();
        }
    }

    /// <summary>
    /// Carries the settings for a normalization run. In this file only Data.CryptedContents is
    /// read, through StartParams in InternalHTMLtoENMLCrypt2.
    /// </summary>
    public class NormalizeParams
    {
        public Note Note { get; set; }
        public HtmlPackageData Data { get; set; }
        public bool PreparePackageResources { get; set; }
        public ENConverter.OnNoteCryptedContent OnNoteCryptedContentHandler { get; set; }
        public bool ChangeNoteTitle { get; set; }
        public ENConverter.ConvertHtml2EnmlMode ConvertMode { get; set; }
        public bool SizeExceeded { get; set; }
        public bool DisableErrorNotifications { get; set; }
    }
}
