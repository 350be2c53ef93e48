/*
 * A tab button with on and off visuals. Setting on activates exactly one of the two objects,
 * reading it reports the on object's active state, and pressing reports the tab to its single
 * listener.
 */
using System;
using UnityEngine;

namespace PelraTro.UiWindows.ConfigViewSofa
{
	public class ItemMenuTab : MonoBehaviour
	{
		[SerializeField] private GameObject onItem;
		[SerializeField] private GameObject offItem;

		public Action<ItemMenuTab> OnPressItem;

		public bool on
		{
			get
			{
				return onItem.activeSelf;
			}
			set
			{
				SwitchItem(value);
			}
		}
    
		public void PressItem()
		{
			OnPressItem?.Invoke(this);
		}

		private void SwitchItem(bool isOn)
		{
			onItem.SetActive(isOn);
			offItem.SetActive(!isOn);
		}
		
		public void On()
		{
			SwitchItem(true);
		}
    
		public void Off()
		{
			SwitchItem(false);
		}
	}
}
