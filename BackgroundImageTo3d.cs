/*
 * Switches between a flat UI background image and a 3D ground model, so that only one is visible
 * at a time. The image's sprite is set separately.
 */
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundImageTo3d : MonoBehaviour
{
    [SerializeField] private Image imageBackground;
    [SerializeField] private Transform _rootContent;
    [SerializeField] private Transform _groundModel;

    public void SetSprite(Sprite sprite)
    {
        imageBackground.sprite = sprite;
    }

    public void ShowImage()
    {
        _rootContent.Show();
        _groundModel.Hide();
    }

    public void HideImage()
    {
        _rootContent.Hide();
        _groundModel.Show();
    }
}
