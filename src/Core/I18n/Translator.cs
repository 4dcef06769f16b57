/*
 * Loads UI text from CSV files kept in per-language folders and looks keys up in them. Init must
 * run after LanguagePath is set. It scans the subfolders, reads each language.xml, registers the
 * TextLang and VoiceLang list settings, resolves the chosen names to folders and loads the main
 * and fallback dictionaries. Each dictionary maps a CSV file path to that file's key/text pairs.
 * Lookups try the main files, then the fallback files (single-argument Translate only), then
 * registered providers. A TextLang change reloads both dictionaries and raises OnLanguageChanged;
 * a VoiceLang change only moves GetVoicePath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using LumenWorks.Framework.IO.Csv;

using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Utils;

namespace GalsaNia.BW.Game.Core.I18n {
    public class Translator {
        public Translator(ResourceManager resources, SettingsManager settings)
        {
            _resources = resources;
            _settings = settings;
            _dict = new Dictionary<string, Dictionary<string, string>>();
            _fallbackDict = new Dictionary<string, Dictionary<string, string>>();
            _languages = new Dictionary<string, LanguageEntry>();
            _languageNames = new List<string>();
            _translationProviders = new List<ITranslationProvider>();
        }

        /// <summary>
        /// Picks as default the language whose systemlanguage equals uiLanguage, or "English" if
        /// none does; if several match, the last folder scanned wins. A duplicate name attribute
        /// makes _languages.Add throw.
        /// </summary>
        public void Init(string uiLanguage)
        {
            string firstLangName = "English";
            foreach (string lang in Directory.GetDirectories(LanguagePath))
            {
                string folderName = Path.GetFileName(lang);
                string filename = Path.Combine(LanguagePath, folderName);
                if (Directory.Exists(filename))
                {
                    // GetFileAsSerializer returns null when the root element isn't language, and
                    // GetAttribute on the next line then throws.
                    var xml = _resources.GetFileAsSerializer(filename+"/language.xml","language") as XmlHelper;
                    var name = xml.GetAttribute<string>("name", "Invalid language name");
                    var folder = xml.GetAttribute<string>("folder", "Invalid folder");
                    var fallback = xml.GetAttribute<string>("fallback", "Invalid fallback");
                    // A missing attribute yields null, which matches only a null uiLanguage.
                    var systemlanguage = xml.GetAttribute("systemlanguage", (string)null);

                    if (systemlanguage == uiLanguage)
                    {
                        firstLangName = name;
                    }

                    var entry = new LanguageEntry()
                    {
                        Name = name,
                        Folder = folder,
                        Fallback = fallback
                    };

                    _languages.Add(entry.Name, entry);
                    _languageNames.Add(entry.Name);
                }
            }


            // Both settings list the same display names and share the same default.
            ListSetting textList = _settings.InitList("TextLang", "Game", _languageNames, firstLangName);
            ListSetting voiceList = _settings.InitList("VoiceLang", "Game", _languageNames, firstLangName);
            
            textList.Changed += TextLangChanged;
            voiceList.Changed += VoiceLangChanged;

            // have to read our default value, otherwise it plays back the first value in the list
            LanguageEntry entry1;
            // Settings hold display names, mapped here to folders. An unknown stored name sets the
            // text folder to "en" and leaves _fallbackLoc at its previous value, "en" on first
            // run.
            try
            {
                entry1 = _languages[_settings.GetList("TextLang").Value];
                _mainLoc = entry1.Folder;
                _fallbackLoc = entry1.Fallback;
            }
            catch (KeyNotFoundException)
            {
                _mainLoc = "en"; // don't break!
            }
            
            LanguageEntry entry2;
            try
            {
                entry2 = _languages[_settings.GetList("VoiceLang").Value];
                _mainLocVoices = entry2.Folder;
            }
            catch (KeyNotFoundException)
            {
                _mainLocVoices = "en"; // don't break!
            }
            
            LoadLanguage();
            LoadFallbackLanguage();
        }

        public void RegisterTranslationProvider(ITranslationProvider provider)
        {
            _translationProviders.Add(provider);
        }

        public event EventHandler<EventArgs> OnLanguageChanged;
        public string LanguagePath { get; set; }
        public string Localization { get { return _mainLoc; } }
        public string VoiceLocalization { get { return _mainLocVoices; } }

        /// <summary>
        /// These folder names are used until a settings lookup replaces them.
        /// </summary>
        private string _mainLoc = "en";
        private string _mainLocVoices = "en";
        private string _fallbackLoc = "en";

      

        /// <summary>
        /// Reads the setting rather than e. Both dictionaries are reloaded before the event fires,
        /// so handlers already see the new texts.
        /// </summary>
        private void TextLangChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                LanguageEntry entry = _languages[_settings.GetList("TextLang").Value];
                _mainLoc = entry.Folder;
                _fallbackLoc = entry.Fallback;
            }
            catch (KeyNotFoundException)
            {
                _mainLoc = "en"; // don't break!
            }
            LoadFallbackLanguage();
            LoadLanguage();
            if (OnLanguageChanged != null)
                OnLanguageChanged(this, new EventArgs());

        }

        /// <summary>
        /// Changes only the voice folder: no reload and no OnLanguageChanged.
        /// </summary>
        private void VoiceLangChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                LanguageEntry entry = _languages[_settings.GetList("VoiceLang").Value];
                _mainLocVoices = entry.Folder;
            }
            catch (KeyNotFoundException)
            {
                _mainLocVoices = "en"; // don't break!
            }
        }

        public string GetVoicePath()
        {
            string voiceDir = Path.Combine(LanguagePath, _mainLocVoices);
            return voiceDir;
        }
        /// <summary>
        /// If the folder doesn't exist, the previous _dict stays in place. Otherwise it is replaced
        /// as a whole, so keys from the old language don't linger.
        /// </summary>
        public void LoadLanguage()
        {
            string directory = Path.Combine(LanguagePath, _mainLoc);

            if (Directory.Exists(directory))
            {
                _dict = new Dictionary<string, Dictionary<string, string>>();
                foreach (string filename in Directory.GetFiles(directory, "*.csv"))
                {
                    loadLanguageFile(filename, _dict);
                }
            }
        }

        public void LoadFallbackLanguage()
        {
            string directory = Path.Combine(LanguagePath, _fallbackLoc);
            if (Directory.Exists(directory))
            {
                _fallbackDict = new Dictionary<string, Dictionary<string, string>>();
                foreach (string filename in Directory.GetFiles(directory, "*.csv"))
                {
                    loadLanguageFile(filename, _fallbackDict);
                }
            }
        }

        /// <summary>
        /// The reader treats the first row as data, not headers. Column 0 is the key and column 1
        /// the text; the first occurrence of a key wins and later ones are only logged. Results are
        /// stored under the full file path, and reloading a file overwrites its entry.
        /// </summary>
        private void loadLanguageFile(string filename, Dictionary<string, Dictionary<string, string>> target)
        {
            if (File.Exists(filename))
            {
                Dictionary<string, string> subDict = new Dictionary<string, string>();

                using (CsvReader r = new CsvReader(new StreamReader(filename), false))
                {
                    int csvFieldCount = r.FieldCount;
                    while (r.ReadNextRecord())
                    {
                        if (subDict.ContainsKey(r[0]))
                        {
                            Logger.Log("Key " + r[0] + " already registered in " + filename, LogLevel.Warning);
                        }
                        else
                        {
                            subDict.Add(r[0], r[1]);
                        }
                    }
                }
                target[filename] = subDict;
            }
        }

        /// <summary>
        /// Replaces each $name$ marker using the pairs in order. For example, text "$count$ units"
        /// with ("count","5") becomes "5 units". A missing key yields the key itself, and its
        /// markers are still replaced.
        /// </summary>
        public string Translate(string key, params KeyValuePair<string, string>[] tokens)
        {
            string result = Translate(key);
            foreach (var pair in tokens)
            {
                result = result.Replace("$" + pair.Key + "$", pair.Value);
            }
            return result;
        }

        /// <summary>
        /// Skips the fallback dictionary, so a key present only there returns standard. Empty texts
        /// found in the main files are returned as they are.
        /// </summary>
        public string Translate(string key, string standard)
        {
            foreach (var subdict in _dict.Keys)
            {
                if (_dict[subdict].ContainsKey(key))
                {
                    return _dict[subdict][key];
                }
            }

            foreach (var provider in _translationProviders)
            {
                string entry = provider.Translate(key, _mainLoc, _fallbackLoc);
                if (entry != null)
                {
                    return entry;
                }
            }

            return standard;
        }

        /// <summary>
        /// Search order: main files, fallback files, providers, then the key itself. Every miss in
        /// the main files logs a fallback line, and an empty text is logged but still returned.
        /// </summary>
        public string Translate(string key)
        {
            foreach (var subdict in _dict.Keys)
            {
                if (_dict[subdict].ContainsKey(key))
                {
                    string result = _dict[subdict][key];
                    if (String.IsNullOrEmpty(result))
                    {
                        Logger.Log("Key is empty! " + key, LogLevel.Log);
                    }
                    return result;
                }
            }

            Logger.Log("translating from fallback "+_fallbackLoc, LogLevel.Log);
            foreach (var subdict in _fallbackDict.Keys)
            {
                if (_fallbackDict[subdict].ContainsKey(key))
                {
                    string result = _fallbackDict[subdict][key];
                    if (String.IsNullOrEmpty(result))
                    {
                        Logger.Log("Key is empty! " + key, LogLevel.Log);
                    }
                    return result;
                }
            }
            
            foreach (var provider in _translationProviders)
            {
                string entry = provider.Translate(key, _mainLoc, _fallbackLoc);
                if (entry != null)
                {
                    return entry;
                }
            }

            Logger.Log("key not found! " + key, LogLevel.Log);
            return key;
        }

        /// <summary>
        /// Cells are joined with the separator, none after the last. With ',' and "a", "b,c", ""
        /// the trace is a, then "b,c" quoted, then an empty cell, giving a,"b,c", with a trailing
        /// comma.
        /// </summary>
        public static string LineToCSVString(char separator, params string[] tokens)
        {
            var result = "";
            for (int x = tokens.Length, i = 0; i < x; i++)
            {
                result += CellToString(separator, tokens[i]);
                if (i != x - 1)
                {
                    result += separator;
                }
            }
            return result;
        }

        /// <summary>
        /// Quotes are doubled first, and the cell is then wrapped in quotes if it holds the
        /// separator or a quote: say "5" becomes "say ""5""". Null and empty both give "".
        /// </summary>
        private static string CellToString(char separator, string cell)
        {
            if (string.IsNullOrEmpty(cell))
            {
                return "";
            }
            if (cell.IndexOf('"') != -1)
            {
                cell = cell.Replace("\"", "\"\"");
            }
            if (cell.IndexOf(separator) != -1 || cell.IndexOf('"') != -1)
            {
                return '"' + cell + '"';
            }
            return cell;
        }

        /// <summary>
        /// Returns the live value collection of _languages, not a copy.
        /// </summary>
        public IEnumerable<LanguageEntry> AvailableLanguages
        {
            get
            {
                return _languages.Values;
            }
        }

        private ResourceManager _resources;
        /// <summary>
        /// Maps CSV file path to that file's key/text pairs; _fallbackDict has the same shape.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _dict;
        private Dictionary<string, Dictionary<string, string>> _fallbackDict;
        private SettingsManager _settings;

        private Dictionary<string, LanguageEntry> _languages;
        private List<string> _languageNames;

        private List<ITranslationProvider> _translationProviders;

    }
}
