using System;
using UnityEngine.UI;

/// <summary>
/// Serializable so the dropdown and its text label can be set together in the inspector.
/// </summary>
[Serializable]
public class MultyDropdownText
{
    public MultyDropdown Dropdown;
    public Text Text;
}
