/*
 * Shows a tab button as selected or not by recolouring its graphics, changing interactability and,
 * if enabled, swapping the label font. Unselected graphics use the button's normalColor when
 * _extraNormalColor is left fully transparent black or when the graphic is the button's target
 * graphic. Otherwise they use _extraNormalColor. Selected graphics all take the button's
 * disabledColor. Awake applies the unselected colours.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITab : MonoBehaviour
{
    public Button tabButton;
    public Image icon;
    [SerializeField]
    private List<Graphic> _coloredComponents;
    [SerializeField]
    private Text _textTab;
    public bool IsSetBoldText;
    public bool IsSetUninteractable = true;
    [SerializeField]
    private Color _extraNormalColor = new Color(0, 0, 0, 0);
    private readonly Color _blankColor = new Color(0, 0, 0, 0);

    private void Awake()
    {
        foreach (var component in _coloredComponents)
        {
            component.color = (_extraNormalColor == _blankColor)
                                    || tabButton.targetGraphic == component
                                    ? tabButton.colors.normalColor
                                    : _extraNormalColor;
        }
    }

    public void SetColor(Color pressedColor, Color disableColor)
    {
        if (tabButton != null)
        {
            // Button.colors is a struct copy, so it must be assigned back for the change to apply.
            var buttonColors = tabButton.colors;
            buttonColors.pressedColor = pressedColor;
            buttonColors.disabledColor = disableColor;
            tabButton.colors = buttonColors;
        }
    }

    public void SelectTab()
    {
        if (IsSetUninteractable)
        {
            // With the button non-interactable, the graphics it tints show its disabledColor,
            // matching the colour set below.
            tabButton.interactable = false;
        }

        foreach (var component in _coloredComponents)
        {
            component.color = tabButton.colors.disabledColor;
        }

        if (_textTab == null)
        {
            return;
        }

        if (IsSetBoldText)
        {
            _textTab.font = DatabaseUI.BoldSizeFont;
        }
    }

    public void UnselectTab()
    {
        if (IsSetUninteractable)
        {
            tabButton.interactable = true;
        }

        foreach (var component in _coloredComponents)
        {
            component.color = (_extraNormalColor == _blankColor)
                                     || tabButton.targetGraphic == component
                                     ? tabButton.colors.normalColor
                                     : _extraNormalColor;
        }

        if (_textTab == null)
        {
            return;
        }

        if (IsSetBoldText)
        {
            _textTab.font = DatabaseUI.NormalSizeFont;
        }
    }
}
