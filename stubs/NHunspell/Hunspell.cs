// Replacement for NHunspell's Hunspell class (NHunspell is not served), with only the members the
// note client calls. The spelling work is done by the WeCantSpell.Hunspell package, which reads the
// same Hunspell .aff/.dic files.
using System;
using System.Collections.Generic;
using System.Linq;
using WeCantSpell.Hunspell;

namespace NHunspell
{
    /// <summary>
    /// A spell checker for one language, loaded from a Hunspell affix file and dictionary file.
    /// </summary>
    public class Hunspell : IDisposable
    {
        private WordList _wordList;

        public Hunspell(string affFile, string dictFile)
        {
            _wordList = WordList.CreateFromFiles(dictFile, affFile);
        }

        /// <summary>
        /// True when the word is spelled correctly.
        /// </summary>
        public bool Spell(string word)
        {
            return WordList.Check(word);
        }

        /// <summary>
        /// Suggested corrections for a word, best first.
        /// </summary>
        public List<string> Suggest(string word)
        {
            return WordList.Suggest(word).ToList();
        }

        public void Dispose()
        {
            _wordList = null;
        }

        private WordList WordList
        {
            get
            {
                if (_wordList == null)
                {
                    throw new ObjectDisposedException("Hunspell");
                }

                return _wordList;
            }
        }
    }
}
