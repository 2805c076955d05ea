using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Evernote.UI.Utils
{
  /// <summary>
  /// Quick and dirty support for CJK text.
  /// </summary>
  /// <remarks>
  /// Note that this is still quick and dirty and does not correctly handle Japanese,
  /// which uses different alphabets for different parts of the language and for different
  /// fonts.
  /// </remarks>
  public class CJKSupport
  {
    /// <summary>
    /// Returns the specified term modified to include special processing for handling
    /// CJK characters.
    /// </summary>
    public static string[] GetTermIncludingCJK(string term)
    {
      string[] terms = new string[] { term };

      // need to split the chinese characters out so that they're indexed as individual characters
      //  instead of groups of characters
      return GetTermsIncludingCJK(terms);
    }

    /// <summary>
    /// Returns an array of terms identical to the incoming one, but which include
    /// special processing for handling CJK characters.
    /// </summary>
    public static string[] GetTermsIncludingCJK(string[] terms)
    {
      // chinese is unicode class OtherLetter
      if (terms != null && terms.Length > 0)
      {
        List<string> entries = new List<string>();
        for (int termIdx = 0; termIdx < terms.Length; termIdx++)
        {
          string tok = terms[termIdx];
          if (!string.IsNullOrEmpty(tok))
          {
            StringBuilder otherChars = new StringBuilder();
            for (int chrIdx = 0; chrIdx < tok.Length; chrIdx++)
            {
              // Each OtherLetter character becomes its own term, so "ab中文c" gives "ab", "中", "文",
              // "c"; empty or null entries are dropped, and null or empty input is returned as is.
              if (char.GetUnicodeCategory(tok[chrIdx]) == UnicodeCategory.OtherLetter)
              {
                if (otherChars.Length != 0)
                  entries.Add(otherChars.ToString());

                entries.Add(tok[chrIdx].ToString());
                // Starts a new run of non-CJK characters after each split.
                otherChars = new StringBuilder();
              }
              else
              {
                otherChars.Append(tok[chrIdx]);
              }
            }

            if (otherChars.Length != 0)
              entries.Add(otherChars.ToString());
          }
        }

        terms = entries.ToArray();
      }

      return terms;
    }
  }
}
