/*
 * A window drawn at display priority 300 that clears its info text each time it is shown; Init and
 * HideWindow only call the base class.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadSofaWindow : UIAbstractWindow
{
    public Text info;


    public override int displayOrderPriority => 300;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);
    }

    public override void HideWindow()
    {
        base.HideWindow();
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        info.text = "";
    }
}
