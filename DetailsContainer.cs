/*
 * Key, value and icon entry that Unity can serialize and edit in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class DetailsContainer
{
    public string key;
    public string value;
    public Sprite icon;
}
