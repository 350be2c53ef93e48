/*
 * Declares a serializable UnityEvent with a bool argument, so bool callbacks can be assigned in
 * the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PelraTro.UiWindows.AuthorizationWindow
{
	[Serializable]
	public class UnityEventBool : UnityEvent<bool>
	{
	}
}
