/*
 * Drives a side panel of catalog filters: four multi-select dropdowns, colour tabs, five toggles
 * and a range slider that holds either a price range or, for sofa projects, a category range. Init
 * wires each dropdown and toggle to a handler that restyles its label and calls CheckFilterStatus.
 * CheckFilterStatus both triggers Manager.ActionFilterContent and decides whether the clear button
 * is enabled. AddFilterOptions rebuilds the dropdown options and slider bounds from the current
 * project's collections, both in Init and on every ShowWindow. FilterItems snapshots the whole UI
 * state into Session.SessionInfo.CurrentFabricFilter, and Update compares the slider against that
 * snapshot when the mouse is released.
 */
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Color = UnityEngine.Color;
using PelraTro.SelteVelCore;

public class UIFilterSideWindow : UIAbstractWindow, IWindowAnimation
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Button _clearFilterButton;
    /// <summary>
    /// x is the scroll view height when collapsed and y the height when expanded; ExpandContainer
    /// picks one of them.
    /// </summary>
    [SerializeField] private Vector2 _containerSizes;
    [SerializeField] private RectTransform _scrollView;
    [SerializeField] private RectTransform _filterContainer;

    [Header("Dropdowns")]
    [SerializeField] private MultyDropdown _sectionsDropdown;
    [SerializeField] private MultyDropdown _collectionDropdown;
    [SerializeField] private MultyDropdown _designDropdown;
    [SerializeField] private MultyDropdown _fabricDropdown;
    [SerializeField] private Text _sectionText;
    [SerializeField] private Text _collectionText;
    [SerializeField] private Text _designText;
    [SerializeField] private Text _fabricText;

    [Header("Colors")]
    [SerializeField] private RectTransform _colorSelectorRoot;
    [SerializeField] private RectTransform _colorContainer;
    [SerializeField] private UIMultiTabSelector _colorSelector;
    [SerializeField] private UITabToggle _colorSample;
    
    [Header("Toggles")]
    [SerializeField] private Toggle _onStockToggle;
    [SerializeField] private Toggle _newToggle;
    [SerializeField] private Toggle _easyCleanToggle;
    [SerializeField] private Toggle _bestToggle;
    [SerializeField] private Toggle _saleToggle;
    [SerializeField] private Text _onStockText;
    [SerializeField] private Text _newText;
    [SerializeField] private Text _easyCleanText;
    [SerializeField] private Text _bestText;
    [SerializeField] private Text _saleText;

    [Header("Price Slider")]
    [SerializeField] private Text _lowBorderPriceText;
    [SerializeField] private Text _highBorderPriceText;
    [SerializeField] private RangeSlider _priceSlider;
    [SerializeField] private Text _headerSliderText;

    /// <summary>
    /// Mirrors the slider's last low/high pair; it is seeded in Init and updated in
    /// ChangePriceValue.
    /// </summary>
    private Vector2 _priceRange;
    /// <summary>
    /// Anchored Y of the filter container as captured in Init; ExpandContainer(true) restores it.
    /// </summary>
    private float _filterContainerYPos;
    private Canvas _canvas;
    
    /// <summary>
    /// Slider values recorded by the last FilterItems call; Update compares the live slider against
    /// them.
    /// </summary>
    private float _previousLeftSlideValue;
    private float _previousRightSlideValue;

    public override int displayOrderPriority => 150;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);
        _priceRange.x = _priceSlider.LowValue;
        _priceRange.y = _priceSlider.HighValue;
        _priceSlider.OnValueChanged.AddListener(ChangePriceValue);
        _clearFilterButton.onClick.AddListener(Manager.ActionClearFilter);
        _sectionsDropdown.onValueChanged.AddListener(a => DropdownClick(_sectionsDropdown, _sectionText));
        _collectionDropdown.onValueChanged.AddListener(a => DropdownClick(_collectionDropdown, _collectionText));
        _designDropdown.onValueChanged.AddListener(a => DropdownClick(_designDropdown, _designText));
        _fabricDropdown.onValueChanged.AddListener(a => DropdownClick(_fabricDropdown, _fabricText));
        _onStockToggle.onValueChanged.AddListener(a => ToggleClick(_onStockToggle, _onStockText));
        _newToggle.onValueChanged.AddListener(a => ToggleClick(_newToggle, _newText));
        _easyCleanToggle.onValueChanged.AddListener(a => ToggleClick(_easyCleanToggle, _easyCleanText));
        _bestToggle.onValueChanged.AddListener(a => ToggleClick(_bestToggle, _bestText));
        _saleToggle.onValueChanged.AddListener(a => ToggleClick(_saleToggle, _saleText));
        // Captured before any expansion so that ExpandContainer(true) can reset scrolling to this
        // starting position.
        _filterContainerYPos = _filterContainer.anchoredPosition.y;
        AddFilterOptions();
        // SetColorTabs runs only here, because each call instantiates a new tab for every colour
        // stat.
        SetColorTabs();
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        // Options and slider bounds are rebuilt on every show, so they reflect the project current
        // at that moment; the manager is then asked to clear filters.
        AddFilterOptions();
        Manager.ActionClearFilter();
    }

    public override void HideWindow()
    {
        _sectionsDropdown.Hide();
        _collectionDropdown.Hide();
        _designDropdown.Hide();
        _fabricDropdown.Hide();
        // A coroutine cannot start on an inactive object, so in that case base.HideWindow is not
        // reached at all; the dropdowns are still closed.
        if (isActiveAndEnabled)
        {
            StartCoroutine(DelayedHideWindow());
        }
    }

    private IEnumerator DelayedHideWindow()
    {
        // The base hide runs 0.18 s after the dropdown lists were closed.
        yield return new WaitForSeconds(0.18f);
        base.HideWindow();
    }

    public void Update()
    {
        // Only a mouse release is checked, so a slider drag is evaluated once rather than on every
        // frame. Until FilterItems updates the snapshot, each release after a change runs the
        // check again.
        if (Input.GetMouseButtonUp(0))
        {
            if (_previousLeftSlideValue != _priceSlider.LowValue)
            {
                // CheckFilterStatus also calls Manager.ActionFilterContent, so this re-filters
                // content as well as refreshing the button.
                _clearFilterButton.interactable = CheckFilterStatus();
                return;
            }
            if (_previousRightSlideValue != _priceSlider.HighValue)
            {
                _clearFilterButton.interactable = CheckFilterStatus();
                return;
            }
        }
    }

    public void SwitchVisibility()
    {
        // The animator bool "isShow" is the only visibility state; the value is flipped and then
        // read back.
        _animator.SetBool("isShow", !_animator.GetBool("isShow"));
        // When the panel opens while the down panel is shown, the down panel is switched to its
        // Catalog tab.
        if (_animator.GetBool("isShow") && Manager.IsWindowShown(UIWindow.DownPanel))
        {
            Manager.ActionDownPanelSwitchToTab(UIDownPanelWindow.ActiveTab.Catalog);
        }
    }

    public void SetVisibility(bool state)
    {
        // Returning early skips the animator write and the tab switch when the state is already
        // set.
        if (state == _animator.GetBool("isShow"))
        {
            return;
        }

        _animator.SetBool("isShow", state);

        if (state && Manager.IsWindowShown(UIWindow.DownPanel))
        {
            Manager.ActionDownPanelSwitchToTab(UIDownPanelWindow.ActiveTab.Catalog);
        }
    }

    public bool GetPanelVisibility()
    {
        return _animator.GetBool("isShow");
    }

    public void FilterItems()
    {
        // These snapshots let Update notice later slider moves relative to the last applied
        // filter.
        _previousLeftSlideValue = _priceSlider.LowValue;
        _previousRightSlideValue = _priceSlider.HighValue;

        // A new FilterFabricStats replaces the session filter. Unselected dropdowns and colours
        // are stored as null, and the slider range is stored exactly as it stands.
        Session.SessionInfo.CurrentFabricFilter = new FilterFabricStats()
        {
            department = GetSelectedDropdownOptions(_sectionsDropdown),
            collection = GetSelectedDropdownOptions(_collectionDropdown),
            design = GetSelectedDropdownOptions(_designDropdown),
            fabric = GetSelectedDropdownOptions(_fabricDropdown),
            color = GetSelectedColors(),
            available = _onStockToggle.isOn,
            newTag = _newToggle.isOn,
            easycleanTag = _easyCleanToggle.isOn,
            hitTag = _bestToggle.isOn,
            saleTag = _saleToggle.isOn,
            sliderRange = new Vector2(_priceSlider.LowValue, _priceSlider.HighValue)
        };
    }

    public void ExpandContainer(bool expansion)
    {
        var sizeDelta = expansion ? _containerSizes.y : _containerSizes.x;
        _scrollView.sizeDelta = new Vector2(_scrollView.sizeDelta.x, sizeDelta);
        if (expansion)
        {
            // Only expansion resets the Y position; collapsing changes the height alone.
            _filterContainer.anchoredPosition = new Vector2(_filterContainer.anchoredPosition.x, _filterContainerYPos);
        }
    }

    public void ClearFilters()
    {
        _sectionsDropdown.ClearValues();
        // isFiltering is false so that only the label style is reset, without a filter pass for
        // each dropdown.
        DropdownClick(_sectionsDropdown, _sectionText, false);
        _collectionDropdown.ClearValues();
        DropdownClick(_collectionDropdown, _collectionText, false);
        _designDropdown.ClearValues();
        DropdownClick(_designDropdown, _designText, false);
        _fabricDropdown.ClearValues();
        DropdownClick(_fabricDropdown, _fabricText, false);
        // Setting isOn to a new value fires onValueChanged, so each toggle that was on still runs
        // ToggleClick and CheckFilterStatus here.
        _onStockToggle.isOn = false;
        _newToggle.isOn = false;
        _easyCleanToggle.isOn = false;
        _bestToggle.isOn = false;
        _saleToggle.isOn = false;
        _colorSelector.UnselectAllTabs();
        // The slider returns to its full bounds, which CheckFilterStatus treats as no price or
        // category filter.
        _priceSlider.LowValue = _priceSlider.MinValue;
        _priceSlider.HighValue = _priceSlider.MaxValue;
        Manager.ActionFilterContent();
        // The button is disabled explicitly, since the filter pass above returns no status.
        _clearFilterButton.interactable = false;
    }

    private List<CollectionEntry> CollectionProject()
    {
        var currentCollection = new List<CollectionEntry>();
        
        // Keeps only those collections whose productId the current project reports as content, in
        // dictionary enumeration order.
        foreach (var collection in DataContainer.Collections.Values)
        {
            if (Session.SessionInfo.CurrentProject.IsContentProduct(collection.productId))
            {
                currentCollection.Add(collection);
            }
        }

        return currentCollection;
    }

    private void AddFilterOptions()
    {
        var collectionOnDisplay = CollectionProject();
        // An ordinal sort by name gives the collection dropdown its order, because that list is
        // built in this sequence without a later sort.
        collectionOnDisplay.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.Ordinal));
        
        var value = collectionOnDisplay.ToArray();
        
        SetSlidersValues(value);

        var manufacturerName = new List<string>();

        foreach (var collection in value)
        {
            if (collection.Fabrics == null) continue;
            foreach (var fabric in collection.Fabrics)
            {
                // Fabrics that are null, or that have no manufacturer ids, are skipped.
                if (fabric?.manufacturerIds == null) continue;
                foreach (var manufacturerId in fabric.manufacturerIds)
                {
                    // A known id contributes the manufacturer's name, while an unknown id is
                    // listed as the raw id string. Duplicates are dropped case-insensitively, so
                    // "Acme" and "ACME" yield only the first one seen.
                    if (DataContainer.Manufacturers.ContainsKey(manufacturerId))
                    {
                        if (manufacturerName.Any(t => t.Equals(DataContainer.Manufacturers[manufacturerId].name,
                                StringComparison.OrdinalIgnoreCase)))
                            continue;
                        manufacturerName.Add(DataContainer.Manufacturers[manufacturerId].name);
                    }
                    else
                    {
                        if (manufacturerName.Any(t => t.Equals(manufacturerId, StringComparison.OrdinalIgnoreCase))) continue;
                        manufacturerName.Add(manufacturerId);
                    }
                }
            }
        }
        
        manufacturerName.Sort();
        
        // ClearOptions before AddOptions replaces the option list rather than appending to it.
        _sectionsDropdown.ClearOptions();
        _sectionsDropdown.AddOptions(manufacturerName);

        // The same variable is reused for the collection names, which are de-duplicated
        // case-sensitively.
        manufacturerName = new List<string>();

        foreach (var collection in value)
        {
            if (!manufacturerName.Contains(collection.name))
            {
                manufacturerName.Add(collection.name);
            }
        }

        _collectionDropdown.ClearOptions();
        _collectionDropdown.AddOptions(manufacturerName);
        manufacturerName = new List<string>();

        foreach (var collection in value)
        {
            foreach (var fabricProductId in collection.fabricProductId)
            {
                // Product ids missing from DataContainer.Fabrics are ignored, and a design type
                // name of "0" is never offered.
                if (!DataContainer.Fabrics.ContainsKey(fabricProductId)) continue;
                if (manufacturerName.Contains(DataContainer.Fabrics[fabricProductId].designTypeName)) continue;
                if (DataContainer.Fabrics[fabricProductId].designTypeName == "0") continue;
                manufacturerName.Add(DataContainer.Fabrics[fabricProductId].designTypeName);
            }
        }

        manufacturerName.Sort();

        _designDropdown.ClearOptions();
        _designDropdown.AddOptions(manufacturerName);
        manufacturerName = new List<string>();

        foreach (var collection in value)
        {
            foreach (var fabricProductId in collection.fabricProductId)
            {
                if (!DataContainer.Fabrics.ContainsKey(fabricProductId)) continue;
                // The fabric type enum name is shown with underscores turned into spaces, so a
                // member named A_B becomes "A B".
                var fabricType = DataContainer.Fabrics[fabricProductId].type.ToString().Replace('_', ' ');
                if (manufacturerName.Contains(fabricType) || string.IsNullOrWhiteSpace(fabricType)) continue;
                manufacturerName.Add(fabricType);
            }
        }

        manufacturerName.Sort();

        _fabricDropdown.ClearOptions();
        _fabricDropdown.AddOptions(manufacturerName);
    }

    public void ShowColorContainer() => _colorSelectorRoot.Show();
    public void HideColorContainer() => _colorSelectorRoot.Hide();

    public void UnselectAllColorTabs()
    {
        // Only UnselectAllColorTabs guards against a missing selector; the return value of
        // CheckFilterStatus is discarded here, so only the content re-filter takes effect.
        if (_colorSelector == null) return;
        _colorSelector.UnselectAllTabs();
        CheckFilterStatus();
    }

    private void SetColorTabs()
    {
        // The sample is activated so that clones are created active, and it is hidden again after
        // the loop.
        _colorSample.gameObject.SetActive(true);
        for (int i = 0; i < DatabaseUI.Instance.colorStats.Count; i++)
        {
            var tab = Instantiate(_colorSample, _colorContainer);
            tab.transform.localScale = Vector3.one;
            tab.icon.color = DatabaseUI.Instance.colorStats[i].color;
            // The tab name is the UIColors member name, which GetSelectedColors parses back, so
            // renaming a tab breaks that lookup.
            tab.name = DatabaseUI.Instance.colorStats[i].UiColorTitle.ToString();
            // The help frame is shown only on the tab for UIColors.белый.
            tab.helpFrame.SetActive(DatabaseUI.Instance.colorStats[i].UiColorTitle == UIColors.белый);
            tab.tabToggle.onValueChanged.AddListener(state =>
            {
                if (_colorSelector.SelectedTabs == null) return;
                // Deselection happens only for a tab already in the selection; both branches are
                // ignored while IsTabsEnables is false.
                if (_colorSelector.SelectedTabs.Contains(tab) && !state && _colorSelector.IsTabsEnables)
                {
                    _colorSelector.UnselectTab(tab);
                    _clearFilterButton.interactable = CheckFilterStatus();
                }
                if (state && _colorSelector.IsTabsEnables)
                {
                    _colorSelector.SelectTab(tab);
                    _clearFilterButton.interactable = CheckFilterStatus();
                }
            });
            _colorSelector.AddTab(tab);
        }
        _colorSample.gameObject.SetActive(false);
    }

    public void SetCategory()
    {
        SetTextCategory();
    }

    private void SetSlidersValues(CollectionEntry[] collectionEntries)
    {
        var project = Session.SessionInfo.CurrentProject;
        if (project.IsSofaProject())
        {
            SetCategory();
            // Sofa projects use the collection category as the range; for example, categories 2, 5
            // and 3 give 2..5, or 0..5 when all fabrics are shown.
            var maxValue = 0;
            var minValue = 0;
            if (collectionEntries != null && collectionEntries.Length > 0)
            {
                minValue = collectionEntries.Min(x => x.category);
                maxValue = collectionEntries.Max(x => x.category);
            }
            
            if (project.IsShowAllFabrics())
                minValue = 0;

            _priceSlider.MinValue = minValue;
            _priceSlider.MaxValue = maxValue;
            // Low and high are set to the full bounds, so a rebuild always starts with an
            // unrestricted range.
            _priceSlider.LowValue = minValue;
            _priceSlider.HighValue = maxValue;
            _priceSlider.UpdateVisuals();
        }
        else
        {
            SetTextPrice();
            // The price minimum starts at float.MaxValue, so the first storePrice replaces it; for
            // example, prices 900, 450 and 1200 give 450..1200.
            var minValue = float.MaxValue;
            var maxValue = 0f;

            if (collectionEntries != null && collectionEntries.Length > 0)
            {
                foreach (var collection in collectionEntries)
                {
                    var fabrics = collection.Fabrics;

                    if (fabrics == null) continue;

                    foreach (var fabric in fabrics)
                    {
                        minValue = Mathf.Min(minValue, fabric.storePrice);
                        maxValue = Mathf.Max(maxValue, fabric.storePrice);
                    }
                }
            }
            else
            {
                // With no collections the range collapses to 0..0.
                minValue = 0f;
                maxValue = 0f;
            }

            if (project.IsShowAllFabrics())
                minValue = 0f;

            _priceSlider.MinValue = minValue;
            _priceSlider.MaxValue = maxValue;
            _priceSlider.LowValue = minValue;
            _priceSlider.HighValue = maxValue;
            _priceSlider.UpdateVisuals();
        }
    }

    private List<string> GetSelectedDropdownOptions(MultyDropdown dropdown)
    {
        // Returns null rather than an empty list when nothing is selected.
        if (dropdown.values.Count == 0) return null;

        List<string> selectedTexts = new List<string>();
        // Iterating over the options keeps option order; for example, options A, B, C with values
        // {2, 0} give [A, C].
        for (var index = 0; index < dropdown.options.Count; index++)
        {
            if (dropdown.values.Contains(index))
            {
                selectedTexts.Add(dropdown.options[index].text);
            }
        }

        return selectedTexts;
    }

    private List<UIColors> GetSelectedColors()
    {
        // As with the dropdowns, no selection yields null.
        if (_colorSelector.SelectedTabs == null || _colorSelector.SelectedTabs.Count == 0) return null;

        List<UIColors> selectedColors = new List<UIColors>();
        foreach (var tab in _colorSelector.SelectedTabs)
        {
            selectedColors.Add((UIColors) Enum.Parse(typeof(UIColors), tab.name));
        }

        return selectedColors;
    }

    /// <summary>
    /// Labels use the default float ToString, and every value change re-runs filtering through
    /// CheckFilterStatus.
    /// </summary>
    private void ChangePriceValue(float minValue, float maxValue)
    {
        _priceRange.x = minValue;
        _priceRange.y = maxValue;

        _lowBorderPriceText.text = _priceRange.x.ToString();
        _highBorderPriceText.text = _priceRange.y.ToString();

        CheckFilterStatus();
    }

    private void SetTextPrice()
    {
        SetSliderText("ЦЕНА (РУБ)");
    }

    private void SetTextCategory()
    {
        SetSliderText("КАТЕГОРИЯ");
    }

    private void SetSliderText(string text)
    {
        _headerSliderText.text = text;
    }

    private void DropdownClick(MultyDropdown dropdown, Text text, bool isFiltering = true)
    {
        // A label is bold while its dropdown has any selection and regular when it is empty.
        text.fontStyle = dropdown.values.Count == 0 ? FontStyle.Normal : FontStyle.Bold;
        if (isFiltering)
        {
            _clearFilterButton.interactable = CheckFilterStatus();
        }
    }

    private void ToggleClick(Toggle toggle, Text text, bool isFiltering = true)
    {
        text.fontStyle = toggle.isOn ? FontStyle.Bold : FontStyle.Normal;
        // A toggle's label is shown bold with the selected grey while on, and regular with the
        // unselected grey while off.
        text.color = toggle.isOn ? DatabaseUI.ColorGraySelected : DatabaseUI.ColorGrayUnselected;
        if (isFiltering)
        {
            _clearFilterButton.interactable = CheckFilterStatus();
        }
    }

    /// <summary>
    /// Reports whether any control differs from its cleared state, where the slider counts only if
    /// it is off its full bounds. It calls Manager.ActionFilterContent on every call, so each
    /// control change triggers filtering.
    /// </summary>
    private bool CheckFilterStatus()
    {
        var currentlyActiveFilter = false;

        if (_sectionsDropdown.values.Count > 0) currentlyActiveFilter = true;
        if (_collectionDropdown.values.Count > 0) currentlyActiveFilter = true;
        if (_designDropdown.values.Count > 0) currentlyActiveFilter = true;
        if (_fabricDropdown.values.Count > 0) currentlyActiveFilter = true;
        if (_onStockToggle.isOn) currentlyActiveFilter = true;
        if (_newToggle.isOn) currentlyActiveFilter = true;
        if (_easyCleanToggle.isOn) currentlyActiveFilter = true;
        if (_bestToggle.isOn) currentlyActiveFilter = true;
        if (_saleToggle.isOn) currentlyActiveFilter = true;
        if (_colorSelector.SelectedTabs != null && _colorSelector.SelectedTabs.Count > 0) currentlyActiveFilter = true;
        if (_priceSlider.HighValue != _priceSlider.MaxValue) currentlyActiveFilter = true;
        if (_priceSlider.LowValue != _priceSlider.MinValue) currentlyActiveFilter = true;
        
        Manager.ActionFilterContent();

        return currentlyActiveFilter;
    }
}
