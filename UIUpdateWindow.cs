/*
 * Offers two buttons that open the load screen for fabrics or for sofas, wired in Init. Showing
 * the window hides the sofa and the left, fabric and down panels.
 */
using Controllers;
using DefaultNamespace;
using DefaultNamespace.Controllers;
using UnityEngine.UI;

public class UIUpdateWindow : UIAbstractWindow
{
    [UnityEngine.SerializeField] private Button _loadFabricButton;
    [UnityEngine.SerializeField] private Button _loadSofaButton;


    public override void Init(MenuManager manager)
    {
        base.Init(manager);
        _loadFabricButton.onClick.AddListener(() => Manager.ActionShowLoadItemScreen(UpdateNavigation.Fabrics));
        _loadSofaButton.onClick.AddListener(() => Manager.ActionShowLoadItemScreen(UpdateNavigation.Sofas));
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        SofaController.HideSofa();
        Manager.HideWindow(UIWindow.LeftPanel);
        Manager.HideWindow(UIWindow.FabricWindow);
        Manager.HideWindow(UIWindow.DownPanel);
    }
}
