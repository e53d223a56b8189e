// Stand-in for the maker's Ash_Lang2 library: the language table manager.
// A table is a text file "<path>\<prefix><languageid>.txt" (e.g. lang\MovieStudio-en-us.txt), UTF-8,
// one "key=text" entry per line; lines that are empty or start with '#' are skipped, "\n" in a text is a line break.
using System;
using System.Collections.Generic;
using System.IO;
using LangID2.Interop;

namespace Ash_Lang2
{
    public static class AshLangManager
    {
        private class Table
        {
            public string Path;
            public string Prefix;
            public string Name;
        }

        private static readonly List<Table> s_tables = new List<Table>();
        private static LanguageID s_currentLanguage;
        private static Dictionary<string, string> s_texts;

        public static LanguageID CurrentLanguage
        {
            get { return s_currentLanguage; }
            set
            {
                s_currentLanguage = value;
                s_texts = null;
            }
        }

        public static void Add(string path, string filePrefix, string name)
        {
            s_tables.Add(new Table { Path = path, Prefix = filePrefix, Name = name });
            s_texts = null;
        }

        public static string GetLocalString(string textId, string defaultText)
        {
            if (textId == null || CurrentLanguage == null)
            {
                return defaultText;
            }
            if (s_texts == null)
            {
                s_texts = load(CurrentLanguage.FullID);
            }
            string text;
            return s_texts.TryGetValue(textId, out text) ? text : defaultText;
        }

        /// <summary>
        /// The language ids that have a file for the table registered under this name (used by Common's LanguageDialog).
        /// </summary>
        public static List<LanguageID> GetLanguages(string name)
        {
            var languages = new List<LanguageID>();
            foreach (Table table in s_tables)
            {
                if (table.Name != name || !Directory.Exists(table.Path))
                {
                    continue;
                }
                foreach (string file in Directory.GetFiles(table.Path, table.Prefix + "*.txt"))
                {
                    string id = System.IO.Path.GetFileNameWithoutExtension(file).Substring(table.Prefix.Length);
                    languages.Add(new LanguageID(id));
                }
            }
            return languages;
        }

        private static Dictionary<string, string> load(string languageId)
        {
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (Table table in s_tables)
            {
                string file = System.IO.Path.Combine(table.Path, table.Prefix + languageId + ".txt");
                if (!File.Exists(file))
                {
                    continue;
                }
                foreach (string line in File.ReadAllLines(file))
                {
                    int pos = line.IndexOf('=');
                    if (line.StartsWith("#") || pos <= 0)
                    {
                        continue;
                    }
                    texts[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Replace("\\n", "\n");
                }
            }
            return texts;
        }
    }
}
