/*
 * Serializable pair of a UIColors title and a Unity Color; data saved under the old colorTitle
 * name still loads.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public struct ColorStats
{
  [FormerlySerializedAs("colorTitle")] public UIColors UiColorTitle;
  public Color color;
}
