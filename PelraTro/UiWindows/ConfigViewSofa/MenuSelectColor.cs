/*
 * Relays a picked colour to the single OnChangeColor listener.
 */
using System;
using UnityEngine;

namespace PelraTro.UiWindows.ConfigViewSofa
{
	public class MenuSelectColor : MonoBehaviour
	{
		public Action<Color> OnChangeColor { get; set; }

		public void ChangeColor(Color color)
		{
			OnChangeColor?.Invoke(color);
		}
	}
}
