/*
 * Turns three sliders and a warm-colour picker into LightSetValue snapshots. Any change rebuilds a
 * full snapshot from all controls and raises OnChangeLight.
 */
using System;
using PelraTro.SelteVelCore.Sdk;
using UnityEngine;
using UnityEngine.UI;

namespace PelraTro.UiWindows
{
	public class MenuSelectLight : MonoBehaviour
	{
		[SerializeField] private Slider sliderLightIntensive;
		[SerializeField] private Slider sliderAngleLight;
		[SerializeField] private Slider sliderDistanceLight;
		[SerializeField] private SelectColorInRawImage lightWarm;
		public Action<LightSetValue> OnChangeLight { get; set; }

		private void Awake()
		{
			ConnectSlider(sliderAngleLight);
			ConnectSlider(sliderDistanceLight);
			ConnectSlider(sliderLightIntensive);
			lightWarm.OnActionColorChange = (color, value) =>
			{
				HandleChange();
			};
		}

		void ConnectSlider(Slider slider)
		{
			slider.onValueChanged.AddListener((_)=> { HandleChange(); });
		}
		
		/// <summary>
		/// Assigning Slider.value raises onValueChanged when the value differs, so listeners may
		/// see intermediate snapshots. The closing HandleChange sends one snapshot with every
		/// value, even when nothing changed.
		/// </summary>
		public void SetValueLight(LightSetValue setValue)
		{
			sliderLightIntensive.value = setValue.intensive;
			sliderAngleLight.value = setValue.angle;
			sliderDistanceLight.value = setValue.distance;
			lightWarm.SetSliderValue(setValue.warmValue);
			HandleChange();
		}

		public void ResetValues()
		{
			// A fresh ConfigurationData supplies its field defaults as the reset values. warmColor
			// is not taken from it, since HandleChange reads the picker's colour.
			ConfigurationData configurationData = new ConfigurationData();
			SetValueLight(new LightSetValue()
			{
				angle = configurationData.lightAngle,
				distance = configurationData.lightDistance,
				intensive = configurationData.lightIntensive,
				warmValue = configurationData.sliderWarmSofa
			});
		}

		private void HandleChange()
		{
			OnChangeLight?.Invoke(new LightSetValue()
			{
				angle = sliderAngleLight.value,
				intensive = sliderLightIntensive.value,
				distance = sliderDistanceLight.value,
				warmValue = lightWarm.GetSliderValue(),
				warmColor = lightWarm._selectColor
			});
		}
	}
}
