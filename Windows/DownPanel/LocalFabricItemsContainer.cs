/*
 * Replaces the base spawning with a single tile listing every fabric in DataContainer marked
 * IsLocalFabric. The fabrics passed in only decide whether the placeholder shows. The tile is
 * created once and kept as the first pool entry. It is initialised without a collection and then
 * switched to its fabric-only display.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

namespace Windows.DownPanel
{
    public class LocalFabricItemsContainer : FabricItemsContainer
    {
        protected override void SpawnItemTiles(UIFabricCollectionTile sample, RectTransform container,
            ICollection<FabricEntry> source, List<UIFabricCollectionTile> list, UnityEngine.UI.Text placeholder = null,
            string placeholderText
                = null, bool onlyProject = true)
        {
            HideButtonClearAllFavorites();
            sample.gameObject.SetActive(false);
            placeholder?.gameObject.SetActive(source.Count == 0);
            if (placeholder != null)
            {
                placeholder.text = placeholderText;
            }
            for (int i = 0; i < list.Count; i++)
            {
                list[i].gameObject.SetActive(false);
            }
            // Only an empty pool creates a tile, so FirstOrDefault below always returns one.
            if (list.Empty())
            {
                var tileInit = Instantiate(sample, container);
                tileInit.transform.localScale = Vector3.one;
                tileInit.OnClickTile = (tile, draggableTile) => { OnClickTile?.Invoke(tile, draggableTile); };
                list.Add(tileInit);
            }
            var fabrics = DataContainer.Fabrics.Values.Where(x => x.IsLocalFabric).ToArray();
            var localTile = list.FirstOrDefault();
            localTile.gameObject.SetActive(true);
            // cellNumber is 0 because this is the only tile shown.
            localTile.Init(new FabricCollectionTileInit
            {
                downPanel = _downPanelWindow,
                cellNumber = 0,
                fabrics = fabrics
            });
            localTile.ShowOnlyFabricTile();
        }
    }
}
