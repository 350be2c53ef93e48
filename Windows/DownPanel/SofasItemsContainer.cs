/*
 * Fills a strip of UIItemTile sofa tiles from a collection, reusing pooled tiles and loading
 * full-size previews one after another in a coroutine. Each tile's press, favorite and delete
 * actions are wired to an optional SofaTileItemActionHandler. Pressing a tile opens the loading
 * window and switches the sofa through SofaController, then restores the settings and down panel
 * windows. The last shown collection is kept so the clear-all-favorites button can remove its
 * sofas from the session favorites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.DownPanel
{
    public class SofasItemsContainer : DownPanelContainerBase
    {
        [SerializeField] private UIItemTile _sofasSample;
        [SerializeField] private RectTransform _sofasContent;
        [SerializeField] private Text _sofaPlaceholder;
        [SerializeField] private Text _textBelowIcon;
        /// <summary>
        /// Optional: when null, favorite and delete presses on tiles do nothing and the delete
        /// button is left as Init set it.
        /// </summary>
        private SofaTileItemActionHandler _tileItemActionHandler;
        private List<UIItemTile> _sofasItems = new List<UIItemTile>();
        private ICollection<SofaEntry> _sofasCollection;

        public override void OnPressButtonCleanAllFavorites()
        {
            if (_sofasCollection != null)
            {
                // Iterates a snapshot, so removing favorites cannot alter the sequence being
                // walked if the shown collection is the favorites set itself.
                foreach (var sofaEntry in _sofasCollection.ToArray())
                {
                    if (sofaEntry != null)
                    {
                        Session.SessionInfo.RemoveFavoriteSofa(sofaEntry);
                    }
                }
            }
        }

        public void DeleteAllItem()
        {
            for (var i = 0; i < _sofasItems.Count; i++)
            {
                // DestroyImmediate removes the tiles at once, and clearing the list makes the next
                // spawn instantiate new ones.
                DestroyImmediate(_sofasItems[i].gameObject);
            }

            _sofasItems.Clear();
        }

        public void HideAllItem()
        {
            for (var i = 0; i < _sofasItems.Count; i++)
            {
                _sofasItems[i].gameObject.SetActive(false);
            }
        }

        public void ShowLabel(bool showHide)
        {
            if (_textBelowIcon)
            {
                _textBelowIcon.gameObject.SetActive(showHide);
            }
        }

        public void ShowItemsEmpty(string textPlaceholder = null)
        {
            // An empty array shows only the placeholder, with the favorites text when no text is
            // given.
            ShowItems(Array.Empty<SofaEntry>(), null, textPlaceholder);
        }

        public void ShowItems(ICollection<SofaEntry> source, SofaTileItemActionHandler tileItemActionHandler = null, string textPlaceholder = null)
        {
            _tileItemActionHandler = tileItemActionHandler;
            gameObject.SetActive(true);
            // Cancels any spawn still loading, so two runs never fill the same pooled tiles. The
            // new run starts only if the object is active in the hierarchy, since Unity cannot
            // start coroutines on inactive objects.
            StopAllCoroutines();
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(SpawnSofaTiles(_sofasSample, _sofasContent,  _sofasItems, source, _sofaPlaceholder, textPlaceholder ?? DatabaseUI.Instance.placeholderSofaFavoriteText));
            }
        }

        private IEnumerator SpawnSofaTiles(UIItemTile sample, RectTransform container,
            List<UIItemTile> list, ICollection<SofaEntry> source, Text placeholder = null, string placeholderText = null)
        {
            HideAllItem();
            HideButtonClearAllFavorites();
            _sofasCollection = source;

            var sofasArray = source.ToArray();
            if (placeholder != null)
            {
                placeholder.gameObject.SetActive(source.Empty());
                placeholder.text = placeholderText;
            }


            // Walks the source backwards while filling tiles forwards: localIndex is Count-1-i.
            // With three sofas, entry 2 goes to tile 0 and entry 0 to tile 2, so the collection is
            // shown in reverse.
            for (int i = source.Count - 1; i >= 0; i--)
            {
                var localIndex = Mathf.Abs(i - source.Count + 1);

                var sofaEntry = sofasArray[i];
                if (list.Count <= localIndex)
                {
                    var tileInit = Instantiate(sample, container);
                    tileInit.transform.localScale = Vector3.one;
                    list.Add(tileInit);
                }

                var item = list[localIndex];
                item.gameObject.SetActive(true);
                // Each tile shows the loading placeholder first, and sofas missing from
                // DataContainer.Sofas keep it.
                item.SetDownloadImageAndText(DatabaseUI.Instance.sofaPlaceholder, "loading");
                if (DataContainer.Sofas.ContainsKey(sofaEntry.id))
                {
                    yield return DataContainer.Sofas[sofaEntry.id].Load(sprite =>
                    {
                        // A null sprite falls back to the placeholder sprite.
                        if (sprite == null)
                        {
                            sprite = DatabaseUI.Instance.sofaPlaceholder;
                        }

                        item.Init(sofaEntry.name, "", sprite,
                            a => OnPressItem(sofaEntry),
                            arg0 =>
                            {
                                _tileItemActionHandler?.favoriteAction.Invoke(sofaEntry, arg0);
                            },
                            Session.SessionInfo.FavoriteSofas.ContainsKey(sofaEntry.id),
                            arg0 =>
                            {
                                _tileItemActionHandler?.deleteAction.Invoke(sofaEntry, arg0);
                            },
                            false
                        );
                        // With a handler, the delete button shows only when the handler enables it
                        // and its predicate accepts this sofa.
                        if (_tileItemActionHandler != null)
                        {
                            item.SetActionHandler(_tileItemActionHandler);
                            item.SetIsShowDeleteButton(_tileItemActionHandler.displayDeleteButton && _tileItemActionHandler.onIsShowDeleteButton.Invoke(sofaEntry));
                        }
                    }, ImageQuality.FullSize);
                }

                // Renaming the tile after its sofa id is best effort; any exception is ignored.
                try
                {
                    list[localIndex].gameObject.name = "UIItemTileSampleSofa " + sofaEntry.id;
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // The template is hidden only after all loads have finished.
            sample.gameObject.SetActive(false);
        }
        
        private void OnPressItem(SofaEntry sofaEntry)
        {
            Manager.ShowWindow(UIWindow.LoadSofa);
            var loadWindow = Manager.GetWindow(UIWindow.LoadSofa) as UILoadSofaWindow;
            if (loadWindow != null)
            {
                loadWindow.info.text = "Подготовка " + sofaEntry.name.ToUpper();
            }

            // The switch coroutine runs on MenuManager, so it does not depend on this container
            // staying active. When it finishes, it clears the text, shows the settings and down
            // panel windows and hides the loading window.
            MenuManager.Instance.StartCoroutine(SofaController.SwitchSofa(sofaEntry, entry =>
            {
                if (loadWindow != null)
                {
                    loadWindow.info.text = "";
                }

                Manager.ShowWindow(UIWindow.Settings, true, true);
                Manager.ShowWindow(UIWindow.DownPanel);
                Manager.HideWindow(UIWindow.LoadSofa);
            }, true, true));
        }
    }
}
