/*
 * Keeps a "blocked" state held only as an animator bool and lets the sofa controller query it
 * while this layer is enabled. Each frame it also zooms while the plus or minus button is held.
 */
using NaughtyAttributes;
using UnityEngine;

public class MenuBlockingLayer : MonoBehaviour
{
    [SerializeField] private float speedZoom;
    [SerializeField] private Animator _animationButtonBlock;
    [SerializeField] private PressUnPressButton buttonPlus;
    [SerializeField] private PressUnPressButton buttonMinus;
    
    private static readonly int IsBlockedAnimation = Animator.StringToHash("IsBlocked");

    
    public void OnPressButtonBlocked()
    {
        // The animator parameter is the only store of the state, so a toggle reads it and writes
        // back its inverse.
        bool isBlocked = !_animationButtonBlock.GetBool(IsBlockedAnimation);
        _animationButtonBlock.SetBool(IsBlockedAnimation, isBlocked);
    }

    private void OnEnable()
    {
        SofaMoveController.instance.SetCheckBlockHandler(OnCheckBlock);
    }

    private bool OnCheckBlock()
    {
        return _animationButtonBlock.GetBool(IsBlockedAnimation);
    }

    private void OnDisable()
    {
        SofaMoveController.instance.SetCheckBlockHandler(null);
    }

    private void Update()
    {
        // Scaling by frame time makes speedZoom a rate per second; holding both buttons makes the
        // two calls cancel out.
        var deltaZoom = Time.deltaTime * speedZoom;
        if (buttonPlus.IsPressed)
        {
            SofaMoveController.instance.ZoomFromPanel(deltaZoom);
        }
        if (buttonMinus.IsPressed)
        {
            SofaMoveController.instance.ZoomFromPanel(-deltaZoom);
        }
    }
}
