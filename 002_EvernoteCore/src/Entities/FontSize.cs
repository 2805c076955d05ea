/*
 * Holds the eight named text sizes and maps a size string or a point value onto them. FontSizes
 * builds the table in its constructor in ascending point order, and both lookups depend on that
 * order. The string overload parses "pt", "px" or bare numbers, then falls back to a name match.
 * Pixel input is scaled by the stored dpi and text size before the point lookup. The point lookup
 * clamps to the first and last entries. Between two entries, the RetValue mode picks the lower
 * entry, the upper entry, the nearer entry or an exact-match rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evernote.Core.Entities
{
    public class FontSize
    {
        /// <summary>
        /// Point size that ToString, GetChromeFontSize and every comparison in FontSizes use.
        /// </summary>
        public double Pt { get; set; }
        public string Descr { get; set; }
        public int Size { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Uses a null Name and the point value as its text as Descr, for example (3, 12) gives
        /// Descr "12".
        /// </summary>
        public FontSize(int size, int pt)
            : this(size, pt, null, pt.ToString())
        {
        }

        public FontSize(int size, int pt, string name)
            : this(size, pt, name, pt.ToString())
        {
        }

        public FontSize(int size, int pt, string name, string descr)
        {
            Size = size;
            Pt = pt;
            Descr = descr;
            Name = name;
        }

        public override string ToString()
        {
            return Pt.ToString();
        }
    }

    /// <summary>
    /// Indexed list of FontSize entries. GetFontSize reads positions 0 and 7 directly and relies on
    /// the Pt values rising with the index.
    /// </summary>
    public class FontSizes : List<FontSize>
    {
        /// <summary>
        /// Bigger, Less, Both and Chrome share the values of Upper, Lower, Near and Exact, so the
        /// switch in GetFontSize treats each alias like the name it equals.
        /// </summary>
        public enum RetValue
        {
            Upper, Lower, Near, Exact,
            Bigger = Upper,
            Less = Lower,
            Both = Near,
            Chrome = Exact
        }

        public const int MinNumber = 0;
        public const int MaxNumber = 7;

        private const float NormalDpi = 96f;
        private const float NormalTextSize = 12f;

        /// <summary>
        /// Used together with _textSize only by GetByPx to turn pixels into points.
        /// </summary>
        private readonly float _dpi;
        private float _textSize;

        public FontSizes()
            : this(NormalDpi, NormalTextSize)
        {
        }

        /// <summary>
        /// Adds the entries in ascending Pt order (8 up to 72). If an entry is added out of order,
        /// the FindIndex bracketing and the clamps in GetFontSize(float, RetValue) return wrong
        /// neighbours.
        /// </summary>
        public FontSizes(float dpi, float textSize)
        {
            Add(new FontSize(1, 8, "x-small"));
            Add(new FontSize(2, 10, "small"));
            Add(new FontSize(3, 12, "medium"));
            Add(new FontSize(4, 14, "large"));
            Add(new FontSize(5, 18, "x-large"));
            Add(new FontSize(6, 24, "xx-large"));
            Add(new FontSize(7, 36, "-webkit-xxx-large"));
            Add(new FontSize(8, 72, "ev"));

            _dpi = dpi;
            _textSize = textSize;
        }

        /// <summary>
        /// Takes effect on the next pixel lookup only. Earlier results are not recomputed.
        /// </summary>
        public void SetTextSize(int textSize)
        {
            _textSize = textSize;
        }

        public string GetChromeFontSize(FontSize fontSize)
        {
            return fontSize.Pt + "pt";
        }

        /// <summary>
        /// For example, "12pt" trims to "12" and parses to 12, giving "medium". "15px" trims to
        /// "15" and goes through GetByPx. "large" fails to parse and is matched by name. When
        /// nothing matches, the result is null.
        /// </summary>
        public FontSize GetFontSize(string sizeInAnyFormat, RetValue retValue)
        {
            string size;
            if (sizeInAnyFormat.Contains("pt"))
            {
                // TrimEnd strips any run of trailing 'p' and 't' characters, not just the exact
                // suffix "pt".
                size = sizeInAnyFormat.TrimEnd('p', 't');
                float pt;
                if (float.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out pt))
                {
                    return GetFontSize(pt, retValue);
                }
            }
            else
            {
                size = sizeInAnyFormat.Contains("px") || sizeInAnyFormat.Contains("pt")
                    ? sizeInAnyFormat.TrimEnd('p', 'x', 't')
                    : sizeInAnyFormat;

                float px;
                if (float.TryParse(size, NumberStyles.Float, CultureInfo.InvariantCulture, out px))
                {
                    return GetByPx(px, retValue);
                }
            }

            // Runs only when number parsing failed. The input is lower-cased, but the stored names
            // are compared as they are.
            int i = FindIndex(r => size.ToLower() == r.Name);
            if (i != -1)
            {
                return this[i];
            }

            return null;
        }

        /// <summary>
        /// With dpi 120 and text size 12, 15 px becomes 15 / 120 * 96 = 12. The text-size step then
        /// leaves 12 unchanged, and 12 points maps to "medium".
        /// </summary>
        private FontSize GetByPx(float sizeInPixels, RetValue retValue)
        {
            float pt = (_dpi == NormalDpi) ? sizeInPixels : (sizeInPixels / _dpi * NormalDpi);
            pt = _textSize == NormalTextSize ? pt : (pt / _textSize * NormalTextSize);

            return GetFontSize(pt, retValue);
        }

        /// <summary>
        /// Clamps first, so any value at or below 8 returns x-small and any value at or above 72
        /// returns "ev". This also keeps i at least 1, so i - 1 below is a valid index.
        /// </summary>
        public FontSize GetFontSize(float pt, RetValue retValue)
        {
            if (pt <= this[0].Pt)
            {
                return this[0];
            }

            if (this[7].Pt <= pt)
            {
                return this[7];
            }

            //Lower, Upper, Near
            int i = FindIndex(r => pt <= r.Pt);
            if (pt == this[i].Pt)
            {
                return this[i];
            }

            FontSize lower = this[i - 1];
            FontSize upper = this[i];

            switch (retValue)
            {
                case RetValue.Near:
                    // A tie goes to upper. For pt 11 both distances are 1, so the result is 12
                    // ("medium").
                    return pt - lower.Pt < upper.Pt - pt ? lower : upper;
                case RetValue.Lower:
                    return lower;
                case RetValue.Upper:
                    return upper;
            }

            // Exact mode: rounds pt to an integer. If the result equals a neighbour it returns
            // that entry. Otherwise it returns a new unnamed entry with Size 0, for example pt
            // 11.2 gives an entry with Pt 11.
            int iPt = Convert.ToInt32(pt);
            if (iPt == lower.Pt)
            {
                return lower;
            }

            if (iPt == upper.Pt)
            {
                return upper;
            }

            return new FontSize(0, iPt);
        }
    }
}
