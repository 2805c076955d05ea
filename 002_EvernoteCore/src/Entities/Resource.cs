namespace Evernote.Core.Entities
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using Evernote.Common;
    using Evernote.Common.Constants;
    using Evernote.Common.Logging;
    using System.Linq;

    /// <summary>
    /// Serializable makes every instance field part of the serialized state, including the content
    /// bytes, the change flags and the fields behind the auto-properties; the three static Regex
    /// fields belong to the type, not to an instance, and are not serialized.
    /// </summary>
    [System.Serializable]
    public class Resource : IUidProvider
    {
        #region data
        private int _uid;
        /// <summary>
        /// Backing fields for the flagged metadata properties. Writing them directly skips the
        /// compare-and-flag logic in the setters, so Copy reads the source's fields but writes
        /// through the destination's setters.
        /// </summary>
        private string _cameraMake;
        private string _cameraModel;
        private int _duration;
        private string _fileName;
        private int _height;
        private string _mimeType;
        private string _recognition;
        private string _recoType;
        /// <summary>
        /// Accumulates one flag per edited field. Setters only ever OR bits in; only the
        /// ResourceChanges property setter can replace the whole value, which is how the flags get
        /// cleared.
        /// </summary>
        private ResourceChanges _resourceChanges;
        private string _sourceUrl;
        private DateTime _timestamp;
        private int _width;
        private string _displayName;
        private bool _isAttachment;
        /// <summary>
        /// Raw bytes of the file. Assign them only through Content so that DataSize always equals
        /// the array length.
        /// </summary>
        private byte[] _content;
        /// <summary>
        /// Parses resource URLs. res takes a run of digits, an optional :n gives index, an optional
        /// .pageN gives page (the dot there matches any character), and a dot plus word characters
        /// must follow. For database/123:2.page3.png the groups are res 123, index 2, page 3; for
        /// database/123.jpg only res is filled. The match is the leftmost place where the whole
        /// pattern fits, so an earlier fragment such as backup7.tmp would be taken as id 7.
        /// </summary>
        private static Regex uidRegEx = new Regex(@"(?<res>\d+)(\:(?<index>\d+))?(.page(?<page>\d+))?\.\w+",RegexOptions.Compiled);
        /// <summary>
        /// Matches check, then digits captured as checked, then an optional :digits captured as
        /// index, anywhere in the string and case-sensitively; check1:4 gives checked 1 and index
        /// 4, and Check1 does not match.
        /// </summary>
        private static Regex todoRegEx = new Regex(@"check(?<checked>\d+)(\:(?<index>\d+))?", RegexOptions.Compiled);
        /// <summary>
        /// Matches the literal pprotect with an optional :digits index, anywhere in the string and
        /// case-sensitively; pprotect:7 gives index 7.
        /// </summary>
        private static Regex cryptRegEx = new Regex(@"pprotect(\:(?<index>\d+))?", RegexOptions.Compiled);
        #endregion
        #region constructor/destructor
        /// <summary>
        /// Sets only the id. Everything else keeps its default: null strings, zero numbers, no
        /// change flags, null Content and DataSize 0.
        /// </summary>
        public Resource(int uid)
        {
            _uid = uid;
        }

        /// <summary>
        /// Leaves _uid at 0 and copies metadata and content from res through Copy. Every field
        /// starts at its default, so each copied value that differs from that default raises its
        /// flag on the new object. For example, a source with FileName a.png and Width 0 gives a
        /// copy flagged for FileName but not for Width. res must not be null.
        /// </summary>
        public Resource(Resource res)
        {
            Resource.Copy(res, this);
        }

        /// <summary>
        /// Copies the metadata fields and Content from source into destination through the
        /// destination's setters, so a flag is raised only for fields whose values actually change
        /// and DataSize is recomputed. Uid, DisplayName, the change flags, HtmlResourceIndex,
        /// IsAlternative, IsDeleted, PreviousUid and Renew are not copied. Both arguments must be
        /// non-null.
        /// </summary>
        public static void Copy(Resource source, Resource destination)
        {
            // Reads the source's backing fields directly, so only the destination side runs
            // property logic.
            destination.CameraMake = source._cameraMake;
            destination.CameraModel = source._cameraModel;
            destination.Duration = source._duration;
            destination.FileName = source._fileName;
            destination.Height = source._height;
            destination.MimeType = source._mimeType;
            destination.Recognition = source._recognition;
            destination.RecoType = source._recoType;
            destination.SourceUrl = source._sourceUrl;
            destination.Timestamp = source._timestamp;
            destination.Width = source._width;
            destination.IsAttachment = source._isAttachment;
            // Arrays are reference types, so after this assignment both objects hold the same byte
            // buffer; a write into the array through either one shows in both.
            destination.Content = source._content;
        }

        /// <summary>
        /// GetResourceUrl(Resource) places this number after the colon in the URL, so it feeds
        /// GetHtmlRepresentation and IsExe(Resource). It defaults to 0 and raises no change flag.
        /// </summary>
        public int HtmlResourceIndex //index of resource in html
        {
            get;
            set;
        }

        public bool IsAlternative
        {
            get;
            set;
        }
        #endregion

        #region utility methods

        /// <summary>
        /// Returns only the id and drops the index and page parsed from the URL.
        /// </summary>
        public static int GetResourceIdFromUrl(string enUrl)
        {
            int index;
            return GetResourceIdFromUrl(enUrl, out index);
        }

        /// <summary>
        /// Drops the page number; the three-output overload fills all the values.
        /// </summary>
        public static int GetResourceIdFromUrl(string enUrl, out int index)
        {
            int page;
            return GetResourceIdFromUrl(enUrl, out index, out page);
        }

        public static int GetResourceIdFromUrl(string enUrl, out int index, out int page)
        {
            

                // The out parameters must be assigned before any return, including the one after
                // the catch, so the defaults are set ahead of the try.
                int id = 0;
                index =-1;
                page = -1;
            try
            {
                if (enUrl != null)
                {
                    // The lowered copy is used only for the segment test; the regex runs on the
                    // original enUrl.
                    string url = enUrl.ToLower();
                    // Both separators are accepted, so backslash paths and slash URLs are
                    // recognised alike.
                    if (url.Contains("database\\") || url.Contains("database/"))
                    {
                        // A failed match leaves every group value empty, so the three parses below
                        // then set id, index and page to 0.
                        Match m = uidRegEx.Match(enUrl);


                        // TryParse also yields 0 for a digit run too large for an int, such as a
                        // twelve-digit id.
                        int.TryParse(m.Groups["res"].Value, out id);
                        // An absent :n group is empty, so index becomes 0 here even though it
                        // started at -1; the same holds for page on the next line.
                        int.TryParse(m.Groups["index"].Value, out index);
                        int.TryParse(m.Groups["page"].Value, out page );
                    }
                }                            
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the caller gets whatever id had been
                // assigned before the failure.
                Logger.Instance.Error(ex);
            }
                return id;
        }
        #endregion

        #region properties
        #region first-class properties
        /// <summary>
        /// Same as Resource(0): id 0, no change flags.
        /// </summary>
        public Resource()
            : this(0)
        {
        }

        /// <summary>
        /// Exposes the accumulated flags. Assigning here replaces them all at once, which is the
        /// only way in this class to clear bits.
        /// </summary>
        public ResourceChanges ResourceChanges
        {
            get
            {
                return _resourceChanges;
            }

            set
            {
                _resourceChanges = value;
            }
        }

        /// <summary>
        /// A plain setter: changing the id raises no change flag and does not touch PreviousUid,
        /// but it changes every URL built for this resource.
        /// </summary>
        public int Uid
        {
            get
            {
                return _uid;
            }

            set
            {
                _uid = value;
            }
        }

        public bool IsDeleted
        {
            get ;
            set ;
        }

        /// <summary>
        /// Raises ResourceChanges.IsAttachment only when the value actually flips.
        /// IsAttachmentByDefault can compute a default from the file type, but this setter never
        /// applies it by itself.
        /// </summary>
        public bool IsAttachment
        {
            get
            {
                return _isAttachment;
            }
            set
            {
                if (_isAttachment != value)
                {
                    _isAttachment = value;
                    _resourceChanges |= ResourceChanges.IsAttachment;
                }
            }
        }

        public string GetHtmlRepresentation()
        {
            return string.Format("<img src=\"{0}\">", GetResourceUrl(this));
        }
        #endregion
        #region secondary properties
        /// <summary>
        /// Stored exactly as given, with no change of case. It raises ResourceChanges.Mime only on
        /// a real change. Extension falls back to it and every Is* check that takes a Resource
        /// reads it, so changing it can change both the resource's URL and how it is classified.
        /// </summary>
        public string MimeType
        {
            get
            {
                return _mimeType;
            }

            set
            {
                if (_mimeType != value)
                {
                    _mimeType = value;
                    _resourceChanges |= ResourceChanges.Mime;
                }
            }
        }

        /// <summary>
        /// Derived on each read, not stored. It is FileName's extension with dots trimmed from both
        /// ends or, when that is empty, the second slash-separated part of MimeType. FileName
        /// scan.PDF gives PDF, keeping the case; no FileName with MimeType image/jpeg gives jpeg;
        /// no FileName with MimeType text gives an empty string.
        /// </summary>
        public string Extension
        {
            get
            {
                string extension = string.Empty;
                // A null or empty FileName goes straight to the MimeType fallback.
                if (!String.IsNullOrEmpty(_fileName))
                {
                    // Path.GetExtension includes the leading dot, which Trim removes along with
                    // any other dots at either end.
                    extension = Path.GetExtension(_fileName).Trim(new[] { '.' });
                }
                // The fallback also applies when FileName has no extension, e.g. FileName README
                // with MimeType text/plain gives plain.
                if (string.IsNullOrEmpty(extension) &&
                    !string.IsNullOrEmpty(_mimeType))
                {
                    // Only tokens[1] is used, so a/b/c gives b, and text/plain; charset=x gives
                    // plain; charset=x.
                    string[] tokens = _mimeType.Split(new[] { '/' });
                    // A MIME string without a slash produces a single token and falls through to
                    // the empty extension.
                    if (tokens.Length > 1)
                        return tokens[1];
                }
                return extension;
            }
        }

        /// <summary>
        /// Builds a file name. The base comes from FileName, else SourceUrl, else Uid, each with
        /// its last extension removed, and then a dot and Extension are appended. Extension reads
        /// only FileName and MimeType, so a name based on SourceUrl takes its extension from
        /// MimeType: a SourceUrl ending in photo.gif with MimeType image/png gives photo.png.
        /// FileName report.final.docx gives report.final.docx.
        /// </summary>
        public string TryGetFileName()
        {
            string fileName = null;
            // FileName wins even when SourceUrl is also set. Path.GetFileNameWithoutExtension
            // drops the directories and only the last extension, so a path ending in
            // archive.tar.gz gives the base archive.tar.
            if (!string.IsNullOrEmpty(this.FileName))
            {
                fileName = Path.GetFileNameWithoutExtension(this.FileName);
            }
            else if (!string.IsNullOrEmpty(SourceUrl))
            {
                fileName = Path.GetFileNameWithoutExtension(this.SourceUrl);
            }
            else
                fileName = this.Uid.ToString();

            // A base that already ends in a dot gets no second dot; otherwise a dot is added even
            // when Extension is empty.
            return fileName + (fileName.EndsWith(".") ? "" : ".") + this.Extension;
        }

        /// <summary>
        /// Used to keep the uid of a resource when it is pending renewal.
        /// This allow us to re-use the same uid when the resource get renewed
        /// </summary>
        public int PreviousUid { get; set; }

        /// <summary>
        /// Setting Content also sets DataSize, to the array length or to 0 for null. Unlike the
        /// metadata setters, it makes no old-versus-new comparison and raises no change flag.
        /// </summary>
        public byte[] Content
        {
            get { return _content; }
            set 
            { 
                _content = value;
                // An array length is never negative, so the uint cast keeps its value.
                DataSize =(uint) (value == null ? 0 : value.Length);
            }
        }

        /// <summary>
        /// Same compare-then-flag pattern as the other metadata setters: assigning 640 to a
        /// resource already at 640 raises nothing, while changing 0 to 640 raises
        /// ResourceChanges.Width.
        /// </summary>
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    _resourceChanges |= ResourceChanges.Width;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.Height on change. It is independent of Width, so a resize that
        /// changes both raises both bits.
        /// </summary>
        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    _resourceChanges |= ResourceChanges.Height;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.Duration only when the integer value changes; this class enforces
        /// no unit or range.
        /// </summary>
        public int Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    _resourceChanges |= ResourceChanges.Duration;
                }
            }
        }

        /// <summary>
        /// Strings are compared by value, so assigning an equal but distinct string raises no flag.
        /// Null and the empty string count as different, so going from null to empty does raise
        /// ResourceChanges.Recognition.
        /// </summary>
        public string Recognition
        {
            get
            {
                return _recognition;
            }
            set
            {
                if (_recognition != value)
                {
                    _recognition = value;
                    _resourceChanges |= ResourceChanges.Recognition;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.SourceUrl on change. It is also the fallback name source in
        /// TryGetFileName and IsAttachmentByDefault when FileName is empty.
        /// </summary>
        public string SourceUrl
        {
            get
            {
                return _sourceUrl;
            }
            set
            {
                if (_sourceUrl != value)
                {
                    _sourceUrl = value;
                    _resourceChanges |= ResourceChanges.SourceUrl;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.CameraMake only when the string value changes.
        /// </summary>
        public string CameraMake
        {
            get
            {
                return _cameraMake;
            }
            set
            {
                if (_cameraMake != value)
                {
                    _cameraMake = value;
                    _resourceChanges |= ResourceChanges.CameraMake;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.CameraModel only when the string value changes.
        /// </summary>
        public string CameraModel
        {
            get
            {
                return _cameraModel;
            }
            set
            {
                if (_cameraModel != value)
                {
                    _cameraModel = value;
                    _resourceChanges |= ResourceChanges.CameraModel;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.FileName on change. It is the first source for Extension, so
        /// renaming a.png to a.jpg also changes the URLs built for this resource and what
        /// IsExe(Resource) sees.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    _resourceChanges |= ResourceChanges.FileName;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.RecoType only when the string value changes.
        /// </summary>
        public string RecoType
        {
            get
            {
                return _recoType;
            }
            set
            {
                if (_recoType != value)
                {
                    _recoType = value;
                    _resourceChanges |= ResourceChanges.RecoType;
                }
            }
        }

        /// <summary>
        /// DateTime equality compares ticks only, so two values with equal ticks but a different
        /// Kind count as equal and raise no ResourceChanges.Timestamp flag.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                if (_timestamp != value)
                {
                    _timestamp = value;
                    _resourceChanges |= ResourceChanges.Timestamp;
                }
            }
        }

        /// <summary>
        /// Raises ResourceChanges.DisplayName on change; Copy does not carry it to the destination.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    _resourceChanges |= ResourceChanges.DisplayName;
                }
            }
        }

        /// <summary>
        /// Only code in the same assembly can set it. In this class only the Content setter writes
        /// it, so it tracks the current array length.
        /// </summary>
        public uint DataSize { get; internal set; }
        #region Bubble properties
        /// <summary>
        /// Set to true indicates that the resource need to be renewed.
        /// </summary>
        public bool Renew { get;  set; }

        #endregion

        #endregion
        #endregion

        #region static methods
        #region mime/path methods
        /// <summary>
        /// Returns null for a null resource. Otherwise it passes Uid, the page string and Extension
        /// to ApplicationConstants.GetResourceUrl and returns that result unchanged.
        /// </summary>
        public static string GetResourceUrl(Resource resource, string page)
        {
            string url = null;
            if (resource != null)
            {
                url = ApplicationConstants.GetResourceUrl(resource.Uid, page, resource.Extension);
            }

            return url;
        }

        /// <summary>
        /// Get the Url that EvernoteCoreWrapper use to identify itself
        /// </summary>
        /// <returns></returns>
        public static string GetResourceUrl(Resource resource)
        {
            return GetResourceUrl(resource, resource.HtmlResourceIndex);
        }

        /// <summary>
        /// Returns null for a null resource; otherwise it forwards Uid and Extension, together with
        /// the given index and page, to the four-argument overload.
        /// </summary>
        public static string GetResourceUrl(Resource resource, int index, int pageIndex)
        {
            string url = null;
            if (resource != null)
            {
                url = GetResourceUrl(resource.Uid, index, pageIndex, resource.Extension);
            }

            return url;
        }

        /// <summary>
        /// Passes straight through to ApplicationConstants.GetResourceUrl; the URL's shape is
        /// whatever that method produces.
        /// </summary>
        public static string GetResourceUrl(int uid, int index, int pageIndex, string extension)
        {
            return ApplicationConstants.GetResourceUrl(uid, index, pageIndex, extension);

        }

        public static string GetResourceUrl(Resource resource, int index)
        {
            return String.Format("en-resource://database/{0}:{1}.{2}", resource.Uid, index, resource.Extension);
        }

        /// <summary>
        /// Maps a file extension, with the leading dot that Path.GetExtension returns, to a MIME
        /// string through a case-insensitive switch. Anything not listed falls to
        /// application/octet-stream, including an extension passed without its dot such as jpg and
        /// the empty string, so the result is never empty. A null argument throws at ToLower.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            string mime = "";

            // ToLower lets .JPG and .jpg reach the same case; every case label is written in lower
            // case.
            switch (extension.ToLower())
            {
                // .3dm, .3dmf, .qd3 and .qd3d all share x-world/x-3dmf; many extensions sharing
                // one type is common throughout this table.
                case ".3dm":
                    {
                        mime = "x-world/x-3dmf";
                        break;
                    }
                case ".3dmf":
                    {
                        mime = "x-world/x-3dmf";
                        break;
                    }
                // Several binary and archive extensions map explicitly to
                // application/octet-stream, the same value the default branch returns, so callers
                // cannot tell them apart from unknown extensions.
                case ".a":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".aab":
                    {
                        mime = "application/x-authorware-bin";
                        break;
                    }
                case ".aam":
                    {
                        mime = "application/x-authorware-map";
                        break;
                    }
                case ".aas":
                    {
                        mime = "application/x-authorware-seg";
                        break;
                    }
                case ".abc":
                    {
                        mime = "text/vnd.abc";
                        break;
                    }
                case ".acgi":
                    {
                        mime = "text/html";
                        break;
                    }
                case ".afl":
                    {
                        mime = "video/animaflex";
                        break;
                    }
                // .ai, .eps and .ps give application/postscript, which none of the Is* helpers
                // recognise, so such files are attachments by default.
                case ".ai":
                    {
                        mime = "application/postscript";
                        break;
                    }
                // .aif, .aifc and .aiff give audio/aiff; anything starting with audio passes
                // MimeIsAudio.
                case ".aif":
                    {
                        mime = "audio/aiff";
                        break;
                    }
                case ".aifc":
                    {
                        mime = "audio/aiff";
                        break;
                    }
                case ".aiff":
                    {
                        mime = "audio/aiff";
                        break;
                    }
                case ".aim":
                    {
                        mime = "application/x-aim";
                        break;
                    }
                case ".aip":
                    {
                        mime = "text/x-audiosoft-intra";
                        break;
                    }
                case ".ani":
                    {
                        mime = "application/x-navi-animation";
                        break;
                    }
                case ".aos":
                    {
                        mime = "application/x-nokia-9000-communicator-add-on-software";
                        break;
                    }
                case ".aps":
                    {
                        mime = "application/mime";
                        break;
                    }
                case ".arc":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".arj":
                    {
                        mime = "application/arj";
                        break;
                    }
                case ".art":
                    {
                        mime = "image/x-jg";
                        break;
                    }
                case ".asf":
                    {
                        mime = "video/x-ms-asf";
                        break;
                    }
                case ".asm":
                    {
                        mime = "text/x-asm";
                        break;
                    }
                case ".asp":
                    {
                        mime = "text/asp";
                        break;
                    }
                case ".asx":
                    {
                        mime = "video/x-ms-asf";
                        break;
                    }
                case ".au":
                    {
                        mime = "audio/basic";
                        break;
                    }
                // .avi gives video/avi. No Is* helper in this class tests for video types.
                case ".avi":
                    {
                        mime = "video/avi";
                        break;
                    }
                case ".avs":
                    {
                        mime = "video/avs-video";
                        break;
                    }
                case ".bcpio":
                    {
                        mime = "application/x-bcpio";
                        break;
                    }
                case ".bin":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                // .bm and .bmp give image/bmp, so IsImage(string) returns true for them and
                // IsAttachmentByDefault returns false.
                case ".bm":
                    {
                        mime = "image/bmp";
                        break;
                    }
                case ".bmp":
                    {
                        mime = "image/bmp";
                        break;
                    }
                case ".boo":
                    {
                        mime = "application/book";
                        break;
                    }
                case ".book":
                    {
                        mime = "application/book";
                        break;
                    }
                case ".boz":
                    {
                        mime = "application/x-bzip2";
                        break;
                    }
                case ".bsh":
                    {
                        mime = "application/x-bsh";
                        break;
                    }
                case ".bz":
                    {
                        mime = "application/x-bzip";
                        break;
                    }
                case ".bz2":
                    {
                        mime = "application/x-bzip2";
                        break;
                    }
                case ".c":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".c++":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".cat":
                    {
                        mime = "application/vnd.ms-pki.seccat";
                        break;
                    }
                case ".cc":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".ccad":
                    {
                        mime = "application/clariscad";
                        break;
                    }
                case ".cco":
                    {
                        mime = "application/x-cocoa";
                        break;
                    }
                case ".cdf":
                    {
                        mime = "application/cdf";
                        break;
                    }
                // .cer and .crt share application/pkix-cert, while .der gives
                // application/x-x509-ca-cert.
                case ".cer":
                    {
                        mime = "application/pkix-cert";
                        break;
                    }
                case ".cha":
                    {
                        mime = "application/x-chat";
                        break;
                    }
                case ".chat":
                    {
                        mime = "application/x-chat";
                        break;
                    }
                case ".class":
                    {
                        mime = "application/java";
                        break;
                    }
                case ".com":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".conf":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".cpio":
                    {
                        mime = "application/x-cpio";
                        break;
                    }
                case ".cpp":
                    {
                        mime = "text/x-c";
                        break;
                    }
                case ".cpt":
                    {
                        mime = "application/x-cpt";
                        break;
                    }
                case ".crl":
                    {
                        mime = "application/pkcs-crl";
                        break;
                    }
                case ".crt":
                    {
                        mime = "application/pkix-cert";
                        break;
                    }
                case ".csh":
                    {
                        mime = "application/x-csh";
                        break;
                    }
                case ".css":
                    {
                        mime = "text/css";
                        break;
                    }
                case ".cxx":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".dcr":
                    {
                        mime = "application/x-director";
                        break;
                    }
                case ".deepv":
                    {
                        mime = "application/x-deepv";
                        break;
                    }
                case ".def":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".der":
                    {
                        mime = "application/x-x509-ca-cert";
                        break;
                    }
                case ".dif":
                    {
                        mime = "video/x-dv";
                        break;
                    }
                case ".dir":
                    {
                        mime = "application/x-director";
                        break;
                    }
                case ".dl":
                    {
                        mime = "video/dl";
                        break;
                    }
                // .doc and .dot give application/msword, the substring IsWord looks for; .w6w,
                // .wiz and .word further down give the same type.
                case ".doc":
                    {
                        mime = "application/msword";
                        break;
                    }
                case ".dot":
                    {
                        mime = "application/msword";
                        break;
                    }
                case ".dp":
                    {
                        mime = "application/commonground";
                        break;
                    }
                case ".drw":
                    {
                        mime = "application/drafting";
                        break;
                    }
                case ".dump":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".dv":
                    {
                        mime = "video/x-dv";
                        break;
                    }
                case ".dvi":
                    {
                        mime = "application/x-dvi";
                        break;
                    }
                case ".dwf":
                    {
                        mime = "model/vnd.dwf";
                        break;
                    }
                // .dwg and .dxf, like .svf further down, give image/vnd.dwg. That starts with
                // image, so IsImage(string) treats these drawings as images and
                // IsAttachmentByDefault returns false for them.
                case ".dwg":
                    {
                        mime = "image/vnd.dwg";
                        break;
                    }
                case ".dxf":
                    {
                        mime = "image/vnd.dwg";
                        break;
                    }
                case ".dxr":
                    {
                        mime = "application/x-director";
                        break;
                    }
                case ".el":
                    {
                        mime = "text/x-script.elisp";
                        break;
                    }
                case ".elc":
                    {
                        mime = "application/x-elc";
                        break;
                    }
                case ".env":
                    {
                        mime = "application/x-envoy";
                        break;
                    }
                case ".eps":
                    {
                        mime = "application/postscript";
                        break;
                    }
                case ".es":
                    {
                        mime = "application/x-esrehber";
                        break;
                    }
                case ".etx":
                    {
                        mime = "text/x-setext";
                        break;
                    }
                case ".evy":
                    {
                        mime = "application/envoy";
                        break;
                    }
                // .exe gives application/octet-stream. IsExe does not use this table and checks
                // the URL's ending instead.
                case ".exe":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".f":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".f77":
                    {
                        mime = "text/x-fortran";
                        break;
                    }
                case ".f90":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".fdf":
                    {
                        mime = "application/vnd.fdf";
                        break;
                    }
                case ".fif":
                    {
                        mime = "image/fif";
                        break;
                    }
                case ".fli":
                    {
                        mime = "video/fli";
                        break;
                    }
                case ".flo":
                    {
                        mime = "image/florian";
                        break;
                    }
                case ".flx":
                    {
                        mime = "text/vnd.fmi.flexstor";
                        break;
                    }
                case ".fmf":
                    {
                        mime = "video/x-atomic3d-feature";
                        break;
                    }
                case ".for":
                    {
                        mime = "text/x-fortran";
                        break;
                    }
                case ".fpx":
                    {
                        mime = "image/vnd.fpx";
                        break;
                    }
                case ".frl":
                    {
                        mime = "application/freeloader";
                        break;
                    }
                case ".funk":
                    {
                        mime = "audio/make";
                        break;
                    }
                case ".g":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".g3":
                    {
                        mime = "image/g3fax";
                        break;
                    }
                case ".gif":
                    {
                        mime = "image/gif";
                        break;
                    }
                case ".gl":
                    {
                        mime = "video/gl";
                        break;
                    }
                case ".gsd":
                    {
                        mime = "audio/x-gsm";
                        break;
                    }
                case ".gsm":
                    {
                        mime = "audio/x-gsm";
                        break;
                    }
                case ".gsp":
                    {
                        mime = "application/x-gsp";
                        break;
                    }
                case ".gss":
                    {
                        mime = "application/x-gss";
                        break;
                    }
                case ".gtar":
                    {
                        mime = "application/x-gtar";
                        break;
                    }
                case ".gz":
                    {
                        mime = "application/x-gzip";
                        break;
                    }
                case ".gzip":
                    {
                        mime = "application/x-gzip";
                        break;
                    }
                case ".h":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".hdf":
                    {
                        mime = "application/x-hdf";
                        break;
                    }
                case ".help":
                    {
                        mime = "application/x-helpfile";
                        break;
                    }
                case ".hgl":
                    {
                        mime = "application/vnd.hp-hpgl";
                        break;
                    }
                case ".hh":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".hlb":
                    {
                        mime = "text/x-script";
                        break;
                    }
                case ".hlp":
                    {
                        mime = "application/hlp";
                        break;
                    }
                case ".hpg":
                    {
                        mime = "application/vnd.hp-hpgl";
                        break;
                    }
                case ".hpgl":
                    {
                        mime = "application/vnd.hp-hpgl";
                        break;
                    }
                case ".hqx":
                    {
                        mime = "application/binhex";
                        break;
                    }
                case ".hta":
                    {
                        mime = "application/hta";
                        break;
                    }
                case ".htc":
                    {
                        mime = "text/x-component";
                        break;
                    }
                // .htm, .html, .htmls and .htx give text/html, as do .acgi above and .shtml below.
                case ".htm":
                    {
                        mime = "text/html";
                        break;
                    }
                case ".html":
                    {
                        mime = "text/html";
                        break;
                    }
                case ".htmls":
                    {
                        mime = "text/html";
                        break;
                    }
                case ".htt":
                    {
                        mime = "text/webviewhtml";
                        break;
                    }
                case ".htx":
                    {
                        mime = "text/html";
                        break;
                    }
                case ".ice":
                    {
                        mime = "x-conference/x-cooltalk";
                        break;
                    }
                case ".ico":
                    {
                        mime = "image/x-icon";
                        break;
                    }
                case ".idc":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".ief":
                    {
                        mime = "image/ief";
                        break;
                    }
                case ".iefs":
                    {
                        mime = "image/ief";
                        break;
                    }
                case ".iges":
                    {
                        mime = "application/iges";
                        break;
                    }
                case ".igs":
                    {
                        mime = "application/iges";
                        break;
                    }
                case ".ima":
                    {
                        mime = "application/x-ima";
                        break;
                    }
                case ".imap":
                    {
                        mime = "application/x-httpd-imap";
                        break;
                    }
                case ".inf":
                    {
                        mime = "application/inf";
                        break;
                    }
                case ".ins":
                    {
                        mime = "application/x-internett-signup";
                        break;
                    }
                case ".ip":
                    {
                        mime = "application/x-ip2";
                        break;
                    }
                case ".isu":
                    {
                        mime = "video/x-isvideo";
                        break;
                    }
                case ".it":
                    {
                        mime = "audio/it";
                        break;
                    }
                case ".iv":
                    {
                        mime = "application/x-inventor";
                        break;
                    }
                case ".ivr":
                    {
                        mime = "i-world/i-vrml";
                        break;
                    }
                case ".ivy":
                    {
                        mime = "application/x-livescreen";
                        break;
                    }
                case ".jam":
                    {
                        mime = "audio/x-jam";
                        break;
                    }
                case ".jav":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".java":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".jcm":
                    {
                        mime = "application/x-java-commerce";
                        break;
                    }
                // .jfif, .jfif-tbnl, .jpe, .jpeg and .jpg all give image/jpeg. Path.GetExtension
                // keeps everything after the last dot, hyphen included, so a name ending in
                // .jfif-tbnl reaches this case intact.
                case ".jfif":
                    {
                        mime = "image/jpeg";
                        break;
                    }
                case ".jfif-tbnl":
                    {
                        mime = "image/jpeg";
                        break;
                    }
                case ".jpe":
                    {
                        mime = "image/jpeg";
                        break;
                    }
                case ".jpeg":
                    {
                        mime = "image/jpeg";
                        break;
                    }
                case ".jpg":
                    {
                        mime = "image/jpeg";
                        break;
                    }
                case ".jps":
                    {
                        mime = "image/x-jps";
                        break;
                    }
                case ".js":
                    {
                        mime = "application/x-javascript";
                        break;
                    }
                case ".jut":
                    {
                        mime = "image/jutvision";
                        break;
                    }
                case ".kar":
                    {
                        mime = "audio/midi";
                        break;
                    }
                case ".ksh":
                    {
                        mime = "application/x-ksh";
                        break;
                    }
                case ".la":
                    {
                        mime = "audio/nspaudio";
                        break;
                    }
                case ".lam":
                    {
                        mime = "audio/x-liveaudio";
                        break;
                    }
                case ".latex":
                    {
                        mime = "application/x-latex";
                        break;
                    }
                case ".lha":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".lhx":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".list":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".lma":
                    {
                        mime = "audio/nspaudio";
                        break;
                    }
                case ".log":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".lsp":
                    {
                        mime = "application/x-lisp";
                        break;
                    }
                case ".lst":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".lsx":
                    {
                        mime = "text/x-la-asf";
                        break;
                    }
                case ".ltx":
                    {
                        mime = "application/x-latex";
                        break;
                    }
                case ".lzh":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".lzx":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".m":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".m1v":
                    {
                        mime = "video/mpeg";
                        break;
                    }
                case ".m2a":
                    {
                        mime = "audio/mpeg";
                        break;
                    }
                case ".m2v":
                    {
                        mime = "video/mpeg";
                        break;
                    }
                case ".m3u":
                    {
                        mime = "audio/x-mpequrl";
                        break;
                    }
                case ".man":
                    {
                        mime = "application/x-troff-man";
                        break;
                    }
                case ".map":
                    {
                        mime = "application/x-navimap";
                        break;
                    }
                case ".mar":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".mbd":
                    {
                        mime = "application/mbedlet";
                        break;
                    }
                case ".mc$":
                    {
                        mime = "application/x-magic-cap-package-1.0";
                        break;
                    }
                case ".mcd":
                    {
                        mime = "application/mcad";
                        break;
                    }
                case ".mcf":
                    {
                        mime = "text/mcf";
                        break;
                    }
                case ".mcp":
                    {
                        mime = "application/netmc";
                        break;
                    }
                case ".me":
                    {
                        mime = "application/x-troff-me";
                        break;
                    }
                // .mht, .mhtml and .mime give message/rfc822.
                case ".mht":
                    {
                        mime = "message/rfc822";
                        break;
                    }
                case ".mhtml":
                    {
                        mime = "message/rfc822";
                        break;
                    }
                // .kar, .mid and .midi give audio/midi and .rmi gives audio/mid, so MimeIsAudio
                // accepts all four.
                case ".mid":
                    {
                        mime = "audio/midi";
                        break;
                    }
                case ".midi":
                    {
                        mime = "audio/midi";
                        break;
                    }
                case ".mif":
                    {
                        mime = "application/x-mif";
                        break;
                    }
                case ".mime":
                    {
                        mime = "message/rfc822";
                        break;
                    }
                case ".mjf":
                    {
                        mime = "audio/x-vnd.audioexplosion.mjuicemediafile";
                        break;
                    }
                case ".mjpg":
                    {
                        mime = "video/x-motion-jpeg";
                        break;
                    }
                case ".mm":
                    {
                        mime = "application/base64";
                        break;
                    }
                case ".mme":
                    {
                        mime = "application/base64";
                        break;
                    }
                case ".mod":
                    {
                        mime = "audio/mod";
                        break;
                    }
                case ".moov":
                    {
                        mime = "video/quicktime";
                        break;
                    }
                case ".mov":
                    {
                        mime = "video/quicktime";
                        break;
                    }
                case ".movie":
                    {
                        mime = "video/x-sgi-movie";
                        break;
                    }
                case ".mp2":
                    {
                        mime = "audio/mpeg";
                        break;
                    }
                // .mp3 gives audio/mpeg, as do .m2a, .mp2, .mpa and .mpga.
                case ".mp3":
                    {
                        mime = "audio/mpeg";
                        break;
                    }
                case ".mpa":
                    {
                        mime = "audio/mpeg";
                        break;
                    }
                case ".mpc":
                    {
                        mime = "application/x-project";
                        break;
                    }
                case ".mpe":
                    {
                        mime = "video/mpeg";
                        break;
                    }
                case ".mpeg":
                    {
                        mime = "video/mpeg";
                        break;
                    }
                case ".mpg":
                    {
                        mime = "video/mpeg";
                        break;
                    }
                case ".mpga":
                    {
                        mime = "audio/mpeg";
                        break;
                    }
                case ".mpp":
                    {
                        mime = "application/vnd.ms-project";
                        break;
                    }
                case ".mpt":
                    {
                        mime = "application/vnd.ms-project";
                        break;
                    }
                case ".mpv":
                    {
                        mime = "application/vnd.ms-project";
                        break;
                    }
                case ".mpx":
                    {
                        mime = "application/vnd.ms-project";
                        break;
                    }
                case ".mrc":
                    {
                        mime = "application/marc";
                        break;
                    }
                case ".ms":
                    {
                        mime = "application/x-troff-ms";
                        break;
                    }
                case ".mv":
                    {
                        mime = "video/x-sgi-movie";
                        break;
                    }
                case ".my":
                    {
                        mime = "audio/make";
                        break;
                    }
                case ".mzz":
                    {
                        mime = "application/x-vnd.audioexplosion.mzz";
                        break;
                    }
                case ".nap":
                    {
                        mime = "image/naplps";
                        break;
                    }
                case ".naplps":
                    {
                        mime = "image/naplps";
                        break;
                    }
                case ".nc":
                    {
                        mime = "application/x-netcdf";
                        break;
                    }
                case ".ncm":
                    {
                        mime = "application/vnd.nokia.configuration-message";
                        break;
                    }
                case ".nif":
                    {
                        mime = "image/x-niff";
                        break;
                    }
                case ".niff":
                    {
                        mime = "image/x-niff";
                        break;
                    }
                case ".nix":
                    {
                        mime = "application/x-mix-transfer";
                        break;
                    }
                case ".nsc":
                    {
                        mime = "application/x-conference";
                        break;
                    }
                case ".nvd":
                    {
                        mime = "application/x-navidoc";
                        break;
                    }
                case ".o":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".oda":
                    {
                        mime = "application/oda";
                        break;
                    }
                case ".omc":
                    {
                        mime = "application/x-omc";
                        break;
                    }
                case ".omcd":
                    {
                        mime = "application/x-omcdatamaker";
                        break;
                    }
                case ".omcr":
                    {
                        mime = "application/x-omcregerator";
                        break;
                    }
                case ".p":
                    {
                        mime = "text/x-pascal";
                        break;
                    }
                case ".p10":
                    {
                        mime = "application/pkcs10";
                        break;
                    }
                case ".p12":
                    {
                        mime = "application/pkcs-12";
                        break;
                    }
                case ".p7a":
                    {
                        mime = "application/x-pkcs7-signature";
                        break;
                    }
                case ".p7c":
                    {
                        mime = "application/pkcs7-mime";
                        break;
                    }
                case ".p7m":
                    {
                        mime = "application/pkcs7-mime";
                        break;
                    }
                case ".p7r":
                    {
                        mime = "application/x-pkcs7-certreqresp";
                        break;
                    }
                case ".p7s":
                    {
                        mime = "application/pkcs7-signature";
                        break;
                    }
                case ".part":
                    {
                        mime = "application/pro_eng";
                        break;
                    }
                case ".pas":
                    {
                        mime = "text/pascal";
                        break;
                    }
                case ".pbm":
                    {
                        mime = "image/x-portable-bitmap";
                        break;
                    }
                case ".pcl":
                    {
                        mime = "application/vnd.hp-pcl";
                        break;
                    }
                case ".pct":
                    {
                        mime = "image/x-pict";
                        break;
                    }
                case ".pcx":
                    {
                        mime = "image/x-pcx";
                        break;
                    }
                case ".pdb":
                    {
                        mime = "chemical/x-pdb";
                        break;
                    }
                // .pdf is the only entry whose type ends in pdf, so it is the only extension for
                // which IsPdf(string) returns true, in any letter case.
                case ".pdf":
                    {
                        mime = "application/pdf";
                        break;
                    }
                case ".pfunk":
                    {
                        mime = "audio/make";
                        break;
                    }
                case ".pgm":
                    {
                        mime = "image/x-portable-greymap";
                        break;
                    }
                case ".pic":
                    {
                        mime = "image/pict";
                        break;
                    }
                case ".pict":
                    {
                        mime = "image/pict";
                        break;
                    }
                case ".pkg":
                    {
                        mime = "application/x-newton-compatible-pkg";
                        break;
                    }
                case ".pko":
                    {
                        mime = "application/vnd.ms-pki.pko";
                        break;
                    }
                case ".pl":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".plx":
                    {
                        mime = "application/x-pixclscript";
                        break;
                    }
                case ".pm":
                    {
                        mime = "image/x-xpixmap";
                        break;
                    }
                case ".pm4":
                    {
                        mime = "application/x-pagemaker";
                        break;
                    }
                case ".pm5":
                    {
                        mime = "application/x-pagemaker";
                        break;
                    }
                // .png gives image/png, as does .x-png further down.
                case ".png":
                    {
                        mime = "image/png";
                        break;
                    }
                case ".pnm":
                    {
                        mime = "application/x-portable-anymap";
                        break;
                    }
                // .pot, .ppa, .pps, .ppt, .ppz and .pwz give application/vnd.ms-powerpoint, the
                // substring IsPowerPoint tests for.
                case ".pot":
                    {
                        mime = "application/vnd.ms-powerpoint";
                        break;
                    }
                case ".pov":
                    {
                        mime = "model/x-pov";
                        break;
                    }
                case ".ppa":
                    {
                        mime = "application/vnd.ms-powerpoint";
                        break;
                    }
                case ".ppm":
                    {
                        mime = "image/x-portable-pixmap";
                        break;
                    }
                case ".pps":
                    {
                        mime = "application/vnd.ms-powerpoint";
                        break;
                    }
                case ".ppt":
                    {
                        mime = "application/vnd.ms-powerpoint";
                        break;
                    }
                case ".ppz":
                    {
                        mime = "application/vnd.ms-powerpoint";
                        break;
                    }
                case ".pre":
                    {
                        mime = "application/x-freelance";
                        break;
                    }
                case ".prt":
                    {
                        mime = "application/pro_eng";
                        break;
                    }
                case ".ps":
                    {
                        mime = "application/postscript";
                        break;
                    }
                // .psd gives application/octet-stream, so IsImage(string) returns false for it and
                // it is an attachment by default.
                case ".psd":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".pvu":
                    {
                        mime = "paleovu/x-pv";
                        break;
                    }
                case ".pwz":
                    {
                        mime = "application/vnd.ms-powerpoint";
                        break;
                    }
                case ".py":
                    {
                        mime = "text/x-script.phyton";
                        break;
                    }
                case ".pyc":
                    {
                        mime = "applicaiton/x-bytecode.python";
                        break;
                    }
                case ".qcp":
                    {
                        mime = "audio/vnd.qcelp";
                        break;
                    }
                case ".qd3":
                    {
                        mime = "x-world/x-3dmf";
                        break;
                    }
                case ".qd3d":
                    {
                        mime = "x-world/x-3dmf";
                        break;
                    }
                case ".qif":
                    {
                        mime = "image/x-quicktime";
                        break;
                    }
                case ".qt":
                    {
                        mime = "video/quicktime";
                        break;
                    }
                case ".qtc":
                    {
                        mime = "video/x-qtc";
                        break;
                    }
                case ".qti":
                    {
                        mime = "image/x-quicktime";
                        break;
                    }
                case ".qtif":
                    {
                        mime = "image/x-quicktime";
                        break;
                    }
                case ".ra":
                    {
                        mime = "audio/x-pn-realaudio";
                        break;
                    }
                case ".ram":
                    {
                        mime = "audio/x-pn-realaudio";
                        break;
                    }
                case ".ras":
                    {
                        mime = "application/x-cmu-raster";
                        break;
                    }
                case ".rast":
                    {
                        mime = "image/cmu-raster";
                        break;
                    }
                case ".rexx":
                    {
                        mime = "text/x-script.rexx";
                        break;
                    }
                case ".rf":
                    {
                        mime = "image/vnd.rn-realflash";
                        break;
                    }
                case ".rgb":
                    {
                        mime = "image/x-rgb";
                        break;
                    }
                case ".rm":
                    {
                        mime = "application/vnd.rn-realmedia";
                        break;
                    }
                case ".rmi":
                    {
                        mime = "audio/mid";
                        break;
                    }
                case ".rmm":
                    {
                        mime = "audio/x-pn-realaudio";
                        break;
                    }
                case ".rmp":
                    {
                        mime = "audio/x-pn-realaudio";
                        break;
                    }
                case ".rng":
                    {
                        mime = "application/ringing-tones";
                        break;
                    }
                case ".rnx":
                    {
                        mime = "application/vnd.rn-realplayer";
                        break;
                    }
                case ".roff":
                    {
                        mime = "application/x-troff";
                        break;
                    }
                case ".rp":
                    {
                        mime = "image/vnd.rn-realpix";
                        break;
                    }
                case ".rpm":
                    {
                        mime = "audio/x-pn-realaudio-plugin";
                        break;
                    }
                case ".rt":
                    {
                        mime = "text/richtext";
                        break;
                    }
                // .rt, .rtf and .rtx share text/richtext.
                case ".rtf":
                    {
                        mime = "text/richtext";
                        break;
                    }
                case ".rtx":
                    {
                        mime = "text/richtext";
                        break;
                    }
                case ".rv":
                    {
                        mime = "video/vnd.rn-realvideo";
                        break;
                    }
                case ".s":
                    {
                        mime = "text/x-asm";
                        break;
                    }
                case ".s3m":
                    {
                        mime = "audio/s3m";
                        break;
                    }
                case ".saveme":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".sbk":
                    {
                        mime = "application/x-tbook";
                        break;
                    }
                case ".scm":
                    {
                        mime = "application/x-lotusscreencam";
                        break;
                    }
                case ".sdml":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".sdp":
                    {
                        mime = "application/sdp";
                        break;
                    }
                case ".sdr":
                    {
                        mime = "application/sounder";
                        break;
                    }
                case ".sea":
                    {
                        mime = "application/sea";
                        break;
                    }
                case ".set":
                    {
                        mime = "application/set";
                        break;
                    }
                case ".sgm":
                    {
                        mime = "text/sgml";
                        break;
                    }
                case ".sgml":
                    {
                        mime = "text/sgml";
                        break;
                    }
                case ".sh":
                    {
                        mime = "application/x-sh";
                        break;
                    }
                case ".shar":
                    {
                        mime = "application/x-shar";
                        break;
                    }
                case ".shtml":
                    {
                        mime = "text/html";
                        break;
                    }
                case ".sid":
                    {
                        mime = "audio/x-psid";
                        break;
                    }
                case ".sit":
                    {
                        mime = "application/x-sit";
                        break;
                    }
                case ".skd":
                    {
                        mime = "application/x-koan";
                        break;
                    }
                case ".skm":
                    {
                        mime = "application/x-koan";
                        break;
                    }
                case ".skp":
                    {
                        mime = "application/x-koan";
                        break;
                    }
                case ".skt":
                    {
                        mime = "application/x-koan";
                        break;
                    }
                case ".sl":
                    {
                        mime = "application/x-seelogo";
                        break;
                    }
                case ".smi":
                    {
                        mime = "application/smil";
                        break;
                    }
                case ".smil":
                    {
                        mime = "application/smil";
                        break;
                    }
                case ".snd":
                    {
                        mime = "audio/basic";
                        break;
                    }
                case ".sol":
                    {
                        mime = "application/solids";
                        break;
                    }
                case ".spc":
                    {
                        mime = "text/x-speech";
                        break;
                    }
                case ".spl":
                    {
                        mime = "application/futuresplash";
                        break;
                    }
                case ".spr":
                    {
                        mime = "application/x-sprite";
                        break;
                    }
                case ".sprite":
                    {
                        mime = "application/x-sprite";
                        break;
                    }
                case ".src":
                    {
                        mime = "application/x-wais-source";
                        break;
                    }
                case ".ssi":
                    {
                        mime = "text/x-server-parsed-html";
                        break;
                    }
                case ".ssm":
                    {
                        mime = "application/streamingmedia";
                        break;
                    }
                case ".sst":
                    {
                        mime = "application/vnd.ms-pki.certstore";
                        break;
                    }
                case ".step":
                    {
                        mime = "application/step";
                        break;
                    }
                case ".stl":
                    {
                        mime = "application/sla";
                        break;
                    }
                case ".stp":
                    {
                        mime = "application/step";
                        break;
                    }
                case ".sv4cpio":
                    {
                        mime = "application/x-sv4cpio";
                        break;
                    }
                case ".sv4crc":
                    {
                        mime = "application/x-sv4crc";
                        break;
                    }
                case ".svf":
                    {
                        mime = "image/vnd.dwg";
                        break;
                    }
                case ".svr":
                    {
                        mime = "application/x-world";
                        break;
                    }
                case ".swf":
                    {
                        mime = "application/x-shockwave-flash";
                        break;
                    }
                case ".t":
                    {
                        mime = "application/x-troff";
                        break;
                    }
                case ".talk":
                    {
                        mime = "text/x-speech";
                        break;
                    }
                case ".tar":
                    {
                        mime = "application/x-tar";
                        break;
                    }
                case ".tbk":
                    {
                        mime = "application/toolbook";
                        break;
                    }
                case ".tcl":
                    {
                        mime = "application/x-tcl";
                        break;
                    }
                case ".tcsh":
                    {
                        mime = "text/x-script.tcsh";
                        break;
                    }
                case ".tex":
                    {
                        mime = "application/x-tex";
                        break;
                    }
                case ".texi":
                    {
                        mime = "application/x-texinfo";
                        break;
                    }
                case ".texinfo":
                    {
                        mime = "application/x-texinfo";
                        break;
                    }
                case ".text":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".tgz":
                    {
                        mime = "application/x-compressed";
                        break;
                    }
                // .tif and .tiff give image/tiff, which IsImage(string) accepts.
                case ".tif":
                    {
                        mime = "image/tiff";
                        break;
                    }
                case ".tiff":
                    {
                        mime = "image/tiff";
                        break;
                    }
                case ".tr":
                    {
                        mime = "application/x-troff";
                        break;
                    }
                case ".tsi":
                    {
                        mime = "audio/tsp-audio";
                        break;
                    }
                case ".tsp":
                    {
                        mime = "application/dsptype";
                        break;
                    }
                case ".tsv":
                    {
                        mime = "text/tab-separated-values";
                        break;
                    }
                case ".turbot":
                    {
                        mime = "image/florian";
                        break;
                    }
                case ".txt":
                    {
                        mime = "text/plain";
                        break;
                    }
                case ".uil":
                    {
                        mime = "text/x-uil";
                        break;
                    }
                case ".uni":
                    {
                        mime = "text/uri-list";
                        break;
                    }
                case ".unis":
                    {
                        mime = "text/uri-list";
                        break;
                    }
                case ".unv":
                    {
                        mime = "application/i-deas";
                        break;
                    }
                case ".uri":
                    {
                        mime = "text/uri-list";
                        break;
                    }
                case ".uris":
                    {
                        mime = "text/uri-list";
                        break;
                    }
                case ".ustar":
                    {
                        mime = "application/x-ustar";
                        break;
                    }
                case ".uu":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".uue":
                    {
                        mime = "text/x-uuencode";
                        break;
                    }
                case ".vcd":
                    {
                        mime = "application/x-cdlink";
                        break;
                    }
                case ".vcs":
                    {
                        mime = "text/x-vcalendar";
                        break;
                    }
                case ".vda":
                    {
                        mime = "application/vda";
                        break;
                    }
                case ".vdo":
                    {
                        mime = "video/vdo";
                        break;
                    }
                case ".vew":
                    {
                        mime = "application/groupwise";
                        break;
                    }
                case ".viv":
                    {
                        mime = "video/vivo";
                        break;
                    }
                case ".vivo":
                    {
                        mime = "video/vivo";
                        break;
                    }
                case ".vmd":
                    {
                        mime = "application/vocaltec-media-desc";
                        break;
                    }
                case ".vmf":
                    {
                        mime = "application/vocaltec-media-file";
                        break;
                    }
                case ".voc":
                    {
                        mime = "audio/voc";
                        break;
                    }
                case ".vos":
                    {
                        mime = "video/vosaic";
                        break;
                    }
                case ".vox":
                    {
                        mime = "audio/voxware";
                        break;
                    }
                case ".vqe":
                    {
                        mime = "audio/x-twinvq-plugin";
                        break;
                    }
                case ".vqf":
                    {
                        mime = "audio/x-twinvq";
                        break;
                    }
                case ".vql":
                    {
                        mime = "audio/x-twinvq-plugin";
                        break;
                    }
                case ".vrml":
                    {
                        mime = "application/x-vrml";
                        break;
                    }
                case ".vrt":
                    {
                        mime = "x-world/x-vrt";
                        break;
                    }
                case ".vsd":
                    {
                        mime = "application/x-visio";
                        break;
                    }
                case ".vst":
                    {
                        mime = "application/x-visio";
                        break;
                    }
                case ".vsw":
                    {
                        mime = "application/x-visio";
                        break;
                    }
                case ".w60":
                    {
                        mime = "application/wordperfect6.0";
                        break;
                    }
                case ".w61":
                    {
                        mime = "application/wordperfect6.1";
                        break;
                    }
                case ".w6w":
                    {
                        mime = "application/msword";
                        break;
                    }
                case ".wav":
                    {
                        mime = "audio/wav";
                        break;
                    }
                case ".wb1":
                    {
                        mime = "application/x-qpro";
                        break;
                    }
                case ".wbmp":
                    {
                        mime = "image/vnd.wap.wbmp";
                        break;
                    }
                case ".web":
                    {
                        mime = "application/vnd.xara";
                        break;
                    }
                case ".wiz":
                    {
                        mime = "application/msword";
                        break;
                    }
                case ".wk1":
                    {
                        mime = "application/x-123";
                        break;
                    }
                case ".wma":
                    {
                        mime = "audio/x-ms-wma";
                        break;
                    }
                // .wmf gives windows/metafile, which does not start with image, so IsImage(string)
                // returns false and the file is an attachment by default.
                case ".wmf":
                    {
                        mime = "windows/metafile";
                        break;
                    }
                case ".wml":
                    {
                        mime = "text/vnd.wap.wml";
                        break;
                    }
                case ".wmlc":
                    {
                        mime = "application/vnd.wap.wmlc";
                        break;
                    }
                case ".wmls":
                    {
                        mime = "text/vnd.wap.wmlscript";
                        break;
                    }
                case ".wmlsc":
                    {
                        mime = "application/vnd.wap.wmlscriptc";
                        break;
                    }
                case ".word":
                    {
                        mime = "application/msword";
                        break;
                    }
                case ".wp":
                    {
                        mime = "application/wordperfect";
                        break;
                    }
                case ".wp5":
                    {
                        mime = "application/wordperfect";
                        break;
                    }
                case ".wp6":
                    {
                        mime = "application/wordperfect";
                        break;
                    }
                case ".wpd":
                    {
                        mime = "application/wordperfect";
                        break;
                    }
                case ".wq1":
                    {
                        mime = "application/x-lotus";
                        break;
                    }
                case ".wri":
                    {
                        mime = "application/mswrite";
                        break;
                    }
                case ".wrl":
                    {
                        mime = "application/x-world";
                        break;
                    }
                case ".wrz":
                    {
                        mime = "x-world/x-vrml";
                        break;
                    }
                case ".wsc":
                    {
                        mime = "text/scriplet";
                        break;
                    }
                case ".wsrc":
                    {
                        mime = "application/x-wais-source";
                        break;
                    }
                case ".wtk":
                    {
                        mime = "application/x-wintalk";
                        break;
                    }
                case ".xbm":
                    {
                        mime = "image/x-xbitmap";
                        break;
                    }
                case ".xdr":
                    {
                        mime = "video/x-amt-demorun";
                        break;
                    }
                case ".xgz":
                    {
                        mime = "xgl/drawing";
                        break;
                    }
                case ".xif":
                    {
                        mime = "image/vnd.xiff";
                        break;
                    }
                // .xl gives application/excel, which lacks the vnd.ms-excel substring IsExcel
                // tests for; the .xla to .xlw entries give application/vnd.ms-excel.
                case ".xl":
                    {
                        mime = "application/excel";
                        break;
                    }
                case ".xla":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlb":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlc":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xld":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlk":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xll":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlm":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xls":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlt":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlv":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xlw":
                    {
                        mime = "application/vnd.ms-excel";
                        break;
                    }
                case ".xm":
                    {
                        mime = "audio/xm";
                        break;
                    }
                case ".xml":
                    {
                        mime = "application/xml";
                        break;
                    }
                case ".xmz":
                    {
                        mime = "xgl/movie";
                        break;
                    }
                case ".xpix":
                    {
                        mime = "application/x-vnd.ls-xpix";
                        break;
                    }
                case ".xpm":
                    {
                        mime = "image/xpm";
                        break;
                    }
                case ".x-png":
                    {
                        mime = "image/png";
                        break;
                    }
                case ".xsr":
                    {
                        mime = "video/x-amt-showrun";
                        break;
                    }
                case ".xwd":
                    {
                        mime = "image/x-xwd";
                        break;
                    }
                case ".xyz":
                    {
                        mime = "chemical/x-pdb";
                        break;
                    }
                case ".z":
                    {
                        mime = "application/x-compressed";
                        break;
                    }
                case ".zip":
                    {
                        mime = "application/zip";
                        break;
                    }
                case ".zoo":
                    {
                        mime = "application/octet-stream";
                        break;
                    }
                case ".zsh":
                    {
                        mime = "text/x-script.zsh";
                        break;
                    }                 
                // .ogg comes after the alphabetical run. C# case labels must be distinct and are
                // matched by value, so the position of a case has no effect.
                case ".ogg":
                    {
                        mime = "audio/ogg";
                        break;
                    }
                // Reached for every unlisted extension, for the empty string from a name without a
                // dot, and for extensions passed without their dot.
                default:
                    {
                        mime = "application/octet-stream";
                        break;
                    }
            }
            return mime;
        }
        #endregion
        #region type helpers
        /// <summary>
        /// Each instance wrapper forwards to the static overload that takes a Resource, so it
        /// classifies by the stored MimeType, not by FileName.
        /// </summary>
        public bool IsImage()
        {
            return IsImage(this);
        }

        /// <summary>
        /// True when MimeType ends in pdf; a null MimeType gives false.
        /// </summary>
        public bool IsPdf()
        {
            return IsPdf(this);
        }

        /// <summary>
        /// True when MimeType starts with audio, e.g. audio/mpeg.
        /// </summary>
        public bool IsAudio()
        {
            return IsAudio(this);
        }

        /// <summary>
        /// True when MimeType contains vnd.ms-excel.
        /// </summary>
        public bool IsExcel()
        {
            return IsExcel(this);
        }

        /// <summary>
        /// True when MimeType contains msword.
        /// </summary>
        public bool IsWord()
        {
            return IsWord(this);
        }

        /// <summary>
        /// True when MimeType contains vnd.ms-powerpoint.
        /// </summary>
        public bool IsPowerPoint()
        {
            return IsPowerPoint(this);
        }

        /// <summary>
        /// Returns false for null; otherwise it decides from FileName, or from SourceUrl when
        /// FileName is null or empty. The decision uses the name's extension, not MimeType, so a
        /// resource named scan.pdf with MimeType image/png is judged by the .pdf entry.
        /// </summary>
        public static bool IsAttachmentByDefault(Resource resource)
        {
            if (resource == null)
            {
                return false;
            }
            return IsAttachmentByDefault(resource.FileName, resource.SourceUrl);
        }

        /// <summary>
        /// A resource with neither name passes null on, and IsImage(null) and IsPdf(null) are both
        /// false, so the result is true: a resource with no name is an attachment by default.
        /// </summary>
        public static bool IsAttachmentByDefault(string fileName, string sourceUrl)
        {
            string url = string.IsNullOrEmpty(fileName) ? sourceUrl : fileName;
            return IsAttachmentByDefault(url);
        }

        /// <summary>
        /// True unless the extension maps to an image type or to a type ending in pdf: photo.JPG
        /// gives false, notes.txt gives true, and a name without an extension gives true.
        /// </summary>
        public static bool IsAttachmentByDefault(string fileName)
        {
            return !IsImage(fileName) && !IsPdf(fileName);
        }

        /// <summary>
        /// Classifies by extension alone through GetMimeType, ignoring file contents and any stored
        /// MimeType.
        /// </summary>
        public static bool IsImage(string url)
        {
            if (url == null)
                return false;

            // Path.GetExtension returns an empty string for a name with no dot; that maps to
            // application/octet-stream and so to false.
            string type = GetMimeType(Path.GetExtension(url));
            return MimeIsImage(type);
        }

        /// <summary>
        /// Classifies by the stored MimeType rather than the name; a null MimeType gives false.
        /// </summary>
        public static bool IsImage(Resource resource)
        {
            if (resource == null)
                return false;
            return MimeIsImage(resource.MimeType);
        }

        /// <summary>
        /// A prefix test that needs no slash, so any string starting with image counts,
        /// image/vnd.dwg included. The test is case-sensitive, so Image/png does not count.
        /// </summary>
        public static bool MimeIsImage(string type)
        {
            return (type != null && type.StartsWith("image"));
        }

        /// <summary>
        /// Reads MimeType, so a resource named report.pdf with no MimeType is not a PDF here.
        /// </summary>
        public static bool IsPdf(Resource resource)
        {
            if (resource == null)
                return false;
            return MimeIsPdf(resource.MimeType);
        }

        /// <summary>
        /// True only for names whose extension maps to application/pdf, which in this table means
        /// .pdf in any case.
        /// </summary>
        public static bool IsPdf(string url)
        {
            if (url == null)
                return false;
            string type = GetMimeType(Path.GetExtension(url));
            return MimeIsPdf(type);
        }

        /// <summary>
        /// A suffix test: application/pdf and any other type ending in pdf match, such as
        /// application/x-pdf. A type followed by parameters, such as application/pdf; name=x, does
        /// not.
        /// </summary>
        public static bool MimeIsPdf(string mimeType)
        {
            return (mimeType != null && mimeType.EndsWith("pdf"));
        }

        /// <summary>
        /// Builds the URL with GetResourceUrl(resource) and tests its ending, which amounts to
        /// checking whether Extension is exe in any case: FileName setup.EXE gives a URL ending in
        /// .EXE, which lowers to .exe and returns true.
        /// </summary>
        public static bool IsExe(Resource resource)
        {
            if (resource == null)
            {
                return false;
            }
            return IsExe(GetResourceUrl(resource));
        }

        /// <summary>
        /// A case-insensitive suffix test on the whole string, so an exe name followed by a query
        /// string or a trailing space does not match.
        /// </summary>
        public static bool IsExe(string url)
        {
            if (url == null)
                return false;

            return url.ToLower().EndsWith(".exe");
        }    
        
        /// <summary>
        /// Trims surrounding white space and lowers the case before the suffix test. No dot is
        /// needed, so both notes.ENEX and a name ending in myenex return true.
        /// </summary>
        public static bool IsENEX(string url)
        {
            if (url == null)
                return false;

            return url.ToLower().Trim().EndsWith("enex");
        }


        /// <summary>
        /// Reads MimeType, so a resource whose name ends in .mp3 but whose MimeType is unset is not
        /// audio.
        /// </summary>
        public static bool IsAudio(Resource resource)
        {
            if (resource == null)
                return false;
            return MimeIsAudio(resource.MimeType);
        }

        /// <summary>
        /// A case-sensitive prefix test on audio; audio/mpeg and audio/x-gsm match.
        /// </summary>
        public static bool MimeIsAudio(string mimeType)
        {
            return (mimeType != null && mimeType.StartsWith("audio"));
        }

        /// <summary>
        /// A substring test on MimeType for vnd.ms-excel; application/excel, which GetMimeType
        /// returns for .xl, does not match.
        /// </summary>
        public static bool IsExcel(Resource resource)
        {
            if (resource == null)
                return false;

            return resource.MimeType != null && resource.MimeType.Contains("vnd.ms-excel");
        }
        /// <summary>
        /// A substring test for msword, which every application/msword entry in GetMimeType
        /// satisfies.
        /// </summary>
        public static bool IsWord(Resource resource)
        {
            if (resource == null)
                return false;
            return  resource.MimeType != null && resource.MimeType.Contains("msword");
        }

        /// <summary>
        /// A substring test for vnd.ms-powerpoint on the stored MimeType; a null MimeType gives
        /// false.
        /// </summary>
        public static bool IsPowerPoint(Resource resource)
        {
            if (resource == null)
                return false;
            return resource.MimeType != null && resource.MimeType.Contains("vnd.ms-powerpoint");
        }

        /// <summary>
        /// Returns only whether src is a to-do item and drops both parsed numbers.
        /// </summary>
        public static bool IsTodoItem(string src)
        {
            int index;
            return IsTodoItem(src, out index);
        }

        /// <summary>
        /// Drops the parsed index.
        /// </summary>
        public static bool IsTodoItem(string src, out int isChecked)
        {
            int index;
            return IsTodoItem(src, out isChecked, out index);
        }

        /// <summary>
        /// Returns true only when src has a database\ or database/ segment (case-insensitive) and a
        /// check&lt;digits&gt; match (case-sensitive). isChecked and index start at 0 and stay 0
        /// when their group is empty, so a bare check1 reports index 0. Example: a src containing
        /// database/ and check1:4 gives true, isChecked 1, index 4.
        /// </summary>
        public static bool IsTodoItem(string src, out int isChecked, out int index)
        {
            isChecked = 0;
            index = 0;
            if (src != null)
            {
                // The lowered copy is used only for the segment test, as in GetResourceIdFromUrl;
                // the regex sees the original text.
                string url = src.ToLower();
                if (url.Contains("database\\") || url.Contains("database/"))
                {
                    // The match is unanchored, so check digits anywhere in src count, but only
                    // once the segment test above has passed.
                    Match m = todoRegEx.Match(src);
                    if (m.Success)
                    {
                        int.TryParse(m.Groups["checked"].Value, out isChecked);
                        int.TryParse(m.Groups["index"].Value, out index);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns only whether src is a pprotect reference and drops the index.
        /// </summary>
        public static bool IsCrypt(string src)
        {
            int index;
            return IsCrypt(src, out index);
        }

        /// <summary>
        /// Returns false for null or empty src before the regex runs. Unlike IsTodoItem it needs no
        /// database segment, so pprotect anywhere in the string counts. index is -1 after a failed
        /// match but 0 after a match without :n, because TryParse writes 0 for the empty group;
        /// pprotect:7 gives 7.
        /// </summary>
        public static bool IsCrypt(string src, out int index)
        {
            index = -1;
            if (string.IsNullOrEmpty(src))
            {
                return false;
            }

            // The search is unanchored and case-sensitive, so pprotect in any position matches
            // while PProtect does not.
            Match m = cryptRegEx.Match(src);
            if (m.Success)
            {
                int.TryParse(m.Groups["index"].Value, out index);
                return true;
            }

            return false;
        }

        #endregion
        #endregion
    }
}
