/*
 * Gathers every PriceComponentBase under rootContent, inactive ones included, gives each the
 * current sofa and relays their change events through onUpdate. The same component array is reused
 * to sum price changes and to build a name/value map of the values they display. Components only
 * reach onUpdate after UpdateInfo, called through SetInfo, has subscribed to them.
 */
using System;
using System.Collections.Generic;
using Ru.Seltevel.Data.V2;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using UnityEngine;

    namespace Windows.DescriptionWindow
    {
        public class ConfiguratorTab : TabUpdateBase
        {
            [SerializeField] private Transform rootContent;
            private PriceComponentBase[] _componentBases;
            public Action onUpdate;

            public override void SetInfo(SofaEntry sofa, ProjectDto projectDto)
            {
                UpdateInfo(sofa, projectDto);
            }

            /// <summary>
            /// Rescans the hierarchy on each call and keys entries by the component's name
            /// attribute. If two components share an attribute, only the later one's value is kept.
            /// </summary>
            public Dictionary<string, NameValuePair> GetPriceComponentsPairs()
            {
                var result = new Dictionary<string, NameValuePair>();
                _componentBases = rootContent.GetComponentsInChildren<PriceComponentBase>(true);
                if (_componentBases != null)
                {
                    foreach (var componentBase in _componentBases)
                    {
                        var attribute = componentBase.GetNameAttribute();
                        var value = componentBase.GetValueTextString();
                        result[attribute] = new NameValuePair
                        {
                            name = attribute,
                            value = value
                        };
                    }
                }

                return result;
            }

            protected override void UpdateInfo(SofaEntry sofa, ProjectDto projectDto)
            {
                _componentBases = rootContent.GetComponentsInChildren<PriceComponentBase>(true);
                foreach (var componentBase in _componentBases)
                {
                    componentBase.SetSofa(sofa);
                    // Removing before adding keeps a single subscription per component when
                    // UpdateInfo runs again for the same children.
                    componentBase.onUpdate -= OnUpdate;
                    componentBase.onUpdate += OnUpdate;
                }
            }

            private void OnUpdate(PriceComponentBase componentBase)
            {
                onUpdate?.Invoke();
            }

            /// <summary>
            /// Sums PriceChange over the cached array and scans only when no scan has happened yet.
            /// For components returning 100, -20 and 0, the result is 80.
            /// </summary>
            public float GetSumChangePrice()
            {
                if (_componentBases == null)
                {
                    _componentBases = rootContent.GetComponentsInChildren<PriceComponentBase>(true);
                }

                var currentChangeMoney = 0f;
                if (_componentBases != null)
                {
                    foreach (var componentBase in _componentBases)
                    {
                        currentChangeMoney += componentBase.PriceChange();
                    }
                }

                return currentChangeMoney;
            }
        }
    }
