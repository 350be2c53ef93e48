/*
 * Keeps option labels and a list of integer values for a custom dropdown, with a change event and
 * a list object it can hide.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class MultyDropdown : MonoBehaviour
{
    public List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
    public List<int> values = new List<int>();
    public UnityEvent<int> onValueChanged = new UnityEvent<int>();

    [SerializeField] private GameObject _list;

    /// <summary>
    /// Appends to the existing options without clearing them.
    /// </summary>
    public void AddOptions(List<string> newOptions)
    {
        newOptions.ForEach(option => options.Add(new TMP_Dropdown.OptionData(option)));
    }

    public void ClearOptions()
    {
        options.Clear();
        values.Clear();
    }

    public void ClearValues()
    {
        values.Clear();
        // -1 tells listeners that the values were cleared, while ClearOptions raises no event.
        onValueChanged.Invoke(-1);
    }

    public void Hide()
    {
        if (_list != null)
        {
            _list.SetActive(false);
        }
    }
}
