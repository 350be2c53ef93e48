/*
 * Keeps exactly one tab of _tabs on when the focused tab is in the array. Awake focuses
 * startFirstTab, or else the first tab, then routes every tab's press to SwitchTab. A focus tab
 * outside the array turns all of them off.
 */
using System.Linq;
using UnityEngine;

namespace Windows.DescriptionWindow.Tab
{
    public class TabSwitcher : MonoBehaviour
    {
        [SerializeField]
        private Tab startFirstTab;

        [SerializeField]
        private Tab[] _tabs;

        private void Awake()
        {
            if (_tabs != null && _tabs.Length != 0)
            {
                if (startFirstTab != null)
                {
                    SwitchTab(startFirstTab);
                }
                else
                {
                    SwitchTab(_tabs.First());
                }
                foreach (var tab in _tabs)
                {
                    tab.OnPressTab = OnPressTab;
                }
            }
        }

        void OnPressTab(Tab tab)
        {
            SwitchTab(tab);
        }

        void SwitchTab(Tab tabFocus)
        {
            foreach (var tab in _tabs)
            {
                // Each tab is set on every switch, not only the tabs that change.
                tab.On = tab == tabFocus;
            }
        }
    }
}
