/*
 * Base class for windows run by a MenuManager. Init must be called before Manager or eventSystem
 * are used, and subclasses override the empty hooks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class UIAbstractWindow : MonoBehaviour
{
    public UIWindow WindowTitle;

    protected MenuManager Manager;
    protected EventSystem eventSystem;

    public virtual int displayOrderPriority => 0;

    public virtual void Init(MenuManager manager)
    {
        Manager = manager;
        eventSystem = EventSystem.current;
    }

    public virtual void OnAfterShowWindow()
    {

    }

    public virtual bool OnPressBack()
    {
        return true;
    }

    /// <summary>
    /// activeSelf ignores parent objects, so this can return true while an inactive parent keeps
    /// the window hidden.
    /// </summary>
    public virtual bool IsShow()
    {
        return gameObject.activeSelf;
    }

    public virtual void ShowWindow()
    {
    }

    public virtual void HideWindow()
    {
        gameObject.SetActive(false);
    }

    public virtual void UnselectAllTabs()
    {
    }

    public virtual void DestroyWindow()
    {

    }
}
