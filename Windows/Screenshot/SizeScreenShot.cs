/*
 * Labels a size button once in Awake, e.g. "Large - 5000x2825"; later field changes do not update
 * the label.
 */
using TMPro;
using UnityEngine;

namespace Windows.Screenshot
{
    public class SizeScreenShot : MonoBehaviour
    {
        public Vector2Int size;
        public string name;
        [SerializeField] private TextMeshProUGUI _labelButton;

        private void Awake()
        {
            _labelButton.text = $"{name} - {size.x}x{size.y}";
        }
    }
}
