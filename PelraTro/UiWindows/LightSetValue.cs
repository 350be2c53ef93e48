/*
 * Snapshot of the light sliders passed between panel and window; warmColor defaults to white.
 */
using UnityEngine;

namespace PelraTro.UiWindows
{
	public class LightSetValue
	{
		public float warmValue;
		public Color warmColor = Color.white;
		public float intensive;
		public float angle;
		public float distance;
	}
}
