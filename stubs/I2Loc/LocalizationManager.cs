// Stand-in for I2 Localization's LocalizationManager (I2.Loc): the languages and terms come from
// Data/Localization.csv next to the program (a "Key" column, then one column per language named like
// "English (en)"); the current language starts as the first column and a missing text falls back to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly object sync = new object();
        static List<string> languages;
        static Dictionary<string, string[]> terms;
        static int current;

        public static List<string> GetAllLanguages()
        {
            Load();
            return new List<string>(languages);
        }

        public static string CurrentLanguage
        {
            get { Load(); return languages[current]; }
            set
            {
                Load();
                int index = languages.IndexOf(value);
                if (index < 0 || index == current) return;
                current = index;
                foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>()) localize.OnLocalize();
            }
        }

        // The code in the language's name, e.g. "pt-BR" for "Portuguese (pt-BR)".
        public static string CurrentLanguageCode
        {
            get
            {
                string language = CurrentLanguage;
                int open = language.LastIndexOf('(');
                int close = language.LastIndexOf(')');
                return open < 0 || close < open ? string.Empty : language.Substring(open + 1, close - open - 1);
            }
        }

        // The term's text in the current language, else in the first language; empty when the term is unknown.
        internal static string Translate(string term)
        {
            Load();
            string[] texts;
            if (term == null || !terms.TryGetValue(term, out texts)) return string.Empty;
            string text = current < texts.Length ? texts[current] : string.Empty;
            return string.IsNullOrEmpty(text) && texts.Length > 0 ? texts[0] : text;
        }

        static void Load()
        {
            lock (sync)
            {
                if (terms != null) return;
                string path = Path.Combine(AppContext.BaseDirectory, "Data", "Localization.csv");
                List<List<string>> rows = ParseCsv(File.ReadAllText(path));
                if (rows.Count == 0 || rows[0].Count < 2) throw new InvalidDataException(path + " has no language columns");
                var table = new Dictionary<string, string[]>();
                for (int r = 1; r < rows.Count; r++)
                {
                    List<string> row = rows[r];
                    if (row.Count == 0 || row[0].Length == 0) continue;
                    var texts = new string[rows[0].Count - 1];
                    for (int c = 0; c < texts.Length; c++) texts[c] = c + 1 < row.Count ? row[c + 1] : string.Empty;
                    table[row[0]] = texts;
                }
                languages = rows[0].GetRange(1, rows[0].Count - 1);
                terms = table;
            }
        }

        // RFC 4180: fields split by commas, rows by line breaks; a quoted field may hold commas,
        // line breaks and doubled quotes. Blank lines are skipped.
        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, rowHasData = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') { quoted = true; rowHasData = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); rowHasData = true; }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (rowHasData || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>();
                    field.Clear();
                    rowHasData = false;
                }
                else field.Append(c);
            }
            if (rowHasData || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
