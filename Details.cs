/*
 * Pairs a text value with a sprite icon for display.
 */
using UnityEngine;

public class Details
{
    public string value;
    public Sprite icon;

    public Details(string value, Sprite icon)
    {
        this.value = value;
        this.icon = icon;
    }
}
