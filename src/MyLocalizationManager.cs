/*
 * Reads the key file on the first lookup and caches it; an unknown key comes back unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Texts by key, from the KEY=text lines of Resources/Localization/Keys.</summary>
public static class MyLocalizationManager
{
    static Dictionary<string, string> texts;

    public static string LoadKey(string key)
    {
        if (texts == null)
        {
            texts = new Dictionary<string, string>();
            foreach (var line in Resources.Load<TextAsset>("Localization/Keys").text.Split('\n'))
            {
                // Splits at the first '=' only, so a text may contain '='; lines without one are
                // skipped.
                var parts = line.Trim().Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                    texts[parts[0]] = parts[1];
            }
        }
        string text;
        return texts.TryGetValue(key, out text) ? text : key;
    }
}
