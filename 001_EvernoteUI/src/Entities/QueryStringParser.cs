/*
 * Splits a raw search string into QueryToken objects and turns tokens back into trimmed plain
 * terms; QueryToAttributeString is a separate string-to-string lookup table.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Evernote.UI.Entities
{
    public class QueryStringParser
    {
	    /// <summary>
	    /// A token is a run of pieces with no gap, each either characters that are neither Unicode
	    /// space separators nor double quotes, or a quoted span that ends at a quote not preceded
	    /// by a backslash; tag:"my tag" foo yields tag:"my tag" and foo.
	    /// </summary>
	    private const string _tokenizerRegex = "([^\\p{Zs}\"]+|(\".*?[^\\\\]\"))+";
        private static readonly Regex _regex = new Regex(_tokenizerRegex);
	    
        /// <summary>
        /// Null or empty input gives an empty list; QueryTokens.Add drops repeated text, and a
        /// second notebook: or any: replaces the first.
        /// </summary>
        public static QueryTokens ParseQuery(string searchString) {
            QueryTokens qTokens = new QueryTokens();
            if(!string.IsNullOrEmpty(searchString)) {
                MatchCollection matchesList = _regex.Matches(searchString);
                foreach(Match match in matchesList) {
                    QueryToken qToken = QueryToken.CreateTokenFormRawString(match.Value);
                    qTokens.Add(qToken);
                }
            }
            return qTokens;
        }

        /// <summary>
        /// Null in, null out. Each token is marked FromSearchField, and its Term, which has no
        /// operator or leading -, is trimmed of commas, dots, slashes and plus signs.
        /// </summary>
        public static string[] GetNormalizedTokensStrings(QueryTokens tokens) {
            if(tokens == null) {
                return null;
            }
            List<string> tokensStrings = new List<string>();
            foreach(QueryToken token in tokens.Tokens) {
                token.FromSearchField = true;
                string term = token.Term;
                tokensStrings.Add(term.Trim(new char[] { ',', '.', '/', '+' }));
            }
            return tokensStrings.ToArray();
        }
    }

    public class QueryToAttributeString
    {

        private Hashtable _table;

        public QueryToAttributeString()
        {
            _table = new Hashtable();
        }

        public void Clear()
        {
            _table.Clear();
        }
        /// <summary>
        /// Hashtable.Add throws on a duplicate key, and GetAttributeString returns null for an
        /// unknown one.
        /// </summary>
        public void AddStringForQuery(string query, string str)
        {
            _table.Add(query, str);
        }

        public string GetAttributeString(string query)
        {
            return (string)_table[query];
        }
    }
}
