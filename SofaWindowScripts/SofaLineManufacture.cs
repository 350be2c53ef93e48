/*
 * Shows one manufacturer's row of item tiles under a name label, and hides the whole row when none
 * of its tiles is active.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SofaWindowScripts
{
    public class SofaLineManufacture : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _labelManufacture;
        [SerializeField] protected RectTransform _tilesContainer;

        /// <summary>
        /// Being a HashSet, adding the same tile twice still counts it once.
        /// </summary>
        private HashSet<UIItemTile> _itemTiles = new HashSet<UIItemTile>();

        public void SetNameManufacture(string nameManufacture)
        {
            _labelManufacture.text = nameManufacture;
        }

        public void AddItem(UIItemTile tile)
        {
            tile.transform.parent = _tilesContainer.transform;
            _itemTiles.Add(tile);
        }

        /// <summary>
        /// Must be called again after tiles are shown or hidden. For example, 3 tiles with 0 active
        /// makes count 0, which hides the row, and an empty set hides it too.
        /// </summary>
        public void UpdateView()
        {
            int count = 0;
            foreach (var tile in _itemTiles)
            {
                if (tile.gameObject.activeSelf)
                {
                    count++;
                }
            }
            gameObject.SetActive(count > 0);
        }
    }
}
