/*
 * Keeps a list of selected tabs drawn from a registered list. With isSingleSelect, every earlier
 * selection is cleared before a new tab is selected. SelectedTabs is created in Start, so
 * selecting before Start has run fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UIMultiTabSelector : MonoBehaviour
{
    [SerializeField] bool isSingleSelect; 
    [SerializeField] List<UITabToggle> _tabs;

    public bool IsTabsEnables { get; private set; }
    public List<UITabToggle> SelectedTabs { get; private set; }
    
    void Start()
    {
        if (_tabs == null)
        {
            _tabs = new List<UITabToggle>();
        }
        if (SelectedTabs == null)
        {
            SelectedTabs = new List<UITabToggle>();
        }
        IsTabsEnables = true;
    }

    public void AddTab(UITabToggle tab)
    {
        tab.UnselectTab();
        _tabs.Add(tab);
    }

    public void SelectTab(UITabToggle tab)
    {
        // Tabs never added through AddTab, or already selected, are ignored.
        if (_tabs.Contains(tab) && !SelectedTabs.Contains(tab))
        {
            if (isSingleSelect)
            {
                UnselectAllTabs();
            }
            SelectedTabs.Add(tab);
            tab.SelectTab();
        }
    }

    public void UnselectTab(UITabToggle tab)
    {
        if (_tabs.Contains(tab) && SelectedTabs.Contains(tab))
        {
            SelectedTabs.Remove(tab);
            tab.UnselectTab();
        }
    }

    public void UnselectAllTabs()
    {
        // IsTabsEnables stays false while the tabs are unselected and becomes true again once the
        // list is cleared.
        IsTabsEnables = false;
        if (SelectedTabs == null)
        {
            return;
        }
        foreach (var tab in SelectedTabs)
        {
            tab.UnselectTab();
        }
        SelectedTabs.Clear();
        IsTabsEnables = true;
    }
}
