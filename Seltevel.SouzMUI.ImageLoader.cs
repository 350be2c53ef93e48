/*
 * Image quality levels, plus a struct that pairs an icon sprite with its title and folder title
 * for a loaded item.
 */
using Ru.Seltevel.Data.V2;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

[Serializable]
public enum ImageQuality
{
    LQ,
    MQ,
    HQ,
    Art,

    CubeMap,
    FullSize,
    MipMap,
    NormalMap,
    MetalMap,
    
    LowArt,
    Collage,
    MidArt
}

[Serializable]
public struct LoadItemStats
{
    public Sprite icon;
    public string title;
    public string folderTitle;
}
