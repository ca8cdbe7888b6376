using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using MelonLoader.Utils;

namespace PrineTia;

/// <summary>
/// Text the player can read, translate, or fix. Lives in UserData\PrineTia\lang\{code}.json
/// and is exported from the assembly on first run; keys without a translation fall back to
/// English, so a stale file never strands the mod.
/// </summary>
internal static class Lang
{
    private const string Fallback = "en";

    private static Dictionary<string, string> _fallback = new();
    private static Dictionary<string, string> _active = new();

    public static string Folder => Path.Combine(MelonEnvironment.UserDataDirectory, "PrineTia", "lang");

    /// <summary>Whether this language ships with the mod or has a file waiting in the folder.</summary>
    public static bool Exists(string language) =>
        File.Exists(Path.Combine(Folder, $"{language}.json")) || Embedded(language) != null;

    public static void Load(string language)
    {
        Directory.CreateDirectory(Folder);
        // Shipped languages are written out only when their file is absent, so player edits are
        // never overwritten.
        foreach (var code in new[] { Fallback, "es" })
            Export(code);

        _fallback = Read(Fallback);
        // English reuses the same table; any other code gets its own merged read.
        _active = language == Fallback ? _fallback : Read(language);
        // An unknown code with no file and no resource reads as empty, so the whole table falls
        // back to English.
        if (_active.Count == 0)
        {
            Core.Log.Warning($"No translations found for '{language}'. Using English.");
            _active = _fallback;
        }
    }

    /// <summary>
    /// Lookup order: active language, then English, then the key itself, so a missing entry shows
    /// its key rather than failing.
    /// </summary>
    public static string T(string key) =>
        _active.TryGetValue(key, out var text) ? text : _fallback.TryGetValue(key, out var alt) ? alt : key;

    /// <summary>
    /// Invariant culture keeps number formatting the same whatever the system locale.
    /// </summary>
    public static string T(string key, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, T(key), args);

    private static Dictionary<string, string> Read(string language)
    {
        // The embedded text is the base; a missing or empty resource starts from an empty table.
        var table = Parse(Embedded(language)) ?? new();

        var path = Path.Combine(Folder, $"{language}.json");
        if (!File.Exists(path))
            return table;

        var extra = Parse(File.ReadAllText(path));
        if (extra == null)
        {
            // An unreadable player file is ignored whole, leaving the embedded text in place.
            Core.Log.Warning($"{path} isn't valid JSON. Using the built-in text.");
            return table;
        }

        foreach (var (key, text) in extra)
            table[key] = text; // the player's file wins, key by key
        return table;
    }

    private static void Export(string language)
    {
        var path = Path.Combine(Folder, $"{language}.json");
        if (File.Exists(path))
            return;

        var text = Embedded(language);
        if (text != null)
            File.WriteAllText(path, text);
    }

    private static string Embedded(string language)
    {
        // Resource name follows the namespace and folder, e.g. "es" looks up
        // PrineTia.lang.es.json.
        using var stream = typeof(Lang).Assembly.GetManifestResourceStream($"PrineTia.lang.{language}.json");
        if (stream == null)
            return null;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    private static Dictionary<string, string> Parse(string json)
    {
        if (string.IsNullOrEmpty(json))
            return null;
        return Json.Read<Dictionary<string, string>>(json);
    }
}
