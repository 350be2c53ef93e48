/*
 * Wraps a TextMeshPro input field, forwarding each text change to OnChangeText and letting callers
 * read or clear its text.
 */
using System;
using TMPro;
using UnityEngine;

public class FilterInputField : MonoBehaviour
{
    [SerializeField] private TMP_InputField _inputField;

    public Action<string> OnChangeText;

    private void Awake()
    {
        _inputField.onValueChanged.AddListener(text => OnChangeText?.Invoke(text));
    }

    public string GetText()
    {
        return _inputField.text;
    }

    public void ClearTextInInputField()
    {
        _inputField.text = "";
    }
}
