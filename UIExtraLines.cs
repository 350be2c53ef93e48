/*
 * Drives a fixed list of line slots, each a panel with a text and an image. Every setter first
 * hides all slots, then fills them in order and ignores any input beyond the slot count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using PelraTro.SelteVelCore;

public class UIExtraLines : MonoBehaviour
{
    /// <summary>
    /// One slot: PanelLine is toggled on or off, while TextLine and ImageLine are filled and
    /// styled.
    /// </summary>
    [Serializable]
    public class UIExtraLine
    {
        public GameObject PanelLine;
        public Text TextLine;
        public Image ImageLine;
    }

    [SerializeField]
    private List<UIExtraLine> _extraLineList;

    /// <summary>
    /// All slots start hidden.
    /// </summary>
    void Awake()
    {
        foreach(var extraLine in _extraLineList)
        {
            extraLine.PanelLine.SetActive(false);
        }
    }

    public void SetLinesTags(FabricTag[] tags)
    {
        DisableLines();
        for (int i = 0; i < tags.Length && i < _extraLineList.Count; i++)
        {

            // Each tag's colors and text come from its matching entry in
            // DatabaseUI.Instance._markStats.
            var temp = DatabaseUI.Instance._markStats.Find(x => x.tag == tags[i]);
            _extraLineList[i].PanelLine.SetActive(true);
            _extraLineList[i].ImageLine.color = temp.bgColor;
            _extraLineList[i].TextLine.color = temp.textColor;
            _extraLineList[i].TextLine.text = temp.text;
        }
    }

    private void DisableLines()
    {
        foreach (var extraLine in _extraLineList)
        {
            extraLine.PanelLine.SetActive(false);
        }
    }

    public void SetLinesText(string[] titles, Color imageLineColor, Color textLine)
    {
        DisableLines();
        // A null array leaves every line hidden.
        if (titles == null) return;
        for (int i = 0; i < titles.Length && i < _extraLineList.Count; i++)
        {
            _extraLineList[i].PanelLine.SetActive(true);
            _extraLineList[i].ImageLine.color = imageLineColor;
            _extraLineList[i].TextLine.color = textLine;
            _extraLineList[i].TextLine.text = titles[i];
        }
    }

    public void SetLinesManufacturers(string[] manufacturerIds)
    {
        DisableLines();
        // Spaces are removed from each id before lookup. An unknown id leaves its slot hidden, so
        // the shown lines can have gaps, and colors stay as they were last set.
        for (int i = 0; i < manufacturerIds.GetLength(0) && i < _extraLineList.Count; i++)
        {
            var removeManufacturerValue = manufacturerIds[i].Replace(" ", "");
            if (DataContainer.Manufacturers.ContainsKey(removeManufacturerValue))
            {
                _extraLineList[i].PanelLine.SetActive(true);
                _extraLineList[i].TextLine.text = DataContainer.Manufacturers[removeManufacturerValue].name.ToUpper();
            }
        }
    }
}
