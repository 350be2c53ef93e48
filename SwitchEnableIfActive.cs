/*
 * Reports the component's enabled state through a serialized bool event: true on enable, false on
 * disable.
 */
using PelraTro.UiWindows.AuthorizationWindow;
using UnityEngine;


public class SwitchEnableIfActive : MonoBehaviour
{
	[SerializeField] private UnityEventBool switchIfEnable;

	private void OnEnable()
	{
		switchIfEnable?.Invoke(true);

	}

	private void OnDisable()
	{
		switchIfEnable?.Invoke(false);
	}
}
