/*
 * Holds the fabric filter choices: lists of departments, collections, designs, fabrics and colors,
 * plus tag switches and a slider range.
 */
using System.Collections.Generic;
using UnityEngine;

public class FilterFabricStats
{
    public List<string> department;
    public List<string> collection;
    public List<string> design;
    public List<string> fabric;
    public List<UIColors> color;
    public bool available;
    public bool newTag;
    public bool easycleanTag;
    public bool hitTag;
    public bool saleTag;
    public Vector2 sliderRange;

    /// <summary>
    /// Returns to the unfiltered state: lists become null rather than empty, switches become false
    /// and the range becomes zero.
    /// </summary>
    public void Clear()
    {
        department = null;
        collection = null;
        design = null;
        fabric = null;
        color = null;
        available = false;
        newTag = false;
        easycleanTag = false;
        hitTag = false;
        saleTag = false;
        sliderRange = Vector2.zero;
    }
}
