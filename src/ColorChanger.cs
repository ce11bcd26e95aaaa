/*
 * Holds a tint that moves between a selected and an unselected color and passes each real change
 * to OnColorChanged, which subclasses override to apply it.
 */
using UnityEngine;

public class ColorChanger : MonoBehaviour
{
    public Color selectedColor;
    public Color unselectedColor;
    private Color tint;
    public Color Tint
    {
        get
        {
            return tint;
        }
        set
        {
            // Setting the current value again makes no call, so a transparent black
            // unselectedColor, matching the field's default, triggers nothing from Start.
            if (tint != value)
            {
                tint = value;
                OnColorChanged(value);
            }
        }
    }
    /// <summary>
    /// Sets selected value
    /// </summary>
    /// <param name="color"></param>
    protected virtual void OnColorChanged(Color color)
    {
    }
    void Start()
    {
        OnDeselect();
    }
    public void OnSelect()
    {
        Tint = selectedColor;
    }
    public void OnDeselect()
    {
        Tint = unselectedColor;
    }

}
