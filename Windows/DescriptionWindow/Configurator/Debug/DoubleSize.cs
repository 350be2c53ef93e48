/*
 * On Start, replaces the dropdown's options with seven entries of a three-line text.
 */
using TMPro;
using UnityEngine;

namespace Windows.DescriptionWindow.Configurator.Debug
{
    public class DoubleSize : MonoBehaviour
    {
        public TMP_Dropdown dropDown;

        void Start()
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData
            {
                text = "Hello\nHello\nHello\n",
            };

            dropDown.options.Clear();
            // The same OptionData instance is added all seven times, so changing it changes every
            // entry.
            dropDown.options.Add(option); dropDown.options.Add(option); dropDown.options.Add(option); dropDown.options.Add(option);
            dropDown.options.Add(option); dropDown.options.Add(option); dropDown.options.Add(option);
        }
    }
}
