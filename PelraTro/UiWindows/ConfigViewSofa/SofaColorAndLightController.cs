/*
 * Applies and saves the sofa scene's colour, wall colour, light intensity, light position and
 * background image. On Start it applies the saved configuration, hides the light plane, subscribes
 * to sofa update events and restores the background. The last warm colour is cached so it can be
 * re-applied whenever the sofa or its materials change. Settings are written back to the shared
 * configuration object unless told otherwise, and saved when the component is disabled or the
 * background changes.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Sdk;
using Controllers;
using NaughtyAttributes;
using UnityEngine;

namespace PelraTro.UiWindows.ConfigViewSofa
{
	public class SofaColorAndLightController : MonoBehaviour
	{
		[SerializeField] private Light lightSofa;
		[SerializeField] private UnityEngine.UI.Extensions.ColorPicker.ChangeWallColor changeWallColor;
		[SerializeField, MinMaxSlider(0, 2)] private Vector2 minMaxLight;
		[SerializeField] private LightScrollPlane lightScrollPlane;
		[SerializeField] private BackgroundImageTo3d _backgroundImageTo3d;

		public Action<Vector3> OnWorldPointInBoundPlane;
		
		public static SofaColorAndLightController instance { get; private set; }
		/// <summary>
		/// Keeps the first instance as the singleton. Later duplicates destroy only this component,
		/// not their GameObject.
		/// </summary>
		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
				return;
			}

			if (Equals(instance) == false)
			{
				Destroy(this);
			}
		}

		/// <summary>
		/// Reads ConfigurationSave on every access, so changes made there are seen immediately.
		/// </summary>
		private ConfigurationData _config => ConfigurationSave.ConfigurationData;

		private void Start()
		{
			SetColorConfiguration();
			lightScrollPlane.Hide();
			ConnectEvents();
			SetBackgroundImageIfSet();
		}

		public void HideBackgroundImage()
		{
			_backgroundImageTo3d.HideImage();
		}
		
		public void SetBackgroundImageIfSet()
		{
			if (!string.IsNullOrEmpty(_config.pathToBackgroundImage))
			{
				ShowBackgroundImage(_config.pathToBackgroundImage);
			}
			else
			{
				_backgroundImageTo3d.HideImage();
			}
		}
		
		private void OnDestroy()
		{
			DisconnectEvents();
		}

		/// <summary>
		/// Saves on disable rather than on every change, so slider edits are persisted when the
		/// view closes.
		/// </summary>
		private void OnDisable()
		{
			ConfigurationSave.SaveColorConfiguration();
		}

		public void HidePanel()
		{
			EnableLightScrollPlane(false);
		}

		/// <summary>
		/// A null argument means the current saved configuration. Passing updateConfig false
		/// previews another configuration without writing it back.
		/// </summary>
		public void SetColorConfiguration(ConfigurationData colorConfiguration = null, bool updateConfig = true)
		{
			if (colorConfiguration == null)
			{
				colorConfiguration = _config;
			}

			lightScrollPlane.SetPointToPlane(colorConfiguration.pointInLightPlan);
			SetSofaPiecesColorWarm(colorConfiguration.colorWarmSofa, colorConfiguration.sliderWarmSofa, updateConfig);
			SetWallColor(colorConfiguration.colorWall, updateConfig);
			SetLightIntensive(colorConfiguration.lightIntensive, updateConfig);
		}

		/// <summary>
		/// Undoes the subscriptions made in ConnectEvents so destroyed instances are not called.
		/// </summary>
		private void DisconnectEvents()
		{
			if (GlobalEvents.UpdateSofa != null)
			{
				GlobalEvents.UpdateSofa -= UpdateSofa;
			}

			if (GlobalEvents.SofaMaterialUpdatedAction != null)
			{
				GlobalEvents.SofaMaterialUpdatedAction -= UpdateSofaMaterial;
			}
		}

		private void ConnectEvents()
		{
			GlobalEvents.UpdateSofa += UpdateSofa;
			GlobalEvents.SofaMaterialUpdatedAction += UpdateSofaMaterial;
			// Assignment, not +=, so this replaces any earlier handler on the light plane.
			lightScrollPlane.OnWorldPointInBoundPlane = vector3 =>
			{
				OnWorldPointInBoundPlane?.Invoke(vector3);
			};
		}

		private void UpdateSofaMaterial(SofaEntry obj)
		{
			UpdateSofa();
		}

		/// <summary>
		/// Re-applies the cached colour without setting updateConfig to false. The cached values
		/// are written back to the config again, which leaves it unchanged.
		/// </summary>
		private void UpdateSofa()
		{
			SetSofaPiecesColorWarm(_serColorWarm, _serValueWarm);
		}

		/// <summary>
		/// Last warm colour and slider value applied, used when the sofa is rebuilt or its material
		/// changes.
		/// </summary>
		private Color _serColorWarm = Color.white;
		private float _serValueWarm = 0.5f;


		/// <summary>
		/// Both resets change the config first and then re-apply all of it, so every part of the
		/// view matches the reset values.
		/// </summary>
		public void ResetColorSettings()
		{
			_config.ResetColorSettings();
			SetColorConfiguration();
		}

		public void ResetLightSettings()
		{
			_config.ResetLightSettings();
			SetColorConfiguration();
		}

		public void EnableLightScrollPlane(bool isEnable)
		{
			lightScrollPlane.gameObject.SetActive(isEnable);
		}

		public void SetDistanceLight(float value)
		{
			lightScrollPlane.SetDistanceLight(value);
		}

		public void SetAngleLight(float value)
		{
			lightScrollPlane.DebugSetRotation(value);
		}

		/// <summary>
		/// Forces the light to look at its target every frame.
		/// </summary>
		public void Update()
		{
			lightScrollPlane.ForceUpdateLookAt();
		}

		public void SetSofaPiecesColorWarm(Color colorWarm, float sliderWarm, bool updateConfig = true)
		{
			_serColorWarm = colorWarm;
			_serValueWarm = sliderWarm;
			if (updateConfig)
			{
				_config.sliderWarmSofa = sliderWarm;
				_config.colorWarmSofa = colorWarm;
			}
			var sofaPieces = SofaController.GetSofaPieces();
			if (sofaPieces != null)
			{
				// Tints every material of every sofa piece. Pieces or material lists that are null
				// are skipped.
				foreach (var sofaPiece in sofaPieces)
				{
					if (sofaPiece.materials != null)
					{
						foreach (var material in sofaPiece.materials)
						{
							material.color = colorWarm;
						}
					}
				}
			}
		}

		public void SetWallColor(Color color, bool updateConfig = true)
		{
			if (updateConfig)
			{
				_config.colorWall = color;
			}

			changeWallColor.Color = color;
		}

		public void SetLightIntensive(float value, bool updateConfig = true)
		{
			// Mathf.Lerp clamps the slider value to 0..1. For example, with minMaxLight (0.5,
			// 1.5), a value of 0.5 gives intensity 1.0. The config stores the slider value, not
			// the intensity.
			var light = Mathf.Lerp(minMaxLight.x, minMaxLight.y, value);
			lightSofa.intensity = light;
			if (updateConfig)
			{
				_config.lightIntensive = value;
			}
		}

		/// <summary>
		/// If the dialog is cancelled, the returned path is empty and ShowBackgroundImage does
		/// nothing.
		/// </summary>
		public void SelectBackgroundImage()
		{
			var path = Crosstales.FB.FileBrowser.OpenSingleFile(
				"Выберите картинку",
				"",
				new Crosstales.FB.ExtensionFilter("Image Files", "jpg", "jpeg", "png"));
			
			ShowBackgroundImage(path);
		}

		private void ShowBackgroundImage(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				try
				{
					var bytes = Assets.Scripts.Utility.FileUtility.ReadFileBytes(path);
					if (bytes != null && bytes.Length != 0)
					{
						// The 1x1 texture is a placeholder. LoadImage replaces its size with that
						// of the decoded file. The sprite pivot is bottom-left at 100 pixels per
						// unit.
						var texture2D = new Texture2D(1, 1);
						texture2D.LoadImage(bytes);
						var sprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0, 0), 100);
						_backgroundImageTo3d.SetSprite(sprite);
						_backgroundImageTo3d.ShowImage();
						// The path is stored and saved only after the file was read with non-empty
						// contents, so an unreadable path is not remembered.
						_config.pathToBackgroundImage = path;
						ConfigurationSave.SaveColorConfiguration();
					}
				}
				catch (Exception ex)
				{
					// Errors are logged with the method name prefixed, and the previous image and
					// path stay as they were.
					UnityEngine.Debug.LogException(new Exception("SofaColorAndLightController.ShowBackgroundImage - " + ex));
					return;
				}
			}
		}

		public void ResetBackgroundImage()
		{
			_backgroundImageTo3d.HideImage();
			_config.pathToBackgroundImage = "";
			ConfigurationSave.SaveColorConfiguration();
		}
	}
}
