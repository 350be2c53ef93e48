/*
 * Coroutine-driven strip of companion fabrics. SpawnCompanions matches the given companion names
 * against fabrics of products in the current project and shows up to six matches as pooled
 * draggable tiles under a title. It then loads each tile's image in turn. The panel deactivates
 * itself when nothing matches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using FileExtension.sdk.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.DownPanel
{
    public class SameItemsContainer : DownPanelContainerBase
    {
        [SerializeField] private Text _fabricCompanionText;
        [SerializeField] private UIItemDraggableTile _sameSample;
        private List<UIItemDraggableTile> _sameTiles = new List<UIItemDraggableTile>();

        public IEnumerator SpawnCompanions(string fabricTitle, string[] companions)
        {
         
            gameObject.SetActive(true);
            foreach (var tile in _sameTiles)
            {
                tile.gameObject.SetActive(false);
            }

            // The name lookup covers only products of the current project, so companion names
            // outside it are skipped.
            var dictFabricsByNameInProject = GetDictFabricsByNameInProject();
            var _fabricsCompanions = new List<FabricEntry>();
            for (int i = 0; i < companions.GetLength(0); i++)
            {
                // Stops after index 5, so at most the first six names are looked up. A name that
                // fails to match still uses up a slot.
                if (i > 5)
                {
                    break;
                }

                // Only leading spaces are stripped; trailing ones stay part of the lookup key.
                var name = companions[i].TrimStart(' ');
                var entry = DictExtensions.GetValueOrDefault(dictFabricsByNameInProject, name);
                if (entry != null)
                {
                    _fabricsCompanions.Add(entry);
                }
            }

            gameObject.SetActive(!_fabricsCompanions.Empty());

            _fabricCompanionText.text = fabricTitle;

            for (int i = 0; i < _fabricsCompanions.Count; i++)
            {
                var fabricsEntry = _fabricsCompanions[i];
                if (fabricsEntry != null)
                {
                    if (_sameTiles.Count <= i)
                    {
                        var tileInit = Instantiate(_sameSample, _content);
                        tileInit.transform.localScale = Vector3.one;
                        _sameTiles.Add(tileInit);
                    }

                    // The load callback captures localIndex rather than i, because i changes as
                    // the loop advances.
                    var localIndex = i;
                    _sameTiles[i].PreInit(fabricsEntry.name);
                    _sameTiles[i].gameObject.SetActive(true);
                    _sameTiles[i].fabricProductId = fabricsEntry.productId;
                    yield return fabricsEntry.Load(sprite =>
                    {
                        _sameTiles[localIndex].Init(fabricsEntry.name, "", sprite, null,
                            null);
                    });
                }

                // Waits a frame after each tile, so tiles appear one by one.
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Maps fabric name to entry for every project product id found in DataContainer.Fabrics
        /// under its string form. A later product with a fabric of the same name replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, FabricEntry> GetDictFabricsByNameInProject()
        {
            var hashSet = Session.SessionInfo.CurrentProject.Products;
            var fabrics = new Dictionary<string, FabricEntry>();
            foreach (var productId in hashSet)
            {
                var entry = DataContainer.Fabrics.GetValueOrDefault(productId.ToString());
                if (entry != null)
                {
                    fabrics[entry.name] = entry;
                }
            }

            return fabrics;
        }
    }
}
