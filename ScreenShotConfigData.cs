/*
 * Holds settings for one screenshot export: size, image format, JPEG quality, rendering toggles, a
 * sofa entry and a post-export callback.
 */
using PelraTro.SelteVelCore.Data.Entry;
using System;
using UnityEngine;

public class ScreenShotConfigData
{

	public string sizeName = nameof(SizeSpecial.Large);
	/// <summary>
	/// The default pixel size of 3840 by 2160 goes with the default Large size name.
	/// </summary>
	public Vector2Int imageSize = new Vector2Int(3840, 2160);
	public ScreenShotFormat formatImage;
	public int jpgQuality = 80;

	public bool isTransparent = false;
	public bool isShadowEnable = false;
	public bool isShowLogo;
	public SofaEntry currentSofa;

	public Action OnAfterExport;
}
