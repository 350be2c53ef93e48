/*
 * Right-hand info window for the advertised sofas of the current project. Showing it hides
 * unrelated windows and starts LoadSofas, which reloads sofa data from disk, destroys old ad
 * models and loads the project's ads. If there are no ads, it falls back to the sofa or fabric
 * tab. Otherwise RefreshUi fills the panel, using the sofa-project branch or the fabric-project
 * branch. The panel is refreshed again on the global sofa-updated event, which Init subscribes to
 * and OnDestroy removes, and after each slide between sofas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Controllers;
using DefaultNamespace.Controllers;
using FileExtension.sdk.Tools;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.AdsWindow
{
    public class UIAdvWindow : UIAbstractWindow
    {
        [Header("Buttons")] [SerializeField] private Button _slideLeftButton;
        [SerializeField] private Button _slideRightButton;
        [SerializeField] private Button _shownButton;

        [Header("UI")] [SerializeField] private Transform _rootRightPanel;
        [SerializeField] private UIExtraLines _brandTextLines;
        [SerializeField] private TMPro.TextMeshProUGUI _textName;
        [SerializeField] private TMPro.TextMeshProUGUI _textType;
        [SerializeField] private TMPro.TextMeshProUGUI _textDescription;
        [SerializeField] private AdsTwoLineInfo _twoLineInfo;
        [SerializeField] private Color colorImageManufacturer;
        [SerializeField] private Color colorTextManufacturer;

        /// <summary>
        /// Adds listeners and the event subscription on every call, so calling Init twice would
        /// make each click and each sofa update run twice.
        /// </summary>
        public override void Init(MenuManager manager)
        {
            base.Init(manager);

            // Switches to the modifications view. The download screen is shown without making it
            // active or hiding the previous window, Waiting is hidden, the back stack becomes
            // description then configurator, and the lower panel moves to the Applied tab.
            _shownButton.onClick.AddListener(() =>
            {
                Manager.ShowWindow(UIWindow.Modifications);
                Manager.ShowWindow(UIWindow.DowloadScreen, false, false);
                Manager.HideWindow(UIWindow.Waiting);
                Manager.SetStackWindows(UIWindow.DescriptionWindow, UIWindow.Configurator);
                Manager.ActionSwitchDownPanelDelay(UIDownPanelWindow.ActiveTab.Applied);
            });

            GlobalEvents.SofaEntityUpdatedAction += RefreshUi;

            _slideLeftButton.onClick.AddListener(() =>
            {
                // Both slide buttons are disabled before the switch coroutine starts, so repeated
                // clicks cannot overlap. They become interactable again only when RefreshUi
                // receives a non-null sofa.
                _slideRightButton.interactable = false;
                _slideLeftButton.interactable = false;
                // The callback ignores the entry it gets and refreshes from Session's current
                // sofa.
                StartCoroutine(SofaController.SwitchToPreviousSofa(true, entry =>
                {
                    RefreshUi(Session.SessionInfo.CurrentSofa);
                }));
            });

            _slideRightButton.onClick.AddListener(() =>
            {
                _slideRightButton.interactable = false;
                _slideLeftButton.interactable = false;
                StartCoroutine(SofaController.SwitchToNextSofa(true, entry =>
                {
                    RefreshUi(Session.SessionInfo.CurrentSofa);
                }));
            });

            RefreshUi(Session.SessionInfo.CurrentSofa);
        }

        private void OnDestroy()
        {
            if (GlobalEvents.SofaEntityUpdatedAction != null)
                GlobalEvents.SofaEntityUpdatedAction -= RefreshUi;
        }

        /// <summary>
        /// Hides the filter, fabric and modification windows, limits the back stack to the
        /// description window, and then starts loading. LoadSofas is not awaited, so this method
        /// returns before the ads are loaded.
        /// </summary>
        public override void ShowWindow()
        {
            base.ShowWindow();

            Manager.HideWindow(UIWindow.Fabrics);
            Manager.HideWindow(UIWindow.ToggleType);
            Manager.HideWindow(UIWindow.ModificationsFilter);
            Manager.HideWindow(UIWindow.DowloadScreen);

            Manager.SetVisibleHideSofaDescriptionPanel();

            Manager.HideWindow(UIWindow.Modifications);
            Manager.ShowUiElements(UiElementsEnum.ButtonBack | UiElementsEnum.TabsButtons | UiElementsEnum.SofaInfo);
            Manager.SetStackWindows(UIWindow.DescriptionWindow);

            Manager.ShowWindow(UIWindow.DowloadScreen, isSetAsActive: false, isHidePrevious: false);
            Manager.HideWindow(UIWindow.DowloadScreen);
            Manager.HideButtonInfo();
            Manager.ActionUnselectAllTabsForWindow(UIWindow.Ads);
            LoadSofas();
        }

        /// <summary>
        /// Waiting stays visible from the start of loading until one frame after the ads list has
        /// loaded. Old ad models are destroyed before LoadSofasList builds new ones from the
        /// project's ads.
        /// </summary>
        private async void LoadSofas()
        {
            Manager.ShowWindow(UIWindow.Waiting, false, false);

            await DataContainer.Sofas.ReadFromDiskAsync();
            UploadOldModels();

            var adsDictionary = DataContainer.GetAdsByProject(Session.SessionInfo.CurrentProject);
            var ads = adsDictionary;

            await SofaController.instance.LoadSofasList(ads);
            
            Session.SessionInfo.skipLoading = false;

            await Awaiters.NextFrame;
            
            Manager.HideWindow(UIWindow.Waiting);

            // The slide buttons show only when there are at least two ads to move between.
            UpdateSwitchAdsModelButtons(ads);

            // With no ads, the right panel is hidden. Sofa projects go to the sofa list and fabric
            // projects to the fabric filter, and each removes the other window from the back
            // stack.
            if (ads.Empty())
            {
                Manager.HideWindow(UIWindow.Modifications);
                _rootRightPanel.Hide();

                if (Session.SessionInfo.CurrentProject.IsSofaProject())
                {
                    Manager.ShowWindow(UIWindow.Sofas);
                    Manager.RemoveWindowFromStack(UIWindow.FabricsFilter);
                    Manager.ActionSelectSofaTab();
                }
                else
                {
                    Manager.ShowWindow(UIWindow.FabricsFilter);
                    Manager.RemoveWindowFromStack(UIWindow.Sofas);
                    Manager.ActionSelectFabricTab();
                }
            }
            else
            {
                // Auto-rotation is turned on only when there is an ad model to show.
                SofaMoveController.AutoRotate = true;
                RefreshUi(Session.SessionInfo.CurrentSofa);
                Manager.HideButtonInfo();
            }
        }

        /// <summary>
        /// Count() runs on the sequence twice. For example, 1 sofa hides both buttons and 3 sofas
        /// show both.
        /// </summary>
        private void UpdateSwitchAdsModelButtons(IEnumerable<SofaEntry> sofas)
        {
            _slideLeftButton.gameObject.SetActive(sofas.Count() > 1);
            _slideRightButton.gameObject.SetActive(sofas.Count() > 1);
        }

        /// <summary>
        /// Destroys every stored ad model and then empties the dictionary, so no references to
        /// destroyed objects are left in the session.
        /// </summary>
        private void UploadOldModels()
        {
            foreach (var model in Session.SessionInfo.adsModels.Values)
            {
                Destroy(model);
            }

            Session.SessionInfo.adsModels.Clear();
        }

        /// <summary>
        /// Fills the panel for a sofa project. The fabric line lists manufacturer names from the
        /// distinct fabrics of the sofa's parts, skipping null and Discount fabrics. The collection
        /// line lists collection names from GetCollectionsByFabricsBySaved. Both are joined with ",
        /// " and upper-cased, so manufacturers {"a","b"} and {"b"} give "A, B". Exceptions are
        /// logged here, so the lines set before the failure keep their values.
        /// </summary>
        private void RefreshSofaProjectUi(SofaEntry sofa)
        {
            try
            {
                _textName.text = sofa.name;
                _textDescription.text = sofa.artisticDescription;
                _textType.text = sofa.typeOfFurniture;
                _brandTextLines.SetLinesText(new[] {sofa.Manufacturer.name.ToUpper()}, colorImageManufacturer, colorTextManufacturer);

                List<FabricEntry> sofasFabrics = new List<FabricEntry>();
                sofa.parts.ForEach(x =>
                {
                    if (!sofasFabrics.Contains(x.Fabric))
                    {
                        sofasFabrics.Add(x.Fabric);
                    }
                });

                // The lines are cleared first, so an exception further on leaves them empty and
                // not showing the previous sofa's values.
                _twoLineInfo.SetTextFirstLine("Ткани:", "");
                _twoLineInfo.SetTextSecondLine("Коллекции:", "");

                var nameManufacturer = new HashSet<string>();
                var collectionEntries = new HashSet<string>();
                if (sofasFabrics.Any())
                {
                    foreach (var fabricEntry in sofasFabrics)
                    {
                        if (fabricEntry != null && fabricEntry?.type != FabricType.Discount)
                        {
                            GetManufacturer(fabricEntry.manufacturerIds).ToList()
                                .ForEach(x => { nameManufacturer.Add(x); });
                        }
                    }

                    var collections = sofasFabrics.GetCollectionsByFabricsBySaved(true);
                    foreach (var collection in collections)
                    {
                        collectionEntries.Add(collection.name);
                    }
                }

                _twoLineInfo.SetTextFirstLine("Ткани:", string.Join(", ", nameManufacturer).ToUpper());
                _twoLineInfo.SetTextSecondLine("Коллекции:", string.Join(", ", collectionEntries).ToUpper());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Maps manufacturer ids to names. Ids missing from DataContainer.Manufacturers are
        /// skipped, and duplicate names collapse, so {"1","1","x"} with only "1" known gives one
        /// name. A null array throws, and the caller's catch logs it.
        /// </summary>
        private HashSet<string> GetManufacturer(string[] ids)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (var item in ids)
            {
                var manufacturerEntry = DataContainer.Manufacturers.GetValueOrDefault(item);
                if (manufacturerEntry != null)
                {
                    names.Add(manufacturerEntry.name);
                }
            }

            return names;
        }

        /// <summary>
        /// Chooses the collection to show for a fabric project. It first tries the sofa's
        /// adsCollectionProductIdShow and drops it if its product is not content of the current
        /// project. Otherwise it scans the parts' fabrics in order.
        /// </summary>
        private void RefreshFabricsProjectUi(SofaEntry sofa)
        {
            var collectionEntry =
                DataContainer.Collections.GetValueOrDefault(sofa.adsCollectionProductIdShow.ToString());

            if (collectionEntry != null && !Session.SessionInfo.CurrentProject.IsContentProduct(collectionEntry.productId))
                collectionEntry = null;

            // The scan stops at the first non-Discount fabric whose collection exists. If none
            // qualifies, collectionEntry holds the result of the last lookup made, which may be a
            // Discount fabric's collection or null.
            if (collectionEntry == null)
            {
                foreach (var part in sofa.parts)
                {
                    var fabricEntry = part.Fabric;

                    if (Session.SessionInfo.CurrentProject.IsContentProduct(fabricEntry?.productId) &&
                        fabricEntry != null &&
                        fabricEntry.collectionIdProduct != null)
                    {
                        collectionEntry =
                            DataContainer.Collections.GetValueOrDefault(fabricEntry.collectionIdProduct.Value
                                .ToString());
                        if (collectionEntry != null && fabricEntry.type != FabricType.Discount)
                        {
                            break;
                        }
                    }
                }
            }

            // Defaults are set first, then overwritten below when a fabric, collection or
            // manufacturer is found. The second line uses the furniture type as its label and the
            // upper-cased sofa name as its value.
            _textName.text = "";
            _textType.text = "";
            _twoLineInfo.SetTextFirstLine("Фабрика:", "");
            _textDescription.text = sofa.artisticDescription;
            _twoLineInfo.SetTextSecondLine(sofa.typeOfFurniture, sofa.name.ToUpper());

            // The type text comes from the first fabric in the collection whose product is content
            // of the current project.
            FabricEntry fabricEntryForModel = null;
            var listFabrics = collectionEntry?.Fabrics;
            if (listFabrics != null)
            {
                foreach (var fabric in listFabrics)
                {
                    if (Session.SessionInfo.CurrentProject.IsContentProduct(fabric.productId))
                    {
                        fabricEntryForModel = fabric;
                        break;
                    }
                }
            }

            if (fabricEntryForModel != null)
            {
                _textType.text = fabricEntryForModel?.type.ToDescription();
            }

            // A found collection replaces the sofa's artistic description with its caption and
            // sets the brand lines from the collection's manufacturer.
            if (collectionEntry != null)
            {
                _textName.text = collectionEntry?.name;
                _textDescription.text = collectionEntry.caption;
                _brandTextLines.SetLinesManufacturers(collectionEntry.manufacturerId);
            }

            if (sofa?.Manufacturer != null)
            {
                _twoLineInfo.SetTextFirstLine("Фабрика:", sofa?.Manufacturer.name.ToUpper());
            }
        }

        /// <summary>
        /// The right panel is visible exactly when a sofa is given. A null sofa stops here, leaving
        /// the slide buttons as they were.
        /// </summary>
        private void RefreshUi(SofaEntry sofa)
        {
            if (_rootRightPanel != null)
                _rootRightPanel.gameObject.SetActive(sofa != null);

            if (sofa == null)
                return;

            _slideRightButton.interactable = true;
            _slideLeftButton.interactable = true;

            // Clears the UI selection, so no button stays highlighted after a slide.
            eventSystem.SetSelectedGameObject(null);

            // Exceptions from either branch are logged, so the canvas update below still runs.
            try
            {
                if (Session.SessionInfo.CurrentProject.IsSofaProject())
                {
                    RefreshSofaProjectUi(sofa);
                }
                else
                {
                    RefreshFabricsProjectUi(sofa);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Not awaited, so RefreshUi returns before the canvas is rebuilt.
            UpdateCanvasDelayAsync();
        }

        /// <summary>
        /// Waits for the FixedUpdate point of the player loop and then forces every canvas to
        /// rebuild, so layouts reflect the text just set.
        /// </summary>
        private async UniTask UpdateCanvasDelayAsync()
        {
            await UniTask.Yield(PlayerLoopTiming.FixedUpdate);
            Canvas.ForceUpdateCanvases();
        }
    }
}
