/*
 * Fills a Text and/or TextMeshProUGUI on the same object with the translation for key from reader,
 * also in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[ExecuteInEditMode]
public class TextPopulator : MonoBehaviour {

    public string key;
    public TranslationProvider reader;

    Text field;
    TextMeshProUGUI sdfField;

    void Awake() {

        field = GetComponent<Text>();
        sdfField = GetComponent<TextMeshProUGUI>();

    }

    void Start () {

        string translatedText = string.Empty;

        // A null key, a missing reader or a null lookup shows "Missing String: " plus the key
        // instead.
        if (key != null && reader != null && reader[key] != null) {

            translatedText = reader[key];

        } else {

            translatedText = "Missing String: " + key;
        }

        if (field != null) {

            field.text = translatedText;

        }

        if (sdfField != null) {

            sdfField.text = translatedText;

        }

    }
	
}
