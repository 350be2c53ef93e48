/*
 * Writes a value into _label and a header into _textDescription. SetValue needs _label assigned,
 * while the header is skipped when _textDescription is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiTextShow : MonoBehaviour
{
    [SerializeField]
    private Text _label;
    [SerializeField]
    private Text _textDescription;

    public void SetValue(string value)
    {
        _label.text = value;
    }

    public void SetTextHeader(string textHeader)
    {
        if (_textDescription != null)
        {
            _textDescription.text = textHeader;
        }
    }
}
