/*
 * Keeps three menu tabs mutually exclusive, each paired with a panel, and shows a shared reset
 * button while a tab is open. Pressing the open tab closes everything; pressing another closes all
 * and opens that one. Listeners hear onSwitchMenu for each open or close, and onPressReset for the
 * open panel.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.UiWindows.ConfigViewSofa;
using UnityEngine;
using UnityEngine.UI;

namespace PelraTro.UiWindows
{
	public class LightMenuTabSelect : MonoBehaviour
	{
		[SerializeField] private ItemMenuTab lightMenu;
		[SerializeField] private ItemMenuTab colorMenu;
		[SerializeField] private ItemMenuTab selectBackgroundMenu;
		[SerializeField] private Button buttonReset;
		
		[SerializeField] private MenuSelectColor menuSelectColor;
		[SerializeField] private MenuSelectLight menuSelectLight;
		[SerializeField] private MenuSelectBackgroundImage menuSelectBackgroundImage;

		public Action<MenuSelectType, bool> onSwitchMenu; 
		public Action<MenuSelectType> onPressReset; 

		public enum MenuSelectType
		{
			MenuSelectColor,
			MenuSelectLight,
			MenuSelectBackgroundImage
		}

		private void Awake()
		{
			HideAll();
			ConnectEvents();
		}

		public void HideAll()
		{
			lightMenu.on = false;
			colorMenu.on = false;
			selectBackgroundMenu.on = false;
			buttonReset.Hide();
			
			menuSelectLight.Hide();
			menuSelectColor.Hide();
			menuSelectBackgroundImage.Hide();
			
			// Fires false for all three types on every call, including types already closed.
			onSwitchMenu?.Invoke(MenuSelectType.MenuSelectLight, false);
			onSwitchMenu?.Invoke(MenuSelectType.MenuSelectColor, false);
			onSwitchMenu?.Invoke(MenuSelectType.MenuSelectBackgroundImage, false);
		}

		private void ConnectEvents()
		{
			lightMenu.OnPressItem = OnPressItem;
			colorMenu.OnPressItem = OnPressItem;
			selectBackgroundMenu.OnPressItem = OnPressItem;
			buttonReset.onClick.AddListener(OnPressButtonReset);
		}

		/// <summary>
		/// Checks each panel's activeSelf rather than the tabs, and raises onPressReset once for
		/// each active panel.
		/// </summary>
		private void OnPressButtonReset()
		{
			if (menuSelectColor.gameObject.activeSelf)
			{
				onPressReset?.Invoke(MenuSelectType.MenuSelectColor);
			} 
			
			if (menuSelectLight.gameObject.activeSelf)
			{
				onPressReset?.Invoke(MenuSelectType.MenuSelectLight);
			} 
			
			if (menuSelectBackgroundImage.gameObject.activeSelf)
			{
				onPressReset?.Invoke(MenuSelectType.MenuSelectBackgroundImage);
			} 
		}

		private void OnPressItem(ItemMenuTab itemMenu)
		{
			// An already open tab closes the menu instead of reopening.
			if (itemMenu.on)
			{
				HideAll();
					
				return;
			}

			// Because everything closes first, a switch reaches listeners as false for all three
			// types, then true for the chosen one.
			HideAll();
					
			itemMenu.on = true;

			if (itemMenu == lightMenu)
			{
				menuSelectLight.Show();
				onSwitchMenu?.Invoke(MenuSelectType.MenuSelectLight, true);
			} 
			
			if (itemMenu == colorMenu)
			{
				itemMenu.on = true;
				menuSelectColor.Show();
				onSwitchMenu?.Invoke(MenuSelectType.MenuSelectColor, true);
			} 
			
			if (itemMenu == selectBackgroundMenu)
			{
				itemMenu.on = true;
				menuSelectBackgroundImage.Show();
				onSwitchMenu?.Invoke(MenuSelectType.MenuSelectBackgroundImage, true);
			} 
			
			buttonReset.Show();
		}
	}
}
