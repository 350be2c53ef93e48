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
    MidArt,
    HIGH = FullSize,
    High = FullSize,
    Low = LQ,
    Medium = MQ,
    Middle = MQ,
    Original = FullSize,
    Small = FullSize,
    Tiny = LQ,
    b = LowArt,
    bb = Art,
    bbb = FullSize,
    bc = MidArt,
    c = HQ,
    d = MQ,
    e = LQ,
    g = MipMap,
    gloss = MetalMap,
    hd = HQ,
    md = MQ,
    mobile = MQ,
    mobile_thumbnail = LQ,
    sd = LQ
}

[Serializable]
public struct LoadItemStats
{
    public Sprite icon;
    public string title;
    public string folderTitle;
}
