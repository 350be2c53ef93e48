/*
 * Reports whether a pointer is held on this element; disabling clears the flag, so a pointer-up
 * missed while disabled can't leave it stuck.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PressUnPressButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public bool IsPressed { get; private set; }

    private void OnDisable()
    {
        IsPressed = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        IsPressed = false;
    }
}
