/*
 * Keeps one selected tab among _tabs. EnableTabs wires each tab's button once, guarded by
 * _isTabsEnables, so a click unselects the current tab and selects the clicked one. Start makes
 * sure the list exists, wires it, then applies the preselected tab.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITabSelector : MonoBehaviour 
{
    [SerializeField] private List<UITab> _tabs;
    [SerializeField] private UITab _preselectedTab = null;

    private bool _isTabsEnables = false;
    private UITab _selectedTab = null;

    public UITab SelectedTab 
    {
        get { return _selectedTab; }
    }

    void Start () 
    {
        if (_tabs == null)
        {
            _tabs = new List<UITab>();
        }

        EnableTabs();

        if (_preselectedTab != null)
        {
           SelectTab(_preselectedTab);
        }
    }

    public void AddTab(UITab tab)
    {
        // Tabs added after EnableTabs has run get no click listener, since the guard stops
        // rewiring.
        if (!_tabs.Contains(tab))
        {
            _tabs.Add(tab);
        }
    }

    public void SelectTab(UITab tab)
    {
        // Tabs not in _tabs are ignored.
        if (_tabs.Contains(tab))
        { 
            UnselectAllTabs();

            _selectedTab = tab;
            tab.SelectTab();
        }
    }

    public void EnableTabs()
    {
        if (_isTabsEnables) return;

        foreach (var tab in _tabs)
        {
            tab.tabButton?.onClick.AddListener(() => 
            {             
                _selectedTab?.UnselectTab();
                tab.SelectTab();
                _selectedTab = tab;
            });           
        }

        _isTabsEnables = true;
    }

    public void UnselectAllTabs()
    {
        if (_selectedTab != null)
        {
            _selectedTab.UnselectTab();
            _selectedTab = null;
        }
    }
}
