/*
 * Shows a sofa's manufacturer, model and fabric-collection brands, and a hover label naming the
 * fabric under the pointer. Init subscribes to four global events: sofa updates refresh the texts,
 * material updates rebuild the applied-fabric tiles, and show/hide events move or hide the fabric
 * help panel. ShowWindow and HideWindow switch shared controller flags on and off as a pair:
 * fabrics are applied and auto-rotation stops while open, then fabrics are reverted and rotation
 * resumes on close. Init must run before ExpandContainer, because it records the container's
 * resting Y position.
 */
using System.Collections;
using System.Linq;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using Controllers;
using DefaultNamespace;
using DefaultNamespace.Controllers;
using UnityEngine;
using UnityEngine.UI;
using PelraTro.SelteVelCore;

public class UISofaInfoWindow : UIAbstractWindow, IWindowAnimation
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Text TextFabricBrandName;
    [SerializeField] private Text TextSofaDescription;

    [SerializeField] private Vector2 ContainerSizes;
    [SerializeField] private RectTransform _scrollView;

    [Header("Fabrics info")]
    [SerializeField] private RectTransform CollectionsContainer;

    [SerializeField] private UIFabricCollectionTile AppliedSample;
    [Header("Fabric Help Panel")]
    [SerializeField] private GameObject FabricInfoPanel;
    [SerializeField] private Transform Line;
    [SerializeField] private Text TextHelpFabricNameLeft;
    [SerializeField] private Text TextHelpFabricNameRight;
    
    /// <summary>
    /// The fabric the help panel currently shows; repeated show events for it are ignored until
    /// HideSofaPartFabric clears it.
    /// </summary>
    private FabricEntry _previousShowedFabric;

    /// <summary>
    /// The container's starting anchored Y, captured in Init and restored each time ExpandContainer
    /// expands.
    /// </summary>
    private float _fabricContainerYPos;

    private System.Collections.Generic.List<UIFabricCollectionTile> _appliedTiles =
        new System.Collections.Generic.List<UIFabricCollectionTile>();

    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        // Each handler added here has a matching removal in OnDestroy; a new subscription needs
        // both.
        GlobalEvents.SofaEntityUpdatedAction += RefreshUI;
        GlobalEvents.ShowSofaPartFabricAction += ShowSofaPartFabric;
        GlobalEvents.HideSofaPartFabricAction += HideSofaPartFabric;
        GlobalEvents.SofaMaterialUpdatedAction += SetApplied;
        SetApplied(Session.SessionInfo.CurrentSofa);

        _fabricContainerYPos = CollectionsContainer.anchoredPosition.y;
    }

    private void OnDestroy()
    {
        GlobalEvents.SofaEntityUpdatedAction -= RefreshUI;
        GlobalEvents.ShowSofaPartFabricAction -= ShowSofaPartFabric;
        GlobalEvents.HideSofaPartFabricAction -= HideSofaPartFabric;
        GlobalEvents.SofaMaterialUpdatedAction -= SetApplied;
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        
        SofaMoveController.AutoRotate = false;
        SofaEditorController.ApplyFabrics = true;
        Manager.ShowWindow(UIWindow.Cameras, false, false);
        Manager.ShowWindow(UIWindow.Filter, false, false);
        ShowFilterColorContainer();
        Manager.HideWindow(UIWindow.ChangeProduct);
        Manager.ShowUiElements(UiElementsEnum.ButtonBack | UiElementsEnum.TabsButtons | UiElementsEnum.SubButtonsBlock | UiElementsEnum.SofaInfo);
        Manager.SetStackWindows(UIWindow.Canvas, UIWindow.Catalog, UIWindow.ChangeSofa);
        Manager.ActionSetSidePanel(UIWindow.Cameras, true);
        Manager.ActionSetShownedTabs(UIDownPanelWindow.ShownTabs.All);
        Manager.ActionUnselectAllTabsForWindow(UIWindow.CamPresets);
        Manager.ActionFilterContent();
        // Texts are refreshed before the panel is hidden, so they are already current when it is
        // shown again.
        RefreshUI(Session.SessionInfo.CurrentSofa);

        SetVisibility(false);
        FabricInfoPanel.SetActive(false);
        
        SofaController.ShowSofa();
        UISofaPainting.IsActive = true;
        UISofaPainting.ClearDefaultSofaFabric();
        // Runs after painting is activated and the default fabric is cleared, so the tiles reflect
        // the current sofa.
        SetApplied(Session.SessionInfo.CurrentSofa);
        Session.SessionInfo.AddWatchedSofa(Session.SessionInfo.CurrentSofa);
    }

    private void ShowFilterColorContainer()
    {
        var filterWindow = Manager.GetWindow<UIFilterSideWindow>(UIWindow.Filter);
        if (filterWindow == null)
            return;

        filterWindow.ShowColorContainer();
    }

    public override void HideWindow()
    {
        base.HideWindow();
        
        // Reverses the flags set in ShowWindow, so the window that opens next starts from the
        // default controller state.
        SofaEditorController.RevertAllFabrics();
        SofaEditorController.ApplyFabrics = false;
        SofaMoveController.AutoRotate = true;
        UISofaPainting.IsActive = false;
        SofaController.HideSofa();
    }

    #region SwitchState
    /// <summary>
    /// These three methods share the "isShow" animator bool, so the animator is the only record of
    /// whether the panel is visible.
    /// </summary>
    public void SwitchVisibility()
    {
        _animator.SetBool("isShow", !_animator.GetBool("isShow"));
    }

    public void SetVisibility(bool state)
    {
        _animator.SetBool("isShow", state);
    }

    public bool GetPanelVisibility()
    {
        return _animator.GetBool("isShow");
    }

    #endregion
    
    /// <summary>
    /// Ignores a null sofa. Otherwise it picks the sofa's default fabric, or the first fabric in
    /// DataContainer. It then picks the first collection whose fabricProductId list contains that
    /// fabric's id, falling back to the first collection overall.
    /// </summary>
    private void RefreshUI(SofaEntry sofa)
    {
        if (sofa == null)
            return;

        var fabric = sofa.GetDefaultFabricEntry() != null
            ? sofa.GetDefaultFabricEntry()
            : DataContainer.Fabrics.FirstOrDefault().Value;

        try
        {
            if (fabric != null)
            {
                // On an empty dictionary, FirstOrDefault yields a default pair whose Value is
                // null, which triggers the fallback below.
                var collection = DataContainer.Collections.FirstOrDefault(t => t.Value.fabricProductId.Contains(fabric.id)).Value;
                if (collection == null)
                {
                    collection = DataContainer.Collections.FirstOrDefault().Value;
                }
                
                // Brand text and the named-manufacturer description are set only when the
                // collection has a Manufacturers list.
                if (collection.Manufacturers != null)
                {
                    SetCollectionInfo(collection);
                    if (!string.IsNullOrEmpty(sofa.name))
                    {
                        if (!string.IsNullOrEmpty(sofa.Manufacturer?.name))
                        {
                            TextSofaDescription.text = "Диван: фабрика " + sofa.Manufacturer.name + "\nМодель: " +
                                                       sofa.name.ToUpper();
                        }
                    }
                }
                
                // Apart from the collection check, an unnamed manufacturer gets a generic factory
                // text with the upper-cased model name.
                if (!string.IsNullOrEmpty(sofa.name))
                {
                    if (string.IsNullOrEmpty(sofa.Manufacturer?.name))
                    {
                        TextSofaDescription.text = "Диван: фабрика Универсальные диваны" + "\nМодель: " + sofa.name.ToUpper();
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Only the message is logged, so selection clearing and watch tracking below still run
            // after a failure.
            Debug.LogError(e.Message);
        }
        
        eventSystem.SetSelectedGameObject(null);
        Session.SessionInfo.AddWatchedSofa(sofa);
    }

    /// <summary>
    /// Clears the brand text first, so a collection with no manufacturers leaves it empty. Names
    /// are joined with commas and null entries become empty slots: ["A", null, "B"] gives "A,,B".
    /// </summary>
    private void SetCollectionInfo(CollectionEntry collection)
    {
        TextFabricBrandName.text = "";
        var manufactures = collection?.Manufacturers?.Select(x => x?.name);
        if (manufactures != null && manufactures.Any())
        {
            TextFabricBrandName.text = string.Join(",", manufactures);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Manager.Back();
        }
    }

    /// <summary>
    /// ContainerSizes.x is the collapsed height and .y the expanded one. Only the height changes;
    /// the width is kept.
    /// </summary>
    public void ExpandContainer(bool expansion)
    {
        var height = expansion ? ContainerSizes.y : ContainerSizes.x;
        _scrollView.sizeDelta = new Vector2(_scrollView.sizeDelta.x, height);

        if (expansion)
        {
            CollectionsContainer.anchoredPosition = new Vector2(CollectionsContainer.anchoredPosition.x, _fabricContainerYPos);
        }
    }

    /// <summary>
    /// A coroutine that must be started with StartCoroutine. After 0.1 s it adds one unit to the
    /// container height, so each run grows it by one more.
    /// </summary>
    public IEnumerator UpdateCatalogSize()
    {
        yield return new WaitForSeconds(0.1f);
        CollectionsContainer.sizeDelta =
            new Vector2(CollectionsContainer.sizeDelta.x, CollectionsContainer.sizeDelta.y + 1);
    }
    
    /// <summary>
    /// Does nothing while painting drag is enabled, so tiles and the info button stay as they are
    /// during a drag.
    /// </summary>
    private void SetApplied(SofaEntry sofa)
    {
        if (!UISofaPainting.IsEnableDragging)
        {
            SpawnAppliedTiles(AppliedSample, CollectionsContainer, sofa, _appliedTiles);
            Manager.ShowButtonInfo(Session.SessionInfo.CurrentSofa);
        }

    }

    private void SpawnAppliedTiles(UIFabricCollectionTile sample, RectTransform container, SofaEntry sofa,
        System.Collections.Generic.List<UIFabricCollectionTile> list)
    {
    }

    /// <summary>
    /// Places the help panel at the pointer position scaled from screen pixels into this window's
    /// units.
    /// </summary>
    private void ShowSofaPartFabric(FabricEntry fabric)
    {
        if (_previousShowedFabric == fabric)
            return;

        _previousShowedFabric = fabric;

        // Example: a window 1920 wide on a 3840-pixel screen gives a ratio of 0.5, so a pointer at
        // (3000, 800) puts the panel at (1500, 400).
        float sizeRatio = GetComponent<RectTransform>().sizeDelta.x / Screen.width;

        FabricInfoPanel.SetActive(true);
        FabricInfoPanel.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(Input.mousePosition.x * sizeRatio, Input.mousePosition.y * sizeRatio);

        // Screen.width / 2 is integer division; with the numbers above, 1500 > 1920 is false, so
        // the right label shows and the line is mirrored.
        if (Input.mousePosition.x * sizeRatio > Screen.width / 2)
        {
            TextHelpFabricNameLeft.transform.parent.gameObject.SetActive(true);
            TextHelpFabricNameRight.transform.parent.gameObject.SetActive(false);
            Line.localScale = Vector3.one;
        }
        else
        {
            TextHelpFabricNameLeft.transform.parent.gameObject.SetActive(false);
            TextHelpFabricNameRight.transform.parent.gameObject.SetActive(true);
            Line.localScale = new Vector3(-1, 1, 1);
        }

        // Both labels get the name, so whichever side is active shows it without a further update.
        TextHelpFabricNameLeft.text = fabric.name.ToUpper();
        TextHelpFabricNameRight.text = fabric.name.ToUpper();
    }

    private void HideSofaPartFabric()
    {
        // Returns early when the panel is already hidden, so repeated hide events leave state
        // untouched.
        if (!FabricInfoPanel.activeSelf)
            return;

        FabricInfoPanel.SetActive(false);
        // Cleared so the same fabric can be shown again on the next hover.
        _previousShowedFabric = null;
    }
}
