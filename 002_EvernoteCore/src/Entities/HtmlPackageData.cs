/*
 * Parses clipboard-style HTML packages and exposes the result as Html, Fragment, Title, header
 * values and a dictionary of resources keyed by URL. The byte constructor decodes UTF-8 text up to
 * the closing HTML tag and runs ParseData. ParseData runs SetFields, which reads the Name:value
 * header lines and the HTMLPart offsets, and then SetStringValues, which cuts out the fragment,
 * the HTML and the title. ParseResourceData then uses those offsets to slice resource bytes from
 * the raw buffer. Static helpers escape plain text to HTML, strip tags, adjust Office markup,
 * compare HTML while ignoring image attributes, and convert RTF to HTML. CryptedContent holds the
 * fields of one encrypted section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Text;
using Evernote.Core.NativeObjects;
using SautinSoft;

namespace Evernote.Core.Entities
{
    [Serializable]
    public class CryptedContent
    {
        private int _id;
        private string _crypted;
        private string _cipher;
        private string _length;
        private string _hint;

        public CryptedContent(int id, string crypted, string cipher, string length, string hint)
        {
            _id = id;
            _crypted = crypted;
            _cipher = cipher;
            _length = length;
            _hint = hint;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Crypted
        {
            get { return _crypted; }
            set { _crypted = value; }
        }
        public string Cipher
        {
            get { return _cipher; }
            set { _cipher = value; }
        }
        public string Length
        {
            get { return _length; }
            set { _length = value; }
        }
        public string Hint
        {
            get { return _hint; }
            set { _hint = value; }
        }

        /// <summary>
        /// Compares only Crypted, Cipher, Length and Hint, ignoring Id. A null or
        /// non-CryptedContent argument falls through to the inherited Equals with null, which
        /// returns false.
        /// </summary>
        public bool IsEquals(object obj)
        {
            if (obj == null)
                return this.Equals(obj);

            var cryptedObj = obj as CryptedContent;
            if (cryptedObj == null)
                return this.Equals(cryptedObj);

            return (string.Equals(_crypted, cryptedObj.Crypted) && string.Equals(_cipher, cryptedObj.Cipher) &&
                string.Equals(_length, cryptedObj.Length) && string.Equals(_hint, cryptedObj.Hint));
        }
    }

    [Serializable]
    public class HtmlPackageData
    {
        /// <summary>
        /// Reused by SetFields for each header pattern in turn.
        /// </summary>
        private Regex regex;
        private string _fragment;
        /// <summary>
        /// Start/end byte offsets read from HTMLPart header lines; stays null when there are none,
        /// and ParseResourceData then does nothing.
        /// </summary>
        private List<HtmlPart> _parts;

        public enum ClipType
        {
            None,
            Web,
            Outlook,
        }

        /// <summary>
        /// Without Singleline, .* stops at a line break, so a title is found only when the opening
        /// and closing tags share one line.
        /// </summary>
        private readonly Regex titleRe = new Regex("\\<TITLE\\>(?<value>.*)\\<\\/TITLE\\>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static readonly string CF_FORMAT = typeof(HtmlPackageData).ToString();
        public static readonly string CF_FORMAT_GUID = "WebKit Smart Paste Format";

        #region Properties

        /// <summary>
        /// Applied after escaping in NormalizeSimpleText; a tab becomes five non-breaking spaces.
        /// </summary>
        private static readonly Dictionary<string, string> _simpleTextReplacements = new Dictionary<string, string>{
            { Environment.NewLine, "<br/>" }, { "\t", "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" }
        };

        public string Version { get; protected set; }

        public int StartHTML { get; protected set; }

        public int EndHTML { get; protected set; }

        public int StartFragment { get; protected set; }

        public int EndFragment { get; protected set; }

        public int EnNoteFlag { get; protected set; }

        public DateTime ENCreationDate { get; protected set; }

        public string SourceURL { get; protected set; }

        public Dictionary<string, Resource> Resources { get; protected set; }

        public List<CryptedContent> CryptedContents { get; set; }

        public bool IsCreatedByClipper { get; protected set; }

        public ClipType ClipperType { get; protected set; }

        public string Fragment
        {
            get
            {
                // Falls back to the whole Html when no fragment was found or set.
                if (string.IsNullOrEmpty(_fragment))
                    return Html;

                return _fragment;
            }
            protected set { _fragment = value; }
        }

        public string Html { get; protected set; }

        public string Title { get; protected set; }

        #endregion

        /// <summary>
        /// Removes only the first case-insensitive occurrence of each tag string: tag "&lt;b&gt;"
        /// on "&lt;B&gt;x&lt;b&gt;y" gives "x&lt;b&gt;y". Null tags are skipped.
        /// </summary>
        public static string SimpleRemoveTags(string inputHtml, IEnumerable<string> tags)
        {
            if (inputHtml == null)
                return null;

            foreach (var tag in tags)
            {
                if (tag == null)
                    continue;

                var start = inputHtml.IndexOf(tag, StringComparison.InvariantCultureIgnoreCase);
                if (start != -1)
                {
                    inputHtml = inputHtml.Remove(start, tag.Length);
                }
            }

            return inputHtml;
        }

        public static bool IsMSHTML(string html)
        {
            // The match is an exact, case-sensitive search for the root element text with the
            // Office namespace declarations.
            return html != null && (html.Contains("<html xmlns:v=\"urn:schemas-microsoft-com:vml\"") ||
                html.Contains("<html xmlns:o=\"urn:schemas-microsoft-com:office:office\""));
        }

        public static string FixMSHTML(string html)
        {
            if (html == null)
                return null;

            // Turns Office downlevel conditional markers into ordinary HTML comments, which hides
            // the content between them, and turns vertical tabs into line breaks.
            return html.Replace("<![if !supportLists]>", "<!--[if !supportLists]>").
                Replace("<![endif]>", "<![endif]-->").
                Replace("\v", "<br/>");
        }

        /// <summary>
        /// Format pattern for one Name:value header line; with Multiline, ^ and $ bound each line.
        /// </summary>
        private const string Expression = @"^{0}:(?<value>.*)$";
        /// <summary>
        /// Matches an HTMLPart:start,end line holding two decimal byte offsets.
        /// </summary>
        private const string HtmlPartExpression = @"^HTMLPart:(?<start>\d+)\,(?<end>\d+)";

        public const string StartFragmentTag = "<!--StartFragment-->";
        public const string EndFragmentTag = "<!--EndFragment-->";
        public const string StartHTMLTag = "<HTML>";
        public const string EndHTMLTag = "</HTML>";
        public const string StartBODYTag = "<BODY>";
        public const string StartBODYTagRe = "<BODY[^>]*>";
        public const string EndBODYTag = "</BODY>";
        public const string StartHEADTag = "<HEAD>";
        public const string EndHEADTag = "</HEAD>";

        /// <summary>
        /// Returns the text after the first BODY start tag, up to the last &lt;/BODY&gt;, trimmed
        /// of CR and LF: "&lt;body&gt;\r\nHi\r\n&lt;/body&gt;" gives "Hi". With no BODY tag, the
        /// whole string is only trimmed.
        /// </summary>
        public static string GetBodyContents(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            var match = Regex.Match(html, StartBODYTagRe, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                html = html.Substring(match.Index + match.Length);
                var bodyInd = html.LastIndexOf(EndBODYTag, StringComparison.InvariantCultureIgnoreCase);
                if (bodyInd != -1)
                    html = html.Substring(0, bodyInd);
            }

            if (!string.IsNullOrEmpty(html))
                return html.Trim(new[] {'\r', '\n'});

            return html;
        }

        /// <summary>
        /// Compares two html strings
        /// </summary>
        /// <param name="ignoreImgAttributes">Some html attributes for images could be changed when clipping from web, also ENML don't contain width/height attributes</param>
        public static int CompareHtmlStrings(string html1, string html2, bool ignoreCase, bool ignoreImgAttributes)
        {
            // With image attributes ignored, null and empty count as equal, and an empty string
            // sorts before any non-empty one.
            if (ignoreImgAttributes)
            {
                if (string.IsNullOrEmpty(html1) && !string.IsNullOrEmpty(html2))
                    return -1;

                if (string.IsNullOrEmpty(html2) && !string.IsNullOrEmpty(html1))
                    return 1;

                if (string.IsNullOrEmpty(html1) && string.IsNullOrEmpty(html2))
                    return 0;

                var imgRe = new Regex("<img[^>]+>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Each img tag whose src holds a resource id is rebuilt in a canonical form, so
                // differing width or height no longer affect the result.
                html1 = imgRe.Replace(html1, Evaluator);
                html2 = imgRe.Replace(html2, Evaluator);
            }
            // Culture-sensitive comparison; the result is negative, zero or positive.
            return string.Compare(html1, html2, ignoreCase);
        }

        public static string NormalizeSimpleText(string text)
        {
            // Null or empty input returns null, not an empty string.
            if (string.IsNullOrEmpty(text))
                return null;

            text = StringToHTMLString(text);

            var result = new StringBuilder(text);
            foreach (var keyValuePair in _simpleTextReplacements)
            {
                result = result.Replace(keyValuePair.Key, keyValuePair.Value);
            }

            return result.ToString();
        }

        public static string StringToHTMLString(string notEscaped)
        {
            // A null argument throws NullReferenceException here.
            var strResult = new StringBuilder(notEscaped.Length);
            var whitespace = false;

            for (int i = 0, length = notEscaped.Length; i < length; ++i)
            {
                var ch = notEscaped[i];
                if (ch == ' ')
                {
                    // Alternates plain space and &nbsp; so that runs of spaces survive HTML
                    // whitespace collapsing. Three spaces become " &nbsp; ".
                    if (whitespace)
                    {
                        whitespace = false;
                        strResult.Append("&nbsp;");
                    }
                    else
                    {
                        whitespace = true;
                        strResult.Append(' ');
                    }
                }
                else
                {
                    // Any other character ends a run of spaces, so the next space is written
                    // plainly again.
                    whitespace = false;
                    if (ch == '"')
                    {
                        strResult.Append("&quot;");
                    }
                    else if (ch == '&')
                    {
                        strResult.Append("&amp;");
                    }
                    else if (ch == '<')
                    {
                        strResult.Append("&lt;");
                    }
                    else if (ch == '>')
                    {
                        strResult.Append("&gt;");
                    }
                    else if (ch == '\n')
                    {
                        // LF becomes a line break, while CR falls to the last branch and is kept
                        // as is.
                        strResult.Append("<br/>");
                    }
                    else
                    {
                        // Characters from 160 up become decimal entities: 'é' (233) becomes
                        // "&#233;". Surrogate pairs are written as two separate entities. A CR is
                        // passed through as is.
                        int num = 0xffff & ch;
                        if (num < 160)
                        {
                            strResult.Append(ch);
                        }
                        else
                        {
                            strResult.Append("&#");
                            strResult.Append(num.ToString());
                            strResult.Append(';');
                        }
                    }
                }
            }
            return strResult.ToString();
        }

        /// <summary>
        /// Rebuilds an img tag from a new Resource carrying only the id, the index and the MIME
        /// type derived from the URL's extension. A tag with no double-quoted src, or with an id of
        /// 0, is returned unchanged.
        /// </summary>
        private static string Evaluator(Match match)
        {
            var srcRe = new Regex("src\\s*=\\s*\"(?<src>[^\"]+)\"", RegexOptions.IgnoreCase);
            var whole = match.Value;
            var srcMatch = srcRe.Match(whole);
            if (srcMatch.Success)
            {
                int index;
                var url = srcMatch.Groups["src"].Value;
                var resId = Resource.GetResourceIdFromUrl(url, out index);
                if (resId != 0)
                {
                    var res = new Resource(resId);
                    res.HtmlResourceIndex = index;
                    var ext = Path.GetExtension(url);
                    res.MimeType = Resource.GetMimeType(ext);
                    return res.GetHtmlRepresentation();
                }
            }
            return whole;
        }
        
        public static HtmlPackageData CreateFromRtf(string rtfContent)
        {
            return CreateFromRtfSautin(rtfContent);
        }

        public HtmlPackageData(byte[] outlookContents)
            : this()
        {
            IsCreatedByClipper = true;
            if (outlookContents == null || outlookContents.Length == 0)
                return;

            // Decoding stops right after the closing HTML tag, so the resource bytes that follow
            // are not read as text.
            var htmlEndFound = Find(outlookContents, EndHTMLTag);
            var utf = new UTF8Encoding();
            string result = null;
            if (htmlEndFound != -1)
                result = utf.GetString(outlookContents, 0, htmlEndFound + EndHTMLTag.Length);
            else
                result = utf.GetString(outlookContents);

            Resources = new Dictionary<string, Resource>();
            ParseData(result);
            // Must follow ParseData, which fills _parts and SourceURL; offsets are applied to the
            // raw bytes, not the decoded string.
            ParseResourceData(outlookContents);

            // Takes the text after a bold Subject: label, skipping one optional entity such as
            // &nbsp;. On a match it replaces any title taken from a TITLE tag.
            var titleRex = new Regex("<B>Subject:</B>(\\&[^;]+;)?(?<value>[^<]+)<", RegexOptions.IgnoreCase);
            var titleMatch = titleRex.Match(result);
            var clipperRe =
                new Regex(
                    "<META\\s+name=\\\"generator\\\"\\s+content=\\\"Evernote Outlook Clipper\\\">",
                    RegexOptions.IgnoreCase);
            // Outlook only when the generator meta tag matches; any other byte package counts as
            // Web.
            ClipperType = clipperRe.IsMatch(result) ? ClipType.Outlook : ClipType.Web;
            if (titleMatch.Success && titleMatch.Groups["value"]!= null)
                Title = titleMatch.Groups["value"].Value;

            CryptedContents = new List<CryptedContent>();
        }

        protected HtmlPackageData() {
            // Instances built through FromHtml keep Resources and CryptedContents null, because
            // only this constructor runs.
            ClipperType = ClipType.None;
        }

        public HtmlPackageData(string clipperText)
            : this()
        {
            // IsCreatedByClipper stays false here, so FixMSHTML is not applied and no resource
            // bytes are parsed.
            Resources = new Dictionary<string, Resource>();
            CryptedContents = new List<CryptedContent>();
            ParseData(clipperText);            
        }

        public static HtmlPackageData FromHtml(string html)
        {
            return new HtmlPackageData {Html = html};
        }

        public void SetHtml(string html)
        {
            Html = html;
        }

        public void SetFragment(string fragment)
        {
            Fragment = fragment;
        }

        /// <summary>
        /// Each part holds URL bytes, a zero byte, then content up to End - 1. With Start 100, the
        /// zero at 120 and End 200, the URL is bytes 100–119 and the content is 78 bytes from 121.
        /// Invalid parts are logged and skipped, and a repeated URL keeps its first resource.
        /// </summary>
        private void ParseResourceData(byte[] contents)
        {
            if (_parts == null)
                return;

            var encoding = new UTF8Encoding();
            foreach (var part in _parts)
            {
                if (part.Start < 0 || part.End > contents.Length)
                {
                    Common.Logging.Logger.Instance.Info(string.Format("Invalid HtmlPart Received. SourceUrl - '{0}', {1}", SourceURL, part.ToString()));
                    continue;
                }
                var index = Find(contents, "\0", part.Start);
                if (index == -1)
                {
                    Common.Logging.Logger.Instance.Info(string.Format("Invalid HtmlPart Received. SourceUrl - '{0}', {1}", SourceURL, part.ToString()));
                    continue;
                }
                var url = encoding.GetString(contents, part.Start, index - part.Start);
                var start = index + 1;
                var end = part.End - 1;
                if (end - start <= 0)
                {
                    Common.Logging.Logger.Instance.Info(string.Format("Invalid HtmlPart Received. SourceUrl - '{0}', URL - '{1}', {2}", SourceURL, url, part.ToString()));
                    continue;
                }
                var result = new byte[end - start];
                Array.Copy(contents, start, result, 0, end - start);
                if (!Resources.ContainsKey(url))
                {
                    var resource = new Resource {Content = result};
                    Resources.Add(url, resource);
                }
            }
        }

        public static int Find(byte[] contents, string value)
        {
            return Find(contents, value, 0);
        }

        /// <summary>
        /// Returns the first index at or after startIndex where value matches, or -1. Each byte is
        /// upper-cased as one char and compared with the upper-cased value, so matching is
        /// case-insensitive for characters encoded in a single byte.
        /// </summary>
        public static int Find(byte[] contents, string value, int startIndex)
        {
            value = value.ToUpper();
            if (value.Length > contents.Length)
                return -1;

            for (var i = startIndex; i < contents.Length; i++)
            {
                // Positions too close to the end to hold the whole value are skipped.
                if (contents.Length - i >= value.Length)
                {
                    var found = true;
                    for (var j = 0; j < value.Length; j++)
                    {
                        if (value[j] != char.ToUpper((char)contents[j + i]))
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                        return i;
                }
            }
            return -1;
        }

        private void ParseData(string clipperText)
        {
            // SetFields must run first: SetStringValues reads StartHTML and, through
            // NormalizeOLNoteBrs, EnNoteFlag.
            SetFields(clipperText);
            SetStringValues(clipperText);
        }

        private void SetStringValues(string text)
        {
            // Uses the first start marker and the last end marker, so text between repeated marker
            // pairs stays in the fragment.
            var fragmentStart = text.IndexOf(StartFragmentTag, StringComparison.CurrentCultureIgnoreCase);
            var fragmentEnd = text.LastIndexOf(EndFragmentTag, StringComparison.CurrentCultureIgnoreCase);

            if (fragmentStart != -1 && fragmentEnd != -1)
            {
                fragmentStart += StartFragmentTag.Length;
                var fragment = text.Substring(fragmentStart, fragmentEnd - fragmentStart);
                NormalizeOLNoteBrs(ref fragment);

                if (IsCreatedByClipper)
                    fragment = FixMSHTML(fragment);

                Fragment = fragment;
            }

            var htmlStart = text.IndexOf(StartHTMLTag, StringComparison.CurrentCultureIgnoreCase);
            var htmlEnd = text.LastIndexOf(EndHTMLTag, StringComparison.CurrentCultureIgnoreCase);
            
            // StartHTML is 0 when the header is missing or not a number, so the slice then begins
            // at the start of the text.
            if (htmlStart == -1)
                htmlStart = StartHTML;
            
            if (htmlStart != -1 && htmlEnd != -1)
            {
                htmlEnd += EndHTMLTag.Length;
                var html = text.Substring(htmlStart, htmlEnd - htmlStart);
                // Marker removal here is case-sensitive, unlike the marker search above.
                html = html.Replace(StartFragmentTag, "").Replace(EndFragmentTag, "");
                NormalizeOLNoteBrs(ref html);

                if (IsCreatedByClipper) 
                    html = FixMSHTML(html);

                Html = html;
            }

            if (!string.IsNullOrEmpty(Html))
            {                
                var match = titleRe.Match(Html);
                if (match != null && match.Success)
                {
                    Title = match.Groups["value"].Value;
                }
            }
        }

        private void NormalizeOLNoteBrs(ref string html)
        {
            // Runs only when EnNoteFlag equals ENNoteFlags.OLNOTE. Each pair of BR tags, with
            // optional whitespace between them, becomes one "<BR/>", so four BRs become two.
            if (html != null && EnNoteFlag == (int) ENNoteFlags.OLNOTE)
            {
                var re = new Regex(@"((<BR>|<BR/>)\s*){2}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                html = re.Replace(html, "<BR/>");
            }
        }

        private void SetFields(string text)
        {
            // Each header is read with the same pattern; TryParse sets value to 0 on failure, so a
            // missing or bad numeric header gives 0.
            RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnoreCase;

            regex = new Regex(string.Format(Expression, "Version"), options);
            var versionText = GetGroupText(regex.Match(text));
            Version = versionText;

            var value = 0;
            regex = new Regex(string.Format(Expression, "StartHtml"), options);
            var startHtml = GetGroupText(regex.Match(text));
            int.TryParse(startHtml, out value);
            StartHTML = value;

            regex = new Regex(string.Format(Expression, "EndHtml"), options);
            var endHtml = GetGroupText(regex.Match(text));
            int.TryParse(endHtml, out value);
            EndHTML = value;

            regex = new Regex(string.Format(Expression, "StartFragment"), options);
            var startFragment = GetGroupText(regex.Match(text));
            int.TryParse(startFragment, out value);
            StartFragment = value;

            regex = new Regex(string.Format(Expression, "EndFragment"), options);
            var endFragment = GetGroupText(regex.Match(text));
            int.TryParse(endFragment, out value);
            EndFragment = value;

            regex = new Regex(string.Format(Expression, "EnNoteFlag"), options);
            var enNoteFlag = GetGroupText(regex.Match(text));
            int.TryParse(enNoteFlag, out value);
            EnNoteFlag = value;

            regex = new Regex(string.Format(Expression, "SourceURL"), options);
            SourceURL = GetGroupText(regex.Match(text));
            // about:blank is stored as an empty string.
            if (SourceURL == "about:blank")
                SourceURL = string.Empty;

            regex = new Regex(string.Format(Expression, "ENCreationDate"), options);
            var eNCreationDate = GetGroupText(regex.Match(text));
            // Both '.' and ',' become the current culture's decimal separator, so "40123.5" and
            // "40123,5" parse the same way; parse failure leaves 0.
            var separator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            eNCreationDate = eNCreationDate.Replace(".", separator).Replace(",", separator);

            var dateTime = (double)0;
            double.TryParse(eNCreationDate, NumberStyles.Any, Thread.CurrentThread.CurrentCulture, out dateTime);
            ENCreationDate = dateTime.DateTimeFromDouble();

            var partsRegex = new Regex(HtmlPartExpression, options);
            var match = partsRegex.Matches(text);
            // A part is kept only when both numbers parse; if there are no HTMLPart lines, _parts
            // stays null.
            if (match.Count > 0)
            {
                _parts = new List<HtmlPart>();
                foreach (Match part in match)
                {
                    var htmlPart = new HtmlPart();
                    var startStr = part.Groups["start"].Value;
                    if (int.TryParse(startStr, out value))
                    {
                        htmlPart.Start = value;
                        startStr = part.Groups["end"].Value;
                        if (int.TryParse(startStr, out value))
                        {
                            htmlPart.End = value;
                            _parts.Add(htmlPart);
                        }
                    }
                }
            }
        }

        private string GetGroupText(Match match)
        {
            // For a failed match the group's Value is empty, so a missing header yields an empty
            // string, not null.
            var group = match.Groups["value"];
            if (group != null)
            {
                return group.Value.Trim();
            }

            return null;
        }

        private struct HtmlPart
        {
            public int Start;
            public int End;

            public override string ToString()
            {
                return string.Format("HTML Part: {0}, {1}", Start, End);
            }
        }

        #region Rtf to Html Conversion

        public static HtmlPackageData CreateFromRtfSautin(string rtfContents)
        {
            // Converts RTF to an XHTML fragment with inline CSS; the converter returns images
            // separately instead of embedding them.
            var rtfToHtml = new RtfToHtml();

            rtfToHtml.OutputFormat = eOutputFormat.XHTML_10_Transitional;

            rtfToHtml.Encoding = eEncoding.UTF_8;
            rtfToHtml.Serial = "YOUR_SERIAL_NUMBER";
            rtfToHtml.ImageStyle.IncludeImageInHtml = false;            
            rtfToHtml.TextStyle.InlineCSS = true;
            rtfToHtml.HtmlParts = eHtmlParts.HtmlFragment;

            var images = new ArrayList();
            var html = rtfToHtml.ConvertString(rtfContents, images);

            // Created through the string constructor so that Resources and CryptedContents exist;
            // the empty text sets nothing.
            var result = new HtmlPackageData(string.Empty);
            foreach (SautinImage image in images)
            {
                if (image.Img != null)
                {
                    var resource = new Resource();
                    using (var memoryStream = new MemoryStream())
                    {
                        // Each image is saved in its own raw format into a Resource keyed by its
                        // Cid, then disposed.
                        image.Img.Save(memoryStream, image.Img.RawFormat);
                        image.Img.Dispose();
                        resource.Content = memoryStream.ToArray();
                    }
                    result.Resources.Add(image.Cid, resource);
                }
            }
            // Set after construction, so the converted fragment is never parsed for headers or a
            // title.
            result.Html = html;
            return result;
        }

        #endregion
    }
}
