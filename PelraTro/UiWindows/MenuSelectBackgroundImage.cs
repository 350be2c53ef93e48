/*
 * Relays select-image and reset-image presses to the two Action properties, and does nothing when
 * a property is unset.
 */
using System;
using UnityEngine;

namespace PelraTro.UiWindows
{
	public class MenuSelectBackgroundImage : MonoBehaviour
	{
		public Action OnSelectBackgroundImage { get; set; }
		public Action OnResetBackgroundImage { get; set; }
		
		public void OnSelectImage()
		{
			OnSelectBackgroundImage?.Invoke();
		}
		
		public void OnResetImage()
		{
			OnResetBackgroundImage?.Invoke();
		}
	}
}
