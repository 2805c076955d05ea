/*
 * Parses one search token such as -tag:"my tag" into a negation flag, an operator, a term and
 * derived flags (quoted, prefix match, valid); QueryTokens keeps an ordered list of such tokens.
 * Every construction, and every change through the tokenString or Term setters, runs
 * InitQueryTokenFromString. That method calls FindOperatorAndTerm and then sets the quote and
 * wildcard flags from the term. The has... properties compare the parsed operator, colon included,
 * with the constants, and QueryDefinition uses them to pick tokens out. QueryTokens.Add allows one
 * token per only-once operator and no two tokens with the same text.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace Evernote.UI.Entities
{
    public class QueryToken {
        const string _operatorRegexString = "^[A-Za-z][A-Za-z0-9]*:";
        /// <summary>
        /// Built on first construction and shared by every token.
        /// </summary>
        private static Regex _operatorRegex;
        // Operators
        private const string TagOperator =         "tag:";
        private const string AnyOperator =         "any:";
        private const string NotebookOperator =    "notebook:";
        private const string InTitleOperator =     "intitle:";
        private const string CreatedOperator =     "created:";
        private const string UpdatedOperator =     "updated:";
        private const string DueOperator =         "due:";
        private const string ResourceOperator =    "resource:";
        private const string ContentDateOperator = "contentDate:";
        private const string LatitudeOperator =   "latitude:";
        private const string LongitudeOperator =  "longitude:";
        private const string AltitudeOperator =   "altitude:";
        private const string AuthorOperator =     "author:";
        private const string SourceOperator =     "source:";
        private const string ToDoOperator =        "todo:";
        private const string EncryptionOperator = "encryption:";
        private const string RecoTypeOperator = "recoType:";
        private const string FilenameOperator = "filename:";
        private const string AttachmentOperator =
            "attachment:";

        public const string WildcardOperator = "*";
        public const string NegationOperator = "-";
        public const string SpaceOperator = " ";
        public const string QuoteOperator = "\"";
        public const string AmpersandOperator = "&";

        /// <summary>
        /// A token whose operator is not in this list is not Valid.
        /// </summary>
        static readonly string[] _validOperators = new string[] {
            TagOperator,
            AnyOperator,
            NotebookOperator,
            InTitleOperator,
            CreatedOperator,
            UpdatedOperator,
            DueOperator,
            ResourceOperator,
            ContentDateOperator,
            LatitudeOperator,
            LongitudeOperator,
            AltitudeOperator,
            AuthorOperator,
            SourceOperator,
            ToDoOperator,
            EncryptionOperator,
            RecoTypeOperator,
            FilenameOperator,
            AttachmentOperator
        };

        /// <summary>
        /// notebook: and any: may not be negated, and QueryTokens.Add keeps at most one token for
        /// each of them.
        /// </summary>
        static readonly string[] _nonNegatableOperators = new string[] {
            NotebookOperator,
            AnyOperator
        };

        static readonly string[] _onlyOnceOperators = new string[] {
            NotebookOperator,
            AnyOperator
        };

        /// <summary>
        /// Wraps str in double quotes when it contains *, -, a space, a double quote or &amp;, so
        /// my-tag becomes "my-tag"; quotes inside are not escaped here, which the Create factories
        /// do first.
        /// </summary>
        public static void QuoteString( ref string str ) {
            if( str.Contains( WildcardOperator ) || str.Contains( NegationOperator ) ||
                str.Contains( SpaceOperator ) || str.Contains( QuoteOperator ) 
                || str.Contains( AmpersandOperator ) ) {
                str = str.Insert( 0, QuoteOperator );
                str = str + QuoteOperator;
            }
        }

        /// <summary>
        /// Inner quotes are escaped with a backslash before quoting so the tokenizer's quoted-span
        /// rule keeps the name in one token: a"b becomes notebook:"a\"b".
        /// </summary>
        public static QueryToken CreateNotebookToken(string name) {
            //*** Hack to escape quotes inside a search term
            if(name.Contains("\"")) {
                name = name.Replace("\"", "\\\"");
            }
            QuoteString( ref name );
            string term = NotebookOperator + name;
            return new QueryToken(term);
        }

        public static QueryToken CreateExactMatchTagToken(string name) {
            //*** Hack to escape quotes inside a search term
            if(name.Contains("\"")) {
                name = name.Replace("\"", "\\\"");
            }
            QuoteString( ref name );
            string termOperator = TagOperator + name;
            return new QueryToken(termOperator);
        }

        /// <summary>
        /// any: with an empty term, which FindOperatorAndTerm accepts; any: followed by text is
        /// invalid.
        /// </summary>
        public static QueryToken CreateTokenWithAnyOperator() {
            return new QueryToken(AnyOperator);
        }

        /// <summary>
        /// Parses the text exactly as given, so the caller must check Valid.
        /// </summary>
        public static QueryToken CreateTokenFormRawString( string searchTerm ) {
            return new QueryToken(searchTerm);
        }

        /// <summary>
        /// Starts true and parsing only ever sets it to false.
        /// </summary>
        bool _valid = true;
        QueryToken( string searchTerm ) {
            _tokenString = null;
            if(_operatorRegex == null) {
                _operatorRegex = new Regex(_operatorRegexString);
            }
            FromSearchField = false;
            InitQueryTokenFromString(searchTerm);
        }
        
        public bool FromSearchField { get; set; }
        
        string _tokenString;
        /// <summary>
        /// Reparses only when the text differs, rebuilding the operator, term and flags.
        /// </summary>
        public string tokenString {
            get {
                return _tokenString;
            }
            set {
                if( _tokenString != value ) {
                    InitQueryTokenFromString( value );
                }
            }
        }

        bool _negated;
        public bool Negated {
            get {
                return _negated;
            }
        }

        string _term;
        /// <summary>
        /// The term associated with the search operator, if any
        /// </summary>
        public string Term {
            get {
                return _term;
            }      
            // Rebuilds the full text from the current negation and operator plus the new value and
            // reparses, so on -tag:old setting Term to new gives -tag:new.
            set
            {
                string searchTerm = null;
                if (Negated) 
                    searchTerm = (NegationOperator);
                if (hasOperator())
                    searchTerm += (Operator);
                searchTerm += value;
                InitQueryTokenFromString(searchTerm);
            }
        }
        /// <summary>
        /// This property return the value of the Term property, but quotes are stipped from the beginning and end of the term. This is used to return the true value of string saved in a string as the quotes
        /// of not stored as part of the string is a tag.
        /// </summary>
        public string ClearTermValue {
            // Strips a leading and a trailing quote whether or not the term was flagged quoted,
            // then turns \" back into a quote. For "ab" (length 4) the first Remove leaves ab"
            // (length 3), and Remove(4-2, 1) drops the quote at index 2, giving ab.
            get {
                string cleanValue = _term;
                if( TermIsQuoted ) {
                    if( cleanValue.StartsWith( QuoteOperator ) || cleanValue.EndsWith( QuoteOperator ) ) {
                        if( cleanValue.StartsWith( QuoteOperator ) ) {
                            cleanValue = cleanValue.Remove(0,1);
                        }
                        // The Length > 1 guard covers a term that is a lone quote, which the first
                        // Remove has already emptied.
                        if( _term.Length > 1 && _term.EndsWith( QuoteOperator )) {
                            cleanValue = cleanValue.Remove( _term.Length -2, 1 );
                        }
                    }
                    return cleanValue.Replace( "\\\"", QuoteOperator );
                }
                cleanValue = _term;

                if( cleanValue.StartsWith( QuoteOperator ) || cleanValue.EndsWith( QuoteOperator ) ) {
                    if( cleanValue.StartsWith( QuoteOperator ) ) {
                        cleanValue = cleanValue.Remove(0,1);
                    }
                    if( _term.Length > 1 && _term.EndsWith( QuoteOperator ) ) {
                        cleanValue = cleanValue.Remove( _term.Length -2, 1 );
                    }
                }
                return cleanValue.Replace( "\\\"", QuoteOperator );;
            }
        }

        /// <summary>
        /// Unlike ClearTermValue, only a term flagged TermIsQuoted is unquoted and unescaped;
        /// otherwise the stored term comes back unchanged.
        /// </summary>
        public string TermWithoutStrippingQuotes {
            get {
                if( TermIsQuoted ) {
                    string cleanValue = _term;
                    if( cleanValue.StartsWith( QuoteOperator ) || cleanValue.EndsWith( QuoteOperator ) ) {
                        if( cleanValue.StartsWith( QuoteOperator ) ) {
                            cleanValue = cleanValue.Remove(0,1);
                        }
                        if( _term.Length > 1 && _term.EndsWith( QuoteOperator )) {
                            cleanValue = cleanValue.Remove( _term.Length -2, 1 );
                        }
                    }
                    return cleanValue.Replace( "\\\"", QuoteOperator );;
                } else {
                    return _term;
                }
            }
        }

        bool _termIsQuoted;
        /// <summary>
        /// Set in InitQueryTokenFromString from the term's first and last characters.
        /// </summary>
        public bool TermIsQuoted {
            get {
                return _termIsQuoted;
            }
        }

        bool _prefixMatch;
        /// <summary>
        /// True when the term ends in *, as in tag:proj*; such tag tokens are not exact-match.
        /// </summary>
        public bool IsPrefixMatch {
            get {
                return _prefixMatch;
            }
        }

        public string TermWithoutWildcard {
            get {
                // Trim removes every * from both ends, so proj* gives proj; terms without a
                // trailing * come back as stored.
                return IsPrefixMatch ? _term.Trim( new char[] { Convert.ToChar( WildcardOperator ) } ) : _term;
            }
        }

        string _operator;
        /// <summary>
        /// The operator associated with the search term, if any
        /// </summary>
        public string Operator {
            get {
                return _operator;
            }
        }

        public bool Valid {
            get {
                // A token without an operator depends only on _valid; one with an operator must
                // also use an operator listed in _validOperators.
                return _operator == null ? _valid : _valid && hasValidOperator;
            }
        }

        public bool hasValidOperator {
            get {
                return _operator == null ? false : _validOperators.Contains( _operator );
            }
        }

        public bool hasNonNegatableOperator {
            get {
                return _operator == null ? false : _nonNegatableOperators.Contains( _operator );
            }
        }

        public bool hasOnlyOnceOperator {
            get {
                return _operator == null ? false : _onlyOnceOperators.Contains( _operator );
            }
        }

        /// <summary>
        /// Ordinal comparison with the parsed operator including its colon; passing null matches
        /// tokens that have no operator.
        /// </summary>
        public bool hasOperator( String op ) {
            return op == _operator;
        }

        public bool hasOperator() {
            return _operator != null;
        }

        public bool hasNotebookOperator {
            get {
                return _operator == null ? false : _operator == NotebookOperator;
            }
        }

        public bool hasAnyOperator {
            get {
                return _operator == null ? false : _operator == AnyOperator;
            }
        }

        public bool hasTagOperator {
            get {
                return _operator == null ? false : _operator == QueryToken.TagOperator;
            }
        }

        public bool hasInTitleOperator {
            get {
                return _operator == null ? false : _operator == InTitleOperator;
            }
        }

        public bool hasResourceOperator {
            get {
                return _operator == null ? false : _operator == ResourceOperator;
            }
        }

        public bool hasAuthorOperator {
            get {
                return _operator == null ? false : _operator == AuthorOperator;
            }
        }

        public bool hasSourceOperator {
            get {
                return _operator == null ? false : _operator == SourceOperator;
            }
        }

        public bool hasCreatedOperator {
            get {
                return _operator == null ? false : _operator == CreatedOperator;
            }
        }

        public bool hasUpdatedOperator {
            get {
                return _operator == null ? false : _operator == UpdatedOperator;
            }
        }

        public bool hasDueOperator {
            get {
                return _operator == null ? false : _operator == DueOperator;
            }
        }

        public bool hasContentDateOperator {
            get {
                return _operator == null ? false : _operator == ContentDateOperator;
            }
        }

        public bool hasLatitudeOperator {
            get {
                return _operator == null ? false : _operator == LatitudeOperator;
            }
        }

        public bool hasLongitudeOperator {
            get {
                return _operator == null ? false : _operator == LongitudeOperator;
            }
        }                                                          

        public bool hasAltitudeOperator {
            get {
                return _operator == null ? false : _operator == AltitudeOperator;
            }
        }

        public bool hasToDoOperator {
            get {
                return _operator == null ? false : _operator == ToDoOperator;
            }
        }

        public bool hasEncryptionOperator {
            get {
                return _operator == null ? false : _operator == EncryptionOperator;
            }
        }

        public bool hasRecoTypeOperator {
            get {
                return _operator == null ? false : _operator == RecoTypeOperator;
            }
        }

        public bool hasFilenameOperator {
            get {
                return _operator == null ? false : _operator == FilenameOperator;
            }
        }
        
        public bool hasAttachmentOperator {
            get {
                return _operator == null ? false : _operator == AttachmentOperator;
            }
        }

        /// <summary>
        /// tag: that is neither negated nor ending in *; QueryDefinition treats these tokens as the
        /// selected tags.
        /// </summary>
        public bool hasExactMatchTagOperator {
            get {
                return hasTagOperator && !Negated && !IsPrefixMatch;
            }
        }

        /// <summary>
        /// Strips one leading - into the negation flag, then splits off an operator. With no
        /// operator the whole rest is the term, and an empty rest, as for a lone -, is invalid.
        /// </summary>
        void FindOperatorAndTerm(string searchTerm) {
            _negated = searchTerm.StartsWith( NegationOperator );
            string noNegationTerm = _negated ? searchTerm.Substring( 1 ) : searchTerm;
            
            // check for an operator
            MatchCollection results = _operatorRegex.Matches(noNegationTerm);
            if(results.Count == 0) {
                // No operator found
                _operator = null;
                _term = noNegationTerm;
                if(string.IsNullOrEmpty(_term)) {
                    _valid = false;
                }
                return;
            } else if(results.Count == 1) {
                // Operator found
                _operator = results[0].Value;
                _term = noNegationTerm.Substring(results[0].Index + results[0].Length);
                // Per-operator rules: -notebook:x and -any: are invalid, any: must have an empty
                // term, and every other operator except encryption: needs a term, so tag: alone is
                // invalid while encryption: alone is valid.
                if(hasNonNegatableOperator && Negated) {
                    _valid = false;
                }
                if(hasAnyOperator && !string.IsNullOrEmpty(Term)) {
                    _valid = false;
                }
                if(!hasAnyOperator && !hasEncryptionOperator && string.IsNullOrEmpty(Term)) {
                    _valid = false;
                    return;
                }
            } else {
                // More than one :?
                _valid = false;
            }
        }

        /// <summary>
        /// The term must be parsed before the quoted and prefix flags are set from it. A term
        /// counts as quoted only on a still-valid token whose term both starts and ends with a
        /// quote.
        /// </summary>
        void InitQueryTokenFromString(string searchTerm) {
            _tokenString = searchTerm;
            FindOperatorAndTerm(_tokenString);
            if( _valid && _term.StartsWith( QuoteOperator ) && _term.EndsWith( QuoteOperator ) ) {
                _termIsQuoted = true;
            }

            _prefixMatch = _term.EndsWith( "*" );     
        }
    }

    /// <summary>
    /// Ordered token list. Tokens hands out the live list, so code enumerating it must not call Add
    /// or Remove meanwhile; that is why QueryDefinition iterates snapshots when it removes.
    /// </summary>
    public class QueryTokens {
        private readonly List<QueryToken> _queryTokens;

        public QueryTokens() {
            _queryTokens = new List<QueryToken>();
        }

        public void Clear() {
            _queryTokens.Clear();
        }

        public void Remove(QueryToken token) {
            _queryTokens.Remove(token);
        }

        /// <summary>
        /// For notebook: or any:, first removes the first token with the same operator, so adding
        /// notebook:B over notebook:A replaces it; break leaves the foreach before it steps over
        /// the changed list. The token is then appended unless one with identical text is present.
        /// </summary>
        public void Add( QueryToken queryToken ) {
            if( queryToken.hasOnlyOnceOperator ) {
                foreach( QueryToken token in _queryTokens ) {
                    if( token.hasOperator( queryToken.Operator ) ) {
                        _queryTokens.Remove(token);
                        break;
                    }
                }
            }
            if(!Contains(queryToken)) {
                _queryTokens.Add(queryToken);
            }
        }

        /// <summary>
        /// Compares tokenString ordinally and case-sensitively, so tag:Foo and tag:foo both stay,
        /// while two separate objects for tag:foo count as the same.
        /// </summary>
        public bool Contains( QueryToken token ) {
            foreach( QueryToken t in _queryTokens ) {
                if(t.tokenString == token.tokenString) {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<QueryToken> Tokens {
            get {
                return _queryTokens;
            }
        }
    }

}
