/*
 * Window contracts for toggling or setting visibility, and for resizing panels through a stepwise
 * enumerator.
 */
using System.Collections;

public interface IWindowAnimation
{
    void SwitchVisibility();
    void SetVisibility(bool state);
    bool GetPanelVisibility();
}
public interface IWindowRescaleScroll
{
    IEnumerator UpdatePanelSizes();
}
