using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.UI;

// The game's texts by key, in English, read from Resources/Localization/English.json next to the running game
// (a JSON object of key -> text). A text may hold "#" or "[#]" for the caller to replace.
public static class Localization
{
    const string STRINGS_FILE = "Resources/Localization/English.json";

    static Dictionary<string, string> texts = null;

    public static string getText(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        if (texts == null)
            Load();

        string text;
        if (texts.TryGetValue(key, out text))
            return text;

        UnityEngine.Debug.Log("Localization: no text for " + key);
        return key;
    }

    // Sets the Text to the text of key, in capitals if upperCase; an empty key leaves the Text as it is
    public static void SetText(this Text t, string key, bool upperCase)
    {
        if (t == null || string.IsNullOrEmpty(key))
            return;

        string text = getText(key);
        t.text = upperCase ? text.ToUpperInvariant() : text;
    }

    static void Load()
    {
        string path = Path.Combine(AppContext.BaseDirectory, STRINGS_FILE);
        texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
    }
}
