/*
 * Window for the sofa viewer's colour, light and background settings, and for creating local
 * fabrics. It wires the three setting panels and the tab selector to
 * SofaColorAndLightController.instance and mirrors light changes into
 * ConfigurationSave.ConfigurationData. It also moves an on-screen light marker to follow the light
 * plane. Init connects events and then replays the saved light values through the light panel,
 * which applies them to the scene.
 */
using System;
using System.Threading.Tasks;
using PelraTro.UiWindows.ConfigViewSofa;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.Sdk;
using Debug = System.Diagnostics.Debug;
using PelraTro.SelteVelCore;


namespace PelraTro.UiWindows
{
	public class UiConfigViewSofaWindow : UIAbstractWindow
	{
		[SerializeField] private MenuSelectColor menuSelectColor;
		[SerializeField] private MenuSelectLight menuSelectLight;
		[SerializeField] private MenuSelectBackgroundImage menuSelectBackgroundImage;
		
		[SerializeField] private Transform buttonAddFabric;
		[SerializeField] private Image lightSprite;
		[SerializeField] private RectTransform rootRectTransform;
		[SerializeField] private WindowAddLocalFabricSceneLoader _windowAddLocalFabricSceneLoader;
		[SerializeField] private LightMenuTabSelect lightMenuTabSelect;

		public override int displayOrderPriority => -50;

		public override void Init(MenuManager manager)
		{
			base.Init(manager);
			ConnectEvents();
			// The marker stays hidden until the light tab opens.
			lightSprite.gameObject.SetActive(false);
			// ConnectEvents has already run, so this reaches OnChangeLight and applies the saved
			// values to the controller.
			menuSelectLight.SetValueLight(new LightSetValue()
			{
				intensive = ConfigurationSave.ConfigurationData.lightIntensive,
				angle = ConfigurationSave.ConfigurationData.lightAngle,
				distance = ConfigurationSave.ConfigurationData.lightDistance,
				warmValue = ConfigurationSave.ConfigurationData.sliderWarmSofa
			});
		}
		
		public override void ShowWindow()
		{
			// The add-fabric button is shown only to users holding the createLocalFabrics
			// permission.
			var havePermission = Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames.createLocalFabrics);
			buttonAddFabric.gameObject.SetActive(havePermission);
			base.ShowWindow();
		}

		public override void HideWindow()
		{
			base.HideWindow();
			// Closing the tabs also raises onSwitchMenu false for the light menu, which disables
			// the light scroll plane and hides the marker.
			HideAll();
		}

		public void HideAll()
		{
			lightMenuTabSelect.HideAll();
		}

		void ConnectEvents()
		{
			menuSelectColor.OnChangeColor = OnChangeColor;
			menuSelectLight.OnChangeLight = OnChangeLight;
			menuSelectBackgroundImage.OnResetBackgroundImage = OnResetBackgroundImage;
			menuSelectBackgroundImage.OnSelectBackgroundImage = OnSelectBackgroundImage;
			lightMenuTabSelect.onSwitchMenu = OnSwitchMenu;
			lightMenuTabSelect.onPressReset = OnPressReset;
			// The controller instance must exist when Init runs, because this assignment reads it
			// directly.
			SofaColorAndLightController.instance.OnWorldPointInBoundPlane = OnWorldPointInBoundPlane;
		}

		private void OnSelectBackgroundImage()
		{
			if (SofaColorAndLightController.instance)
			{
				SofaColorAndLightController.instance.SelectBackgroundImage();
			}
		}
		
		private void OnResetBackgroundImage()
		{
			if (SofaColorAndLightController.instance)
			{
				SofaColorAndLightController.instance.ResetBackgroundImage();
			}
		}
		
		private void OnChangeLight(LightSetValue value)
		{
			if (SofaColorAndLightController.instance)
			{
				SofaColorAndLightController.instance.SetSofaPiecesColorWarm(value.warmColor, value.warmValue, true);
				SofaColorAndLightController.instance.SetLightIntensive(value.intensive, true);
				SofaColorAndLightController.instance.SetDistanceLight(value.distance);
				SofaColorAndLightController.instance.SetAngleLight(value.angle);
				// Saving happens only inside the instance check, so without a controller nothing
				// is stored.
				var configLightData = ConfigurationSave.ConfigurationData;
				configLightData.lightAngle = value.angle;
				configLightData.colorWarmSofa = value.warmColor;
				configLightData.lightDistance = value.distance;
				configLightData.lightIntensive = value.intensive;
				configLightData.sliderWarmSofa = value.warmValue;
			}
		}

		private void OnPressReset(LightMenuTabSelect.MenuSelectType menu)
		{
			switch (menu)
			{
				case LightMenuTabSelect.MenuSelectType.MenuSelectColor:
					SofaColorAndLightController.instance.ResetColorSettings();
					break;
				case LightMenuTabSelect.MenuSelectType.MenuSelectLight:
					SofaColorAndLightController.instance.ResetLightSettings();
					// ResetValues feeds the defaults back through OnChangeLight, so the sliders,
					// the scene and the saved configuration agree.
					menuSelectLight.ResetValues();
					break;
				case LightMenuTabSelect.MenuSelectType.MenuSelectBackgroundImage:
					OnResetBackgroundImage();
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(menu), menu, null);
			}
		}
		
		private void OnSwitchMenu(LightMenuTabSelect.MenuSelectType type, bool isEnable)
		{
			// Only the light tab matters here: it toggles the light scroll plane and the marker
			// together.
			if (SofaColorAndLightController.instance && type == LightMenuTabSelect.MenuSelectType.MenuSelectLight)
			{
				SofaColorAndLightController.instance.EnableLightScrollPlane(isEnable);
				lightSprite.gameObject.SetActive(isEnable);
			}
		}
		
		private void OnWorldPointInBoundPlane(Vector3 worldPos)
		{
			// Converts the world point to screen space with Camera.main, then into
			// rootRectTransform's local space. The null camera is the one RectTransformUtility
			// uses for a screen-space overlay canvas.
			var screenPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rootRectTransform, screenPoint, null, out screenPoint);
			lightSprite.transform.localPosition = screenPoint;
		}

		private void OnChangeColor(Color color)
		{
			if (SofaColorAndLightController.instance)
			{
				SofaColorAndLightController.instance.SetWallColor(color, true);
			}
		}

		public void OnAddLocalFabrics()
		{
			// Starts the async flow and returns at once.
			OnAddLocalFabricsAsync();
		}

		private async Task OnAddLocalFabricsAsync()
		{
			// While the scene is loading, further presses are ignored.
			if (_windowAddLocalFabricSceneLoader.IsLoading) return;
			var window = await _windowAddLocalFabricSceneLoader.ShowWindowAsync();
			// Each chosen config starts a fabric creation that reports progress into this window.
			window.OnSelectConfig = (config) =>
			{
				OnCreateLocalFabric(config, window);
			};
		}

		private async Task OnCreateLocalFabric(WindowAddLocalFabric.Config config, WindowAddLocalFabric windowAddLocalFabric)
		{
			windowAddLocalFabric.ShowCreateFabricInProcess();
			// One frame passes so the progress view can appear before creation starts.
			await Awaiters.NextFrame;
			windowAddLocalFabric.SetTextProgress("");
			FabricEntry fabricEntry;
			try
			{
				// SetTextProgress is handed over as the progress callback.
				fabricEntry = await CreateLocalFabricsTool.CreateLocalFabric(config.Rapport, config.PathToImage, windowAddLocalFabric.SetTextProgress);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
				windowAddLocalFabric.HideCreateFabricInProcess();
				_windowAddLocalFabricSceneLoader.HideScene();
				return;
			}
			// The fabric is registered under its id, replacing any entry with the same id. The
			// down panel, if found, then updates its local fabric tabs.
			DataContainer.Fabrics[fabricEntry.id] = fabricEntry;
			var uiDownPanelWindow = Manager.GetWindow<UIDownPanelWindow>(UIWindow.DownPanel);
			if (uiDownPanelWindow != null)
			{
				uiDownPanelWindow.ShowLocalFabricTabsIfNeed();
			}

			await Awaiters.NextFrame;
			windowAddLocalFabric.HideCreateFabricInProcess();
			_windowAddLocalFabricSceneLoader.HideScene();
		}
	}
}
