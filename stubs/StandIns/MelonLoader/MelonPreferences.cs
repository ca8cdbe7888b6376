// Stand-in for MelonLoader's preferences, backed by the real file UserData/MelonPreferences.cfg:
// a [Category] section of "Key = value" lines, each with "# description" above it. An entry takes
// the file's value when there is one that reads as its type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelonLoader.Utils;

namespace MelonLoader
{
    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> Categories = new();

        internal static string FilePath => Path.Combine(MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name)
        {
            var category = Categories.FirstOrDefault(c => c.Identifier == identifier);
            if (category == null)
                Categories.Add(category = new MelonPreferences_Category(identifier, Read(identifier)));
            return category;
        }

        internal static void Reset() => Categories.Clear();

        internal static void Save()
        {
            Directory.CreateDirectory(MelonEnvironment.UserDataDirectory);
            File.WriteAllLines(FilePath, Categories.SelectMany(c => c.Lines()));
        }

        // The "Key = value" lines of one section of the file, as written there.
        private static Dictionary<string, string> Read(string section)
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FilePath))
                return values;
            string current = null;
            foreach (var raw in File.ReadAllLines(FilePath).Select(l => l.Trim()))
            {
                if (raw.StartsWith("[") && raw.EndsWith("]"))
                    current = raw.Substring(1, raw.Length - 2).Trim();
                else if (current == section && !raw.StartsWith("#") && raw.IndexOf('=') > 0)
                    values[raw.Substring(0, raw.IndexOf('=')).Trim()] = raw.Substring(raw.IndexOf('=') + 1).Trim().Trim('"');
            }
            return values;
        }
    }

    public sealed class MelonPreferences_Category
    {
        private readonly Dictionary<string, string> _file;
        private readonly List<(string Id, string Description, Func<object> Value)> _entries = new();

        internal MelonPreferences_Category(string identifier, Dictionary<string, string> file)
        {
            Identifier = identifier;
            _file = file;
        }

        internal string Identifier { get; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
        {
            var entry = new MelonPreferences_Entry<T> { Value = default_value };
            if (_file.TryGetValue(identifier, out var text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (SystemException) { } // unreadable as T: the default stands
            }
            _entries.RemoveAll(e => e.Id == identifier);
            _entries.Add((identifier, description, () => entry.Value));
            return entry;
        }

        /// <summary>
        /// printmsg is ignored here and every category is written out again; MelonLoader's
        /// SaveToFile also logs a message when printmsg is true.
        /// </summary>
        public void SaveToFile(bool printmsg = true) => MelonPreferences.Save();

        internal IEnumerable<string> Lines()
        {
            yield return $"[{Identifier}]";
            foreach (var (id, description, value) in _entries)
            {
                if (description != null)
                    yield return "# " + description;
                var v = value();
                yield return $"{id} = " + (v is string s ? $"\"{s}\"" : v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            yield return "";
        }
    }

    public sealed class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
