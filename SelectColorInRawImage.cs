/*
 * Picks a color by sampling a palette image at the slider position and reports that color together
 * with the slider value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SelectColorInRawImage : MonoBehaviour
{
    [SerializeField] private RawImage _palette;
    [SerializeField] private Slider _slider;

    public Color _selectColor = Color.white;
    public Action<Color, float> OnActionColorChange;

    private void Awake()
    {
        _slider.onValueChanged.AddListener(value =>
        {
            var texture = _palette.texture as Texture2D;
            if (texture != null)
            {
                // The slider value is a horizontal texture coordinate on the palette's middle row,
                // where 0 is the left edge and 1 the right. A palette that is not a Texture2D
                // keeps the previous color.
                _selectColor = texture.GetPixelBilinear(value, 0.5f);
            }

            OnActionColorChange?.Invoke(_selectColor, value);
        });
    }

    public void SetSliderValue(float value)
    {
        // Setting the value raises the slider's onValueChanged when it changes, so sampling and
        // OnActionColorChange run as well.
        _slider.value = value;
    }

    public float GetSliderValue()
    {
        return _slider.value;
    }
}
