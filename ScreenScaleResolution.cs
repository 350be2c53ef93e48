/*
 * Once in Awake, sets the canvas scale factor to the screen width divided by DatabaseUI's
 * fullHDWidth.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ScreenScaleResolution : MonoBehaviour
{
    [SerializeField]
    private CanvasScaler _canvasScaler;

    void Awake()
    {
        _canvasScaler.scaleFactor = Screen.width / DatabaseUI.Instance.fullHDWidth;
    }
}
