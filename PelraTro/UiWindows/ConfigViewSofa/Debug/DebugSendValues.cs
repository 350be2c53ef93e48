/*
 * Forwards distance and angle values to the current debug receiver. If no receiver exists, nothing
 * happens.
 */
using PelraTro.UiWindows.ConfigViewSofa;
using UnityEngine;

namespace PelraTro.UiWindows.ConfigViewSofa.Debug
{
	public class DebugSendValues : MonoBehaviour
	{
		public void ChangeDistance(float distance)
		{
			DebugSetValues.instance?.onChangeDistance?.Invoke((distance));
		}

		public void ChangeAngle(float angle)
		{

			DebugSetValues.instance?.onChangeAngle?.Invoke(angle);
		}
	}
}
