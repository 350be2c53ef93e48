/*
 * Fills two name/value text pairs, such as a label like "Фабрика:" with its value beside it.
 */
using TMPro;
using UnityEngine;

namespace Windows.AdsWindow
{
    public class AdsTwoLineInfo : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _firstLineName;
        [SerializeField] private TextMeshProUGUI _firstLineText;
        [SerializeField] private TextMeshProUGUI _secondLineName;
        [SerializeField] private TextMeshProUGUI _secondLineText;

        /// <summary>
        /// Each call overwrites both texts of its line, so callers can first set an empty value and
        /// fill it in later.
        /// </summary>
        public void SetTextFirstLine(string name, string text)
        {
            _firstLineName.text = name;
            _firstLineText.text = text;
        }

        public void SetTextSecondLine(string name, string text)
        {
            _secondLineName.text = name;
            _secondLineText.text = text;
        }
    }
}
