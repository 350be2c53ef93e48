/*
 * Acts as a static access point to the debug distance and angle events. Whichever instance ran
 * Awake last becomes the target.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PelraTro.UiWindows.ConfigViewSofa.Debug
{
	public class DebugSetValues : MonoBehaviour
	{
		public static DebugSetValues instance;
		public FloatUnityEvent onChangeDistance;
		public FloatUnityEvent onChangeAngle;

		public static void ChangeDistance(float distance)
		{
			instance?.onChangeDistance?.Invoke(distance);
		}

		public static void ChangeAngle(float angle)
		{
			instance?.onChangeAngle?.Invoke(angle);
		}

		/// <summary>
		/// Each Awake overwrites instance, so with several objects only the most recent one
		/// receives values.
		/// </summary>
		private void Awake()
		{
			instance = this;
		}
	}
}
