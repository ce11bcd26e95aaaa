using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts by key, read from a Resources text asset of "key=text" lines. Blank lines and lines
/// starting with '#' are skipped, and "\n" in a text becomes a line break.
/// </summary>
public class TranslationProvider : MonoBehaviour
{
    /// <summary>
    /// Resources path of the text asset, without extension.
    /// </summary>
    public string textFile = "Texts/English";

    /// <summary>
    /// Key to text, read in Awake.
    /// </summary>
    protected Dictionary<string, string> paragraphs { get; private set; }

    public string this[string key]
    {
        get
        {
            string text;
            if (key != null && paragraphs.TryGetValue(key, out text))
            {
                return text;
            }
            return null;
        }
    }

    void Awake()
    {
        LoadParagraphs();
    }

    private void LoadParagraphs()
    {
        paragraphs = new Dictionary<string, string>();

        TextAsset asset = Resources.Load<TextAsset>(textFile);
        if (asset == null)
        {
            Debug.LogError("Translation file not found: " + textFile);
            return;
        }

        foreach (string rawLine in asset.text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            int separator = line.IndexOf('=');
            if (line.TrimStart().StartsWith("#") || separator <= 0)
            {
                continue;
            }
            string key = line.Substring(0, separator).Trim();
            if (key.Length > 0)
            {
                paragraphs[key] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
            }
        }
    }
}
