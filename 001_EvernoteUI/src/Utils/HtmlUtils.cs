/*
 * String helpers: a whitespace test, and a case-insensitive check of a URI scheme against a fixed
 * list of accepted schemes.
 */
namespace Evernote.UI.Utils
{
    public static class HtmlUtils
    {
        /// <summary>
        /// Returns true if the text is null, empty or consists only of whitespace characters.
        /// </summary>
        public static bool IsWhitespace(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // Example: a string holding a space and a tab returns true; " a " returns false when
            // the loop reaches the a.
            for (int pos = 0; pos < text.Length; pos++)
            {
                if (!char.IsWhiteSpace(text, pos))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// scheme must not be null, because ToLower is called on it. The comparison is exact, so a
        /// value with a trailing colon, such as http:, returns false.
        /// </summary>
        public static bool SupportSheme(string scheme)
        {
            string s = scheme.ToLower();
            return (s == "https" || s == "http" || s == "mailto" || s == "sftp" || s == "ftp" ||
                s == "feed" || s == "ssh" || s == "telnet" || s == "rtsp" || s == "rtp" ||
                s == "irc" || s == "file" || s == "nntp" || s == "cifs" || s == "smb" ||
                s == "hydra" || s == "itms" || s == "see" || s == "afp" || s == "webcal" ||
                s == "svn" || s == "svn+ssh" || s == "notes" || s == "gopher" || s == "x-man-page" ||
                s == "sip" || s == "rdar");
        }
    }
}
