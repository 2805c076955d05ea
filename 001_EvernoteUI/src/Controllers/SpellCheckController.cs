using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Evernote.Common.Logging;
using Evernote.UI.Entities;
using NHunspell;

namespace Evernote.UI.Controllers
{
    using Common.Constants;

    /// <summary>
    /// The dictionary item used in the spell controller which contains the name of the culture and 
    /// whether it is active or not.
    /// </summary>
    public class ActiveDictionary
    {
        /// <summary>
        /// Sibling list used to spot cultures that share a parent language; empty or null means no
        /// such check.
        /// </summary>
        private List<ActiveDictionary> _parentList;

        public ActiveDictionary()
        {
        }

        public ActiveDictionary(List<ActiveDictionary> parentList)
        {
            this._parentList = parentList;
        }

        public bool IsActive { get; set; }

        public CultureInfo Culture { get; set; }

        public string DisplayName
        {
            get
            {
                string displayname = "";

                if (this.Culture == null)
                {
                    return null;
                }

                if (this.Culture.Parent != null && !this.Culture.Parent.Equals(CultureInfo.InvariantCulture))
                {
                    // Special cases to check for:
                    // 1) English. English appears too many times so we display the actual native name instead e.g.: English (US)
                    // 2) More than one language with the same Parent language. e.g.: if fr and fr-FR are both active, we
                    // display French and French (France) instead of just French for both

                    if ((this._parentList != null
                            && this._parentList.Count(f => f.Culture.Parent != null && f.Culture.Parent.ToString() == this.Culture.Parent.ToString()) > 1)
                            || this.Culture.Parent.ToString() == "en")
                    {
                        displayname = this.Culture.NativeName;
                    }
                    else
                    {
                        displayname = this.Culture.Parent.NativeName;
                    }
                }

                // Covers a neutral culture, whose parent is the invariant culture.
                if (string.IsNullOrEmpty(displayname))
                {
                    displayname = this.Culture.NativeName;
                }

                if (displayname.Length > 0)
                {
                    // Some native names begin in lower case, for example "français"; capitalise
                    // the first letter only.
                    if (char.IsLower(displayname[0]))
                    {
                        char[] cs = displayname.ToCharArray();
                        cs[0] = char.ToUpper(cs[0]);
                        displayname = new string(cs);
                    }
                }

                return displayname;
            }
        }

        /// <summary>
        /// Used for comparing
        /// </summary>
        public string Name
        {
            get
            {
                // Throws when Culture is null.
                return this.Culture.Name;
            }
        }
    }

    /// <summary>
    /// The main spell checking controller. This is a singleton.
    /// </summary>
    public class SpellCheckController
    {
        private const int MaxSuggestions = 15;

        private static readonly object _syncInstance = new object();

        private static object _sync = new object();

        /// <summary>
        /// The instance reference
        /// </summary>
        protected static SpellCheckController _instance;

        /// <summary>
        /// The dictionaries
        /// </summary>
        private readonly Dictionary<string, Hunspell> _spellcheckers = new Dictionary<string, Hunspell>();

        private static readonly string DictionaryFolder = Path.Combine(ApplicationConstants.ApplicationDirectory, "Dic");

        private HashSet<string> _userDictionary;

        private bool _userDictionaryInitialized;

        /// <summary>
        /// Indicated whether the spellcheck controller requires reinitialization
        /// </summary>
        private static bool _requiresInitialization = true;

        /// <summary>
        /// Spell controller singleton
        /// </summary>
        public static SpellCheckController Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncInstance)
                    {
                        if (_instance == null)
                        {
                            _instance = new SpellCheckController();
                        }
                    }
                }

                // Rebuilding after SetActiveDictionaries raises the flag happens on the next
                // Instance access, under the same lock as creation.
                if (_requiresInitialization)
                {
                    lock (_syncInstance)
                    {
                        if (_requiresInitialization)
                        {
                            _instance.InitDictionaries();
                            _requiresInitialization = false;
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns a list of all dictionaries available.
        /// </summary>
        /// <returns>List of Dictionary objects</returns>
        public static List<ActiveDictionary> GetAvailableDictionaries()
        {
            // Null means there is no dictionary folder, which is different from an empty list.
            if (!Directory.Exists(DictionaryFolder))
            {
                return null;
            }

            string[] predefDictionaries = Directory.GetFiles(DictionaryFolder, "*.dic", SearchOption.TopDirectoryOnly);

            List<ActiveDictionary> alldics = new List<ActiveDictionary>();

            // get activated dictionaries from settings
            HashSet<string> activeDics = GetPredefinedDictionaries();

            bool predefsExist = activeDics.Count > 0;

            foreach (var predef in predefDictionaries)
            {
                // A file name such as "en-US.dic" gives the culture name "en-US"; names that are
                // not cultures are logged and skipped.
                var lang = Path.GetFileNameWithoutExtension(predef);

                try
                {
                    // Each entry shares the list it is about to join, so DisplayName can compare
                    // it with its siblings.
                    var dic = new ActiveDictionary(alldics)
                    {
                        Culture = CultureInfo.GetCultureInfo(lang)
                    };

                    if ((predefsExist && activeDics.Contains(lang))
                        || (!predefsExist && string.Equals(lang, ApplicationContext.CurrentLanguage, StringComparison.OrdinalIgnoreCase)))
                    {
                        // if predefined dictionaries are set, select only those as active, otherwise preselect the current client language
                        // (its code may be written in lower case, as the built-in "en-us" is)
                        dic.IsActive = true;
                    }

                    alldics.Add(dic);
                }
                catch (ArgumentException)
                {
                    Logger.Instance.Error(string.Format("Culture '{0}' is not supported.", lang));
                }
            }

            return alldics;
        }

        public static ActiveDictionary GetDefaultActiveDictionary()
        {
            return new ActiveDictionary()
            {
                Culture = ApplicationController.Instance.Facade.UiCulture,
                IsActive = true
            };
        }

        /// <summary>
        /// Set which dictionaries should be active
        /// </summary>
        /// <param name="dictionaries"></param>
        public static void SetActiveDictionaries(List<ActiveDictionary> dictionaries)
        {
            try
            {
                if (dictionaries == null)
                {
                    ApplicationContext.SpellDictionaries = null;
                    return;
                }

                // Saved as a ';'-joined list of culture names, such as "en-US;fr-FR"; no active
                // entries clears the setting.
                var onlyActive = (from d in dictionaries where d.IsActive select d.Culture.Name).ToArray();

                if (onlyActive == null || onlyActive.Length == 0)
                {
                    ApplicationContext.SpellDictionaries = null;
                    return;
                }

                ApplicationContext.SpellDictionaries = string.Join(";", onlyActive);
            }
            finally
            {
                // Set even when saving throws, so the next Instance access reloads the checkers.
                lock (_syncInstance)
                {
                    _requiresInitialization = true;
                }
            }
        }

        /// <summary>
        /// Is predefined set of dictionaries used?
        /// </summary>
        /// <returns>If false, autodetect language from content</returns>
        public static bool UsePredefinedDictionaries()
        {
            return !string.IsNullOrEmpty(ApplicationContext.SpellDictionaries);
        }

        /// <summary>
        /// Retrieves the dictionaries which are set in settings
        /// </summary>
        /// <returns>the dictionaries, empty if none set</returns>
        public static HashSet<string> GetPredefinedDictionaries()
        {
            HashSet<string> predefinedDictionaries = new HashSet<string>();

            var predefs = ApplicationContext.SpellDictionaries;

            if (string.IsNullOrEmpty(predefs))
            {
                return predefinedDictionaries;
            }

            var alldic = predefs.Split(';');

            foreach (string langname in alldic)
            {
                try
                {
                    if (string.IsNullOrEmpty(langname))
                    {
                        continue;
                    }

                    // this is to check whether the given language is supported 
                    string toCompare = langname.Trim();
                    // Throws ArgumentException for unknown cultures, which keeps them out of the
                    // returned set.
                    CultureInfo.GetCultureInfo(toCompare);

                    predefinedDictionaries.Add(toCompare);
                }
                catch (ArgumentException)
                {
                    Logger.Instance.Error(string.Format("Culture '{0}' is not supported.", langname));
                }
            }

            return predefinedDictionaries;
        }

        /// <summary>
        /// Whether spell checking as you type is enabled
        /// </summary>
        public static bool EnableCheckSpellingAsYouType
        {
            get
            {
                return ApplicationContext.EnableCheckSpellingAsYouType;
            }

            set
            {
                ApplicationContext.EnableCheckSpellingAsYouType = value;
            }
        }

        /// <summary>
        /// Create a new instance
        /// </summary>
        protected SpellCheckController()
        {
        }

        /// <summary>
        /// Initialize the dictionaries
        /// </summary>
        protected void InitDictionaries()
        {
            // Adds checkers for newly active languages and disposes those no longer active,
            // keeping loaded ones. Null (no folder) leaves current checkers untouched.
            List<ActiveDictionary> alldics = GetAvailableDictionaries();

            if (alldics != null)
            {
                HashSet<string> predefined = new HashSet<string>((from d in alldics where d.IsActive select d.Culture.Name).ToArray());

                if (predefined.Count == 0)
                {
                    // Entries are dropped without Dispose here, unlike the removal path below.
                    this._spellcheckers.Clear();
                }
                else
                {
                    var removeableCheckers = this._spellcheckers.Keys.Except(predefined).ToArray();

                    if (removeableCheckers != null && removeableCheckers.Length > 0)
                    {
                        foreach (var lang in removeableCheckers)
                        {
                            this._spellcheckers[lang].Dispose();
                            this._spellcheckers.Remove(lang);
                        }
                    }

                    foreach (var lang in predefined)
                    {
                        if (!this._spellcheckers.ContainsKey(lang))
                        {
                            Hunspell spell = this.GetSpellChecker(lang);

                            if (spell != null)
                            {
                                // Languages whose .dic or .aff file is missing get no checker and
                                // are simply left out of checking.
                                this._spellcheckers.Add(lang, spell);
                            }
                        }
                    }
                }
            }

            // load user dictionary
            if (!this._userDictionaryInitialized)
            {
                this._userDictionary = new HashSet<string>();
                this.LoadUserDictionary();
                this._userDictionaryInitialized = true;
            }
        }

        private void LoadUserDictionary()
        {
            try
            {
                string userDictPath = GetUserDictionaryFilePath();

                if (File.Exists(userDictPath))
                {
                    // File is known to exist; OpenOrCreate with write access is broader than this
                    // read needs.
                    using (FileStream fs = new FileStream(userDictPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                        {
                            while (sr.Peek() >= 0)
                            {
                                var str = sr.ReadLine().Trim();

                                if (str.Length > 0)
                                {
                                    this._userDictionary.Add(str);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        private void SaveUserDictionary()
        {
            try
            {
                string currentUserDictionaryPath = GetUserDictionaryFilePath();

                // Rewrites the whole file from the in-memory set, so every word is saved again, in
                // set order.
                using (FileStream fs = new FileStream(currentUserDictionaryPath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.NewLine = Environment.NewLine;

                        foreach (string udi in this._userDictionary)
                        {
                            sw.WriteLine(udi);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }
        }

        public void Add(string word)
        {
            // Only saves when the set actually changed; duplicates and missing words cause no
            // write.
            if (this._userDictionary.Add(word))
            {
                this.SaveUserDictionary();
            }
        }

        public void Remove(string word)
        {
            if (this._userDictionary.Remove(word))
            {
                this.SaveUserDictionary();
            }
        }

        private static string GetUserDictionaryFilePath()
        {
            var parentDir = ApplicationContext.UserDictionaryPath;

            try 
            { 
                // A failure to create the folder is only logged; the path is still returned and
                // the later file access fails and is logged.
                if (!Directory.Exists(parentDir)) 
                { 
                    Directory.CreateDirectory(parentDir); 
                }
            }
            catch (Exception exc)
            {
                Logger.Instance.Error(exc);
            }

            return Path.Combine(parentDir, "user.dic");
        }

        /// <summary>
        /// Create a new spell checker based on the passed language paramater
        /// </summary>
        /// <param name="lang">The language to create spell checker for</param>
        private Hunspell GetSpellChecker(string lang)
        {
            Hunspell spell;

            if (LoadDictionary(lang, out spell))
            {
                return spell;
            }

            return null;
        }

        /// <summary>
        /// Load the dictionary
        /// </summary>
        /// <param name="lang">The dictionary language</param>
        /// <param name="spelling">The spell checker used</param>
        /// <returns>True if the dictionary loads correctly</returns>
        protected bool LoadDictionary(string lang, out Hunspell spelling)
        {
            // Creation of Hunspell objects is serialised through one static lock shared by all
            // callers.
            lock (_sync)
            {
                spelling = null;

                try
                {
                    string dic_pathfilename = Path.Combine(DictionaryFolder, lang + ".dic");

                    if (!File.Exists(dic_pathfilename))
                    {
                        Logger.Instance.Error("Dictonary file: '" + dic_pathfilename + "' doesn't exist.");
                        return false;
                    }

                    string aff_pathfilename = Path.Combine(DictionaryFolder, lang + ".aff");

                    if (!File.Exists(aff_pathfilename))
                    {
                        Logger.Instance.Error("Dictonary file: '" + aff_pathfilename + "' doesn't exist.");
                        return false;
                    }

                    spelling = new Hunspell(aff_pathfilename, dic_pathfilename);

                    return true;
                }
                catch (Exception exc)
                {
                    Logger.Instance.Error(exc);
                    return false;
                }
            }
        }

        /// <summary>
        /// Spell check across languages
        /// </summary>
        /// <param name="word">The text to check</param>
        /// <returns>Is correct</returns>
        public bool CrossLanguageSpellCheck(string word)
        {
            // if there is nothing to check, then return true
            if (word == null)
            {
                return true;
            }

            // Check against user dictionary words
            if (this._userDictionary.Contains(word.Trim()))
            {
                return true;                
            }

            // Words with any digit, such as "v2", are always treated as correct.
            if (ContainsDigit(word))
            {
                return true;
            }

            // Runs the Spell function for each language
            foreach (Hunspell s in this._spellcheckers.Values)
            {
                if (s.Spell(word))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ContainsDigit(string word)
        {
            foreach (char c in word)
            {
                if (char.IsDigit(c))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Suggests a correctly spelled word based on the given word across languages.
        /// </summary>
        /// <param name="word">The word to check</param>
        /// <returns>List of suggested words</returns>
        public List<string> CrossLanguageSuggest(string word)
        {
            // Words in the user dictionary get no suggestions
            if (this._userDictionary.Contains(word))
            {
                return null;
            }
            
            if (ContainsDigit(word))
            {
                return null;
            }

            // Foreach spell checker we get our suggestions and add them to a list
            List<string> spellSuggestions = new List<string>();
            foreach (Hunspell checker in this._spellcheckers.Values)
            {
                if (!checker.Spell(word))
                {
                    spellSuggestions.AddRange(checker.Suggest(word));
                }
                else
                {
                    // Null means the word is correct in some language, so suggestions from earlier
                    // languages are dropped.
                    return null;
                }
            }

            // Return the full list here(for Spell check as you go functionality)
            var sugs = spellSuggestions.Take(MaxSuggestions).ToList();

            return sugs;
        }
    }
}
