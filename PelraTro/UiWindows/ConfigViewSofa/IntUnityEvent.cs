/*
 * Serializable int UnityEvent so it can be wired in the Inspector.
 */
using System;
using UnityEngine.Events;

namespace PelraTro.UiWindows.ConfigViewSofa
{
    [Serializable]
    public class IntUnityEvent : UnityEvent<int>
    {
    }
}
