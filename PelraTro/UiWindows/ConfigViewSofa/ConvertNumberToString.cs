/*
 * Fans a slider value out to int, float and text events. On enable it pushes the Slider's current
 * value so bound listeners start in sync.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelraTro.UiWindows.ConfigViewSofa
{
	public class ConvertNumberToString : MonoBehaviour
	{
		public IntUnityEvent OnChangeInt;
		public FloatUnityEvent OnChangeFloat;
		public StringUnityEvent OnChangeString;
		Slider slider;

		public void OnChange(float value)
		{
			OnChangeInt?.Invoke((int)value);
			OnChangeFloat?.Invoke(value);
			// Shows at most two decimals: 1.234 gives "1.23" and 3 gives "3".
			OnChangeString?.Invoke(string.Format("{0:0.##}", value));
		}

		void OnEnable()
		{
			if (slider == null)
			{
				slider = GetComponent<Slider>();
			}

			OnChange(slider.value);
		}
	}
}
