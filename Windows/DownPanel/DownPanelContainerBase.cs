/*
 * Shared base for the down panel's tile strips, which scroll along x. It holds the scroll view,
 * content root and placeholder, and shows or hides a clear-all-favorites button wired to the
 * overridable OnPressButtonCleanAllFavorites. Subclasses fill _content with tiles, and
 * UpdateFiller appends a spacer after them. The public UpdateContainerSize coroutine nudges the
 * content, waits briefly and then scrolls to SelectedCollectionTile.
 */
using System;
using System.Collections;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;
using UnityEngine.UI;


namespace Windows.DownPanel
{
    public abstract class DownPanelContainerBase : MonoBehaviour
    {
        [SerializeField] protected UIDownPanelWindow _downPanelWindow;
        [SerializeField] protected RectTransform _content;
        [SerializeField] protected ScrollRect _scroll;
        [SerializeField] protected Text _placeholder;
        [SerializeField] private float _cellSize = 150f;
        [SerializeField] protected Button _buttonClearAllFavorites;
        [HideInInspector] public UIFabricCollectionTile SelectedCollectionTile;

        protected MenuManager Manager => MenuManager.Instance;

        public virtual void OnPressButtonCleanAllFavorites()
        {
        }

        public void ShowButtonClearAllFavorites()
        {
            if (_buttonClearAllFavorites != null)
            {
                _buttonClearAllFavorites.Show();
                // Clearing listeners first keeps exactly one click handler, however often the
                // button is shown.
                _buttonClearAllFavorites.onClick.RemoveAllListeners();
                _buttonClearAllFavorites.onClick.AddListener(OnPressButtonCleanAllFavorites);
            }
        }

        protected void HideButtonClearAllFavorites()
        {
            if (_buttonClearAllFavorites != null)
            {
                _buttonClearAllFavorites.Hide();
            }
        }

        public RectTransform GetContent()
        {
            return _content;
        }

        public IEnumerator UpdateContainerSize()
        {
            // Passes no target cell, so no child matches in the loop and the final position is
            // left to FocusLastTile.
            yield return UpdateContainerSize(transform, _content, _scroll, null);
        }

        private RectTransform filler;


        protected void UpdateFiller()
        {
            if (filler == null)
            {
                var fill = new GameObject("Filler");
                fill.transform.parent = _content;
                fill.transform.localScale = new Vector3(1, 1, 1);
                filler = fill.AddComponent<RectTransform>();
            }

            // The spacer is one viewport width less one cell wide and 100 high, so a 900-wide
            // viewport with the default 150 cell gives 750. SetSiblingIndex with int.MaxValue
            // moves it after all tiles.
            filler.sizeDelta = new Vector2(_scroll.viewport.rect.width - _cellSize,
                100f);
            filler.SetSiblingIndex(Int32.MaxValue);
        }

        private IEnumerator UpdateContainerSize(Transform container, RectTransform content, ScrollRect scroll,
            Transform cell)
        {
            if (container.gameObject.activeInHierarchy)
            {
                // Shrinks the content width by one unit on every call.
                content.sizeDelta = new Vector2(content.sizeDelta.x - 1, content.sizeDelta.y);
                var cellNumber = 0;
                for (var i = 0; i < content.childCount; i++)
                {
                    if (content.GetChild(i).gameObject.activeInHierarchy)
                    {
                        // Only active children are counted, so cellNumber is the target's position
                        // among visible tiles. The offset is set again after the 0.04 s wait and a
                        // velocity reset, so leftover scroll motion does not shift it.
                        if (cell == content.GetChild(i))
                        {
                            content.anchoredPosition = new Vector2(-(_cellSize * cellNumber), 0);
                            yield return new WaitForSeconds(0.04f);
                            scroll.velocity = Vector2.zero;
                            content.anchoredPosition = new Vector2(-(_cellSize * cellNumber), 0);
                            break;
                        }

                        cellNumber++;
                    }
                }
            }

            yield return new WaitForSeconds(0.04f);
            FocusLastTile();
        }

        /// <summary>
        /// Stops scroll velocity first, then shifts the content so its x is the negative of the
        /// selected tile's local x.
        /// </summary>
        private void FocusLastTile()
        {
            if (SelectedCollectionTile != null)
            {
                _scroll.velocity = Vector2.zero;
                var content = _scroll.content;
                var tile = SelectedCollectionTile;
                content.localPosition = new Vector3(
                    -tile.transform.localPosition.x,
                    content.localPosition.y,
                    content.localPosition.z
                );
                Debug.Log("Focus item");
            }
        }
    }
}
