/*
 * Picks plural word forms inside composite format strings by per-language rules. A CulturePlurals
 * subclass maps a number to a form index for one culture. NumeralsFormatter keeps one instance per
 * culture in a static table and acts as both format provider and custom formatter. For a
 * placeholder whose format begins with "W|", it chooses its culture's rule, replaces each
 * parenthesized, comma-separated list of forms with the form at that index, and substitutes "%v%"
 * with the number. Other formats go to the argument's own IFormattable formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Evernote.UI.Controllers;

namespace Evernote.UI.Entities.Localization
{
    public abstract class CulturePlurals
    {
        public CulturePlurals(CultureInfo cultureInfo)
        {
            this.Culture = cultureInfo;
        }

        public CultureInfo Culture { get; protected set; }

        public CultureInfo ParentCulture
        {
            get { return this.Culture.Parent; }
        }

        // "Plural indexes" count. It is elements count in records like: "(one, two, three, four)"
        public abstract int PluralsCount {get;}
        /// <summary>
        /// Returns a zero-based index into the comma-separated forms. It must stay below
        /// PluralsCount, or the form lookup in ApplyGeneralRule throws.
        /// </summary>
        public abstract int GetPluralIndex(double n);
    }

    public class NumeralsFormatter : IFormatProvider, ICustomFormatter
    {
        private class RussianPlural : CulturePlurals
        {
            public RussianPlural() : base(new CultureInfo("ru-RU"))
            {
            }

            public override int PluralsCount
            {
                get { return 3; }
            }

            /// <summary>
            /// Examples: 21 gives 0 and 23 gives 1. 12, 25 and 111 give 2, because 12 % 100 and 111
            /// % 100 fall in the teens.
            /// </summary>
            public override int GetPluralIndex(double n)
            {
                // Rule:
                //  - if the number ends in 1, but does not end in 11: one item;
                //  - if the number ends in 2, 3 or 4, but does not end in 12, 13 or 14: few items;
                //  - in other cases: many items.

                return (
                        ((n % 10 == 1) && (n % 100 != 11)) ? 0 :
                        (((n % 10 >= 2) && (n % 10 <= 4) && ((n % 100 < 10) || (n % 100 >= 20))) ? 1 : 2)
                        )
                        % this.PluralsCount;
            }
        }

        private class EnglishPlural : CulturePlurals
        {
            public EnglishPlural() : this(new CultureInfo("en-US"))
            {
            }

            protected EnglishPlural(CultureInfo info) : base(info)
            {
            }

            public override int PluralsCount
            {
                get { return 2; }
            }

            /// <summary>
            /// 1 gives index 0; every other value, including 0 and fractions, gives 1. German,
            /// Italian, French, Spanish, Portuguese, Dutch and Swedish reuse this rule and differ
            /// only in their culture key.
            /// </summary>
            public override int GetPluralIndex(double n)
            {
                return n == 1 ? 0 : 1;
            }
        }

        private class GermanPlural : EnglishPlural
        {
            public GermanPlural()
                : base(new CultureInfo("de-DE"))
            {
            }
        }

        private class ItalianPlural : EnglishPlural
        {
            public ItalianPlural()
                : base(new CultureInfo("it-IT"))
            {
            }
        }
        
        private class FrenchPlural : EnglishPlural
        {
            public FrenchPlural()
                : base(new CultureInfo("fr-FR"))
            {
            }
        }

        private class SpanishPlural : EnglishPlural
        {
            public SpanishPlural()
                : base(new CultureInfo("es-ES"))
            {
            }
        }

        private class PortuguesePlural : EnglishPlural
        {
            public PortuguesePlural()
                : base(new CultureInfo("pt-PT"))
            {
            }
        }

        private class BrasilianPortuguesePlural : EnglishPlural
        {
            public BrasilianPortuguesePlural()
                : base(new CultureInfo("pt-BR"))
            {
            }

            /// <summary>
            /// Unlike the English rule, 0 and any value up to 1 also give index 0; only values
            /// above 1 give 1.
            /// </summary>
            public override int GetPluralIndex(double n)
            {
                // Rule: one unit when n equals 1; other one: otherwise
                // (Brasilian rule is differ but we are using something that fits our strings)
                return n > 1 ? 1 : 0;
            }
        }

        private class DutchPlural : EnglishPlural
        {
            public DutchPlural()
                : base(new CultureInfo("nl-NL"))
            {
            }
        }

        private class SwedishPlural : EnglishPlural
        {
            public SwedishPlural()
                : base(new CultureInfo("sv-SE"))
            {
            }
        }

        public class CzeckPlural : CulturePlurals
        {
            public CzeckPlural() : base(new CultureInfo("cs-CZ"))
            {
            }

            protected CzeckPlural(CultureInfo cultureInfo) : base(cultureInfo)
            {
            }

            // czech plural indexes: , a, 1 item; , ma, from 2 to 4 items; , ov, below 1 and from 5 to 9 items;
            public override int PluralsCount
            {
                get { return 3; }
            }

            /// <summary>
            /// Examples: 1 gives 0 and 3 gives 1, while 0, 5 and 22 give 2, since the whole value
            /// is checked rather than its last digit.
            /// </summary>
            public override int GetPluralIndex(double n)
            {
                // (n==1) ? 0 : (n>=2 && n<=4) ? 1 : 2;
                return (n == 1) ? 0 : (n >= 2 && n <= 4) ? 1 : 2;
            }
        }

        public class PolishPlural : CulturePlurals
        {
            public PolishPlural() : base(new CultureInfo("pl-PL"))
            {
            }

            protected PolishPlural(CultureInfo cultureInfo) : base(cultureInfo)
            {
            }

            // polish plural indexes: , a, 1 item; , y, from 2 to 4 items; , ow, below 1 and from 5 to 9 items;
            public override int PluralsCount
            {
                get { return 3; }
            }

            /// <summary>
            /// Examples: 1 gives 0; 22 and 104 give 1; 12, 21 and 5 give 2. So, unlike the Russian
            /// rule, numbers ending in 1 other than 1 itself take the third form.
            /// </summary>
            public override int GetPluralIndex(double n)
            {
                //  (n==1 ? 0 : n%10>=2 && n%10<=4 && (n%100<10 || n%100>=20) ? 1 : 2);
                return (n == 1 ? 0 : (n % 10 >= 2) && (n % 10 <= 4) && (n % 100 < 10 || n % 100 >= 20) ? 1 : 2);
            }
        }

        public class DanishPlural : CulturePlurals
        {
            public DanishPlural() : base(new CultureInfo("da-DK"))
            {
            }

            protected DanishPlural(CultureInfo cultureInfo) : base(cultureInfo)
            {
            }

            // danish plural indexes: , og, 1 item; , e, other items;
            public override int PluralsCount
            {
                get { return 2; }
            }

            public override int GetPluralIndex(double n)
            {
                // (n!=1? 1 : 0);
                return (n == 1 ? 0 : 1);
            }
        }

        /// <summary>
        /// Keyed by CultureInfo, whose equality compares culture names. A lookup therefore matches
        /// only the exact specific culture registered; a neutral culture such as "ru" finds no
        /// entry.
        /// </summary>
        private static readonly Dictionary<CultureInfo, CulturePlurals> _culturePlurals = new Dictionary<CultureInfo, CulturePlurals>();
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each registered rule must use a distinct
        /// culture or type initialization fails.
        /// </summary>
        static NumeralsFormatter()
        {
            CulturePlurals culturePlural = new RussianPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new EnglishPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new GermanPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new ItalianPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new FrenchPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new SpanishPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new PortuguesePlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new BrasilianPortuguesePlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new SwedishPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new DutchPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new CzeckPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new DanishPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);

            culturePlural = new PolishPlural();
            _culturePlurals.Add(culturePlural.Culture, culturePlural);
        }

        private CultureInfo _cultureInfo;
        private Regex _argsRegex = new Regex(@"\((?<args>[^)]+)\)+", RegexOptions.Compiled);

        /// <summary>
        /// Takes its culture from ApplicationController.Instance.Facade.UiCulture at construction;
        /// SetCulture can replace it later.
        /// </summary>
        public NumeralsFormatter() : this(ApplicationController.Instance.Facade.UiCulture)
        {
        }

        public NumeralsFormatter(CultureInfo cultureInfo)
        {
            this.SetCulture(cultureInfo);
        }

        public void SetCulture(CultureInfo cultureInfo)
        {
            this._cultureInfo = cultureInfo;
        }

        /// <summary>
        /// Returning itself for ICustomFormatter makes String.Format route each placeholder to
        /// Format. Requests for number or date format info go to the current culture, so default
        /// formatting follows that culture.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            if (formatType != typeof(ICustomFormatter))
            {
                return this._cultureInfo.GetFormat(formatType);
            }

            return this;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format == null)
            {
                // The ordinary formatting to string of any object. The default implementation of all of them looks like return this.ToString();
                return ApplyDefaultFormat(format, arg, formatProvider);
            }

            return ApplyGeneralRule(format, arg, formatProvider);
        }

        protected string ApplyGeneralRule(string format, object arg, IFormatProvider formatProvider)
        {
            // A format without the "W|" prefix is applied to the argument in the ordinary way.
            if (!format.StartsWith("W|"))
            {
                return ApplyDefaultFormat(format, arg, formatProvider);
            }

            // Splitting on the prefix and dropping empty entries leaves one piece for a
            // well-formed format. A second "W|" later in the string yields two pieces, and the
            // format text is returned as is.
            var matches = format.Split(new string[] { "W|" }, StringSplitOptions.RemoveEmptyEntries);
            if (matches.Length != 1)
            {
                return format;
            }

            var phrase = matches[0];
            // A null argument converts to 0; one that cannot be converted throws.
            double number = Convert.ToDouble(arg);

            CulturePlurals culturePlural;
            _culturePlurals.TryGetValue(this._cultureInfo, out culturePlural);

            // Cultures with no registered rule, including neutral ones, fall back to the English
            // one/other rule.
            if (culturePlural == null)
            {
                culturePlural = new EnglishPlural();
            }

            int currentPluralIndex = culturePlural.GetPluralIndex(number);

            // Example with en-US and the format "W|%v% (file,files)": for 3 the rule gives index
            // 1, the group becomes "files", and the result is "3 files"; for 1 it is "1 file". A
            // group whose comma count does not match PluralsCount is replaced with an empty
            // string. The forms are not trimmed, so "(file, files)" would yield " files" with the
            // space.
            string result = this._argsRegex.Replace(phrase, match =>
            {
                string outputString = "";
                if (match.Groups["args"] != null)
                {
                    string arguments = match.Groups["args"].Value;
                    string[] splittedArgs = arguments.Split(',');
                    if (splittedArgs.Length == culturePlural.PluralsCount)
                    {
                        outputString = splittedArgs[currentPluralIndex];
                    }
                }

                return match.Result(outputString);
            });

            // The number is written with ToString() and no provider, so it uses the thread's
            // current culture rather than this formatter's culture.
            return result.Replace("%v%", number.ToString());
        }

        protected string ApplyOverridenRule(string format, object arg, IFormatProvider formatProvider)
        {
            return format;
        }

        protected string ApplyDefaultFormat(string format, object arg, IFormatProvider formatProvider)
        {
            IFormattable formattable = arg as IFormattable;
            // When reached through String.Format, formatProvider is this formatter, so an
            // IFormattable argument receives the number and date formats of the formatter's
            // culture.
            return (formattable == null) ? arg.ToString() : formattable.ToString(format, formatProvider);
        }
    }
}
