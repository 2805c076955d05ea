/*
 * Splits search strings that start with "Any: " into space-separated terms, which accumulate in
 * Queries because the list is never cleared.
 */
using System.Collections.Generic;

namespace Evernote.UI.Controllers
{
    public class SearchStringParser
    {
        private const string Any = "Any: ";

        private readonly List<string> _parsedQueries;

        public List<string> Queries
        {
            get { return _parsedQueries; }
        }

        public SearchStringParser()
        {
            _parsedQueries = new List<string>();
        }

        /// <summary>
        /// Example: "Any: cat dog" adds "cat" and "dog"; input without the prefix adds nothing.
        /// </summary>
        public void Parse(string inputQuery)
        {
            if (inputQuery.StartsWith(Any))
            {
                inputQuery = inputQuery.Substring(Any.Length);
                _parsedQueries.AddRange(inputQuery.Split(' '));
            }
        }
    }
}
