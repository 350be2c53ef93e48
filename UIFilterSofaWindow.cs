/*
 * Fills six multi-select dropdowns from the sofas that the current project counts as content, and
 * reads the user's choices back as filter criteria. The options are rebuilt on Init and on every
 * ShowWindow, sorted and without duplicates. Every selection change makes that dropdown's label
 * bold or normal, enables the clear button if any dropdown has a selection, and asks the manager
 * to refilter content. FilterItems maps selected indices back to option texts. ClearFilters
 * empties all six dropdowns and then refilters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Data.Entry;
using UnityEngine;
using UnityEngine.UI;
using PelraTro.SelteVelCore;


public class UIFilterSofaWindow : UIAbstractWindow
{
    /// <summary>
    /// Visibility is driven by this animator's "isShow" bool parameter.
    /// </summary>
    [SerializeField] private Animator _animator;
    [SerializeField] private Button   _clearFilterButton;

    [Header("Dropdowns")]
    [SerializeField] private MultyDropdownText _makerDropdown;
    [SerializeField] private MultyDropdownText _typeDropdown;
    [SerializeField] private MultyDropdownText _furnitureGroup;
    [SerializeField] private MultyDropdownText _furnitureForm;
    [SerializeField] private MultyDropdownText _transformationType;
    [SerializeField] private MultyDropdownText _furnitureStyle;

    public override int displayOrderPriority => 150;


    public override void ShowWindow()
    {
        base.ShowWindow();
        AddFilterOptions();
    }

    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        try
        {
            // The listener is added here, so calling Init again would make each click invoke the
            // handler more than once.
            _clearFilterButton.onClick.AddListener(Manager.ActionClearFilter);

            foreach (var t in ForeachDropdowns())
            {
                ConnectDropdown(t);
            }

            // Filling the options here means the dropdowns already hold options before the window
            // is first shown.
            AddFilterOptions();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private IEnumerable<MultyDropdownText> ForeachDropdowns()
    {
        // Init and ClearFilters both iterate this fixed set of six dropdowns.
        return new[] { _makerDropdown, _typeDropdown, _furnitureGroup, _furnitureForm, _transformationType, _furnitureStyle };
    }

    private void ConnectDropdown(MultyDropdownText dropdownText)
    {
        // The lambda captures dropdownText, so the handler knows which dropdown changed. The new
        // value x is ignored, and the state is read from Dropdown.values instead.
        dropdownText.Dropdown.onValueChanged.AddListener(x => { DropdownClick(dropdownText); });
    }

    #region Visibility

    public void SwitchVisibility()
    {
        // Toggles the parameter by reading its current value back from the animator.
        _animator.SetBool("isShow", !_animator.GetBool("isShow"));
    }

    public void SetVisibility(bool state)
    {
        _animator.SetBool("isShow", state);
    }

    #endregion


    #region Sofa Filter Options

    private List<SofaEntry> SofasProject()
    {
        var result = new List<SofaEntry>();

        foreach (var sofa in DataContainer.Sofas.Values)
        {
            // Only sofas whose productId the current project reports as content supply options.
            if (Session.SessionInfo.CurrentProject.IsContentProduct(sofa.productId))
            {
                result.Add(sofa);
            }
        }

        return result;
    }

    private void AddFilterOptions()
    {
        var sofas = SofasProject();
        CreateManufacturersDropDown(sofas);
        CreateTypeOfFurnitureDropDown(sofas);

        if (sofas is { } sofasEnumerable)
        {
            // Each of these fields may hold several backslash-separated values, which SetFilter
            // splits into separate options.
            SetFilter(_furnitureGroup, sofasEnumerable.Select(x => x.furniture_group));
            SetFilter(_furnitureForm, sofasEnumerable.Select(x => x.furniture_form));
            SetFilter(_transformationType, sofasEnumerable.Select(x => x.transformation_type));
            SetFilter(_furnitureStyle, sofasEnumerable.Select(x => x.furniture_style));
        }
    }

    private void SetFilter(MultyDropdownText dropdownText, IEnumerable<string> strings)
    {
        try
        {
            // Values are lowercased before going into the set, so "Modern\Classic" and "modern"
            // yield only "classic" and "modern". FilterItems therefore returns lowercase texts for
            // these four dropdowns.
            var options = new HashSet<string>();

            foreach (var fromItem in strings)
            {
                foreach (var stringsData in SplitString(fromItem))
                {
                    options.Add(stringsData.ToLower());
                }
            }

            var stringOptions = options.ToList();
            stringOptions.Sort();

            // Clearing first replaces the old list instead of appending to it.
            dropdownText.Dropdown.ClearOptions();
            dropdownText.Dropdown.AddOptions(stringOptions);
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception($"UIFilterSofaWindow.SetFilter - {e}"));
        }
    }

    private HashSet<string> SplitString(string text)
    {
        var result = new HashSet<string>();

        // A null or empty field contributes no options.
        if (string.IsNullOrEmpty(text)) return result;

        try
        {
            // For example, "Sofa, \ Bed\r\n" yields "Sofa" and "Bed". A trailing backslash yields
            // an empty segment, and that segment is added as an empty option.
            var parts = text.Split('\\');

            foreach (var stringText in parts)
            {
                var resultText = stringText;
                // Commas are removed, not used as separators, so "a,b" becomes "ab".
                resultText = resultText.Replace(",", "");
                resultText = resultText.Replace("\r", "");
                resultText = resultText.Replace("\n", "");
                resultText = resultText.Trim();
                result.Add(resultText);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception($"UIFilterSofaWindow.SplitString - {e}"));
        }

        return result;
    }

    private void CreateTypeOfFurnitureDropDown(IEnumerable<SofaEntry> sofas)
    {
        var options = new List<string>();

        foreach (var t in sofas)
        {
            // Unlike the split fields, typeOfFurniture is used whole and compared
            // case-sensitively, so "Sofa" and "sofa" appear as two options.
            if (!string.IsNullOrEmpty(t.typeOfFurniture))
            {
                if (!options.Contains(t.typeOfFurniture))
                {
                    options.Add(t.typeOfFurniture);
                }
            }
        }

        options.Sort();
        _typeDropdown.Dropdown.ClearOptions();
        _typeDropdown.Dropdown.AddOptions(options);
    }

    private void CreateManufacturersDropDown(IEnumerable<SofaEntry> sofas)
    {
        var options = new List<string>();

        try
        {
            foreach (var t in sofas)
            {
                // Uses the manufacturer's name when a Manufacturer is present and falls back to
                // manufacturerId. Entries where the resulting value is null are skipped.
                var addedValue = t.manufacturerId;

                if (t.Manufacturer is { } manufacturer)
                {
                    addedValue = manufacturer.name;
                }

                if (addedValue != null
                    && !options.Contains(addedValue)
                    && !options.Any(t1 => t1.Equals(addedValue)))
                {
                    options.Add(addedValue);
                }
            }
        }
        catch (Exception e)
        {
            // If an exception occurs, the options collected so far are still sorted and shown.
            Console.WriteLine(e);
        }

        options.Sort();
        _makerDropdown.Dropdown.ClearOptions();
        _makerDropdown.Dropdown.AddOptions(options);
    }

    #endregion

    #region Action

    public void ClearFilters()
    {
        foreach (var t in ForeachDropdowns())
        {
            ClearFilter(t);
        }

        // Refilters after every dropdown has been emptied.
        Manager.ActionFilterContent();

        _clearFilterButton.interactable = false;
    }

    private void ClearFilter(MultyDropdownText dropdownText)
    {
        dropdownText.Dropdown.ClearValues();
        // Passing false skips CheckFilterStatus, so clearing each dropdown does not trigger its
        // own refilter.
        DropdownClick(dropdownText, false);
    }

    public FilterSofaStats FilterItems()
    {
        return new FilterSofaStats
        {
            maker = GetSelectedDropdownOptions(_makerDropdown.Dropdown),
            type = GetSelectedDropdownOptions(_typeDropdown.Dropdown),
            furniture_group = GetSelectedDropdownOptions(_furnitureGroup.Dropdown),
            furniture_form = GetSelectedDropdownOptions(_furnitureForm.Dropdown),
            transformation_type = GetSelectedDropdownOptions(_transformationType.Dropdown),
            furniture_style = GetSelectedDropdownOptions(_furnitureStyle.Dropdown)
        };
    }

    private void DropdownClick(MultyDropdownText dropdown, bool isFiltering = true)
    {
        // The label is bold while at least one value is selected.
        dropdown.Text.fontStyle = dropdown.Dropdown.values.Count == 0 ? FontStyle.Normal : FontStyle.Bold;

        if (isFiltering)
            _clearFilterButton.interactable = CheckFilterStatus();
    }


    /// <summary>
    /// Besides computing the result, this always calls ActionFilterContent, so every user selection
    /// change triggers a refilter.
    /// </summary>
    private bool CheckFilterStatus()
    {
        var result = false;

        CheckValue(ref result, _makerDropdown);
        CheckValue(ref result, _typeDropdown);
        CheckValue(ref result, _furnitureForm);
        CheckValue(ref result, _furnitureGroup);
        CheckValue(ref result, _furnitureStyle);
        CheckValue(ref result, _transformationType);

        Manager.ActionFilterContent();

        return result;
    }

    /// <summary>
    /// The value can only be set to true here, so one call per dropdown combines to an "any
    /// dropdown has a selection" result.
    /// </summary>
    private void CheckValue(ref bool value, MultyDropdownText dropdownText)
    {
        if (dropdownText.Dropdown.values.Count > 0)
        {
            value = true;
        }
    }


    private List<string> GetSelectedDropdownOptions(MultyDropdown dropdown)
    {
        // Returns null rather than an empty list when nothing is selected.
        if (dropdown.values.Count == 0) return null;

        var result = new List<string>();

        // Walks the options in order, so the texts come out in option order rather than selection
        // order. For example, values {2, 0} give option 0's text and then option 2's text.
        for (var i = 0; i < dropdown.options.Count; i++)
        {
            if (dropdown.values.Contains(i))
            {
                result.Add(dropdown.options[i].text);
            }
        }

        return result;
    }

    #endregion
}
