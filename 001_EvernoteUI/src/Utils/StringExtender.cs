/*
 * Extension helpers that turn a string into bytes in a chosen encoding, optionally with a NUL
 * character appended before encoding, and that put a protocol in front of relative URIs.
 */
using System;
using System.Text;
using Evernote.Core.Entities;
using Evernote.Common.Logging;
using Evernote.Common;

namespace Evernote.UI.Utils
{
    public static class StringExtender
    {
        public static byte[] Encode(this string s, Encoding encoding)
        {
            return encoding.GetBytes(s);
        }

        public static byte[] EncodeWithNullTerminator(this string s, Encoding encoding)
        {
            return (s + '\0').Encode(encoding);
        }

        public static byte[] UTF8WithNullTerminator(this string s)
        {
            return s.EncodeWithNullTerminator(Encoding.UTF8);
        }
    
        public static string GetUrlWithProtocol(this Uri uri, string protocol)
        {
            if (uri == null)
            {
                return null;
            }
            if (!uri.IsAbsoluteUri)
            {
                if (!protocol.EndsWith("://"))
                {
                    return (protocol + "://" + uri);
                }
                return (protocol + uri);
            }
            return uri.ToString();
        }
    }

}
