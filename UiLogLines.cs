using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrollable list of coloured text lines created from a prefab.
/// </summary>
public class UiLogLines : MonoBehaviour
{
    [SerializeField] private Text _linePrefab;
    [SerializeField] private Transform _content;

    private readonly List<Text> _lines = new List<Text>();

    public void ClearAll()
    {
        _lines.ForEach(line => Destroy(line.gameObject));
        _lines.Clear();
    }

    public void AddLine(string text, Color color)
    {
        var line = Instantiate(_linePrefab, _content);
        line.text = text;
        line.color = color;
        // The instance is activated in case the prefab is stored inactive.
        line.gameObject.SetActive(true);
        _lines.Add(line);
    }
}
