/*
 * Shows a tip in a TextMeshPro label, taken from the inherited paragraphs dictionary. A static
 * flag makes the first tip of the session use the last key; later calls choose at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomTips : TranslationProvider
{
    private static bool firstTip = true;

    public TMPro.TextMeshProUGUI label;

    private List<string> allKeys;

    public bool tipOnStart = true;

    private void Start()
    {
        allKeys = new List<string>(paragraphs.Keys);
        if (tipOnStart)
        {
            RandomTip();
        }
    }

    public void RandomTip()
    {
        if (label == null)
        {
            // Falls back to a label on the same object when none is assigned.
            label = GetComponent<TMPro.TextMeshProUGUI>();
        }
        if (label != null)
        {
            // The integer Random.Range excludes its upper bound, so random picks come from indices
            // 0 to Count-2 and the last key shows only as the first tip.
            int random = firstTip ? allKeys.Count - 1 : UnityEngine.Random.Range(0, allKeys.Count - 1);
            label.text = paragraphs[allKeys[random]];
            firstTip = false;
        }
    }
}
