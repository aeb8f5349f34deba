// Stand-in for Xamarin.Essentials' Preferences (the library is not usable here): string and bool
// values kept as "key<TAB>value" lines in the file "preferences" under LocalApplicationData.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static bool Get(string key, bool defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(values);
            }
        }

        public static void Set(string key, bool value)
        {
            Set(key, value.ToString());
        }

        // Read on every call: the app data folder may change between runs in one process.
        static string FilePath()
        {
            // Xamarin.Essentials keeps preferences in the platform's settings store,
            // SharedPreferences on Android; here every Get reads the whole file and every Set
            // rewrites it.
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(folder, "preferences");
        }

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            var path = FilePath();
            if (!File.Exists(path))
                return values;
            foreach (var line in File.ReadAllLines(path))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0)
                    values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
            return values;
        }

        static void Save(Dictionary<string, string> values)
        {
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
            File.WriteAllLines(FilePath(), lines);
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length)
                {
                    sb.Append(text[i]);
                    continue;
                }
                var next = text[++i];
                sb.Append(next == 't' ? '\t' : next == 'r' ? '\r' : next == 'n' ? '\n' : next);
            }
            return sb.ToString();
        }
    }
}
