/*
 * Renders the scene through dedicated cameras into off-screen textures, then either saves the
 * result as PNG or JPG or returns it as a Texture2D. renderCamera1 and backCamera2 are assigned
 * from outside. PrepareCameras switches the main camera off and renderCamera1 on, and RenderImage
 * and CreateScreenCapToTexture switch them back. When no path is given, a save dialog opens in the
 * last directory used, which is remembered in a file at Paths.screenshotDirectoryFullPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Data.Entry;
using Crosstales.FB;
using FileExtension.sdk.Tools;
using UniRx.Async;
using UnityEngine;
using PelraTro.SelteVelCore;

public static class ScreenCapExporter
{
    private const int dpi = 300;
    private const int depth = 64;
    public static Camera renderCamera1;
    public static Camera backCamera2;
    public static Camera mainCamera;

    private static string defaultDirectory;

    /// <summary>
    /// Sets all three cameras to the requested aspect, so 1920x1080 gives about 1.778. It waits 0.1
    /// s before rendering and restores the aspects one frame after rendering.
    /// </summary>
    public static IEnumerator CreateScreenCapWithDelay(ScreenShotConfigData config)
    {
        PrepareCameras();
        // The float cast keeps the fraction; in integers, 1920/1080 would be 1.
        var aspect = (float)config.imageSize.x / config.imageSize.y;
        mainCamera.aspect = aspect;
        backCamera2.aspect = aspect;
        renderCamera1.aspect = aspect;

        yield return new WaitForSeconds(0.1f);
        RenderImage(null, CreateFileName(config), config.imageSize.x, config.imageSize.y, config.formatImage, config.jpgQuality);
        yield return null;

        mainCamera.ResetAspect();
        backCamera2.ResetAspect();
        renderCamera1.ResetAspect();
    }

    /// <summary>
    /// Builds manufacturer_sofa_collections_size_WxH; an unknown manufacturer leaves the first part
    /// empty. Any exception is logged, and a fixed prefix plus a random number from 1000 to 9998 is
    /// returned instead.
    /// </summary>
    private static string CreateFileName(ScreenShotConfigData config)
    {
        try
        {
            var sofa = config.currentSofa;
            var manufacturer = DataContainer.Manufacturers.GetValueOrDefault(sofa.manufacturerId);
            var sofaName = sofa.name;
            var collectionLine = GetCollectionsLine(sofa);
            var manufacturerName = new StringBuilder();
            if (manufacturer != null)
            {
                manufacturerName.Append($"{manufacturer.name ?? ""}");
            }

            return $"{manufacturerName}_{sofaName}_{collectionLine}_{config.sizeName.ToLower()}_{config.imageSize.x}x{config.imageSize.y}";
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogException(new Exception("ScreenCapExporter.CreateFileName " + e.Message));
        }
        return "Nordwell " + UnityEngine.Random.Range(1000, 9999);
    }

    /// <summary>
    /// Collects the name of every collection whose fabricProductId contains the id of a non-COMMON
    /// fabric on any part. The HashSet drops repeats, and the names are joined with spaces, giving
    /// an empty string when nothing matches.
    /// </summary>
    private static string GetCollectionsLine(SofaEntry sofa)
    {
        var collection = new HashSet<string>();
        foreach (SofaEntry.SofaPart part in sofa.parts)
        {
            var fabricId = part.Fabric;
            if (fabricId.type != FabricType.COMMON)
            {
                foreach(var colectionEntry in DataContainer.Collections.Values)
                {
                    if (colectionEntry.fabricProductId.Any(x => x == fabricId.id))
                    {
                        collection.Add(colectionEntry.name);
                    }
                }
            }
        }

        return string.Join(" ", collection);
    }

    /// <summary>
    /// A null or empty path opens the save dialog instead.
    /// </summary>
    public static void CreateScreenCap(string path, int width = 128, int height = 128)
    {
        PrepareCameras();
        RenderImage(path, null, width, height);
    }

    /// <summary>
    /// Yields to the next Update, then renders only renderCamera1, not backCamera2, into an ARGB32
    /// texture that is handed to the caller.
    /// </summary>
    public static async UniTask<Texture2D> CreateScreenCapToTexture(int width = 128, int height = 128)
    {
        await UniTask.Yield(PlayerLoopTiming.Update);
        PrepareCameras();
        var screenShot = new Texture2D(width, height, TextureFormat.ARGB32, false);

        var tempRenderTex = new RenderTexture(width, height, depth);

        var aspect = (float)width / height;
        renderCamera1.aspect = aspect;
        renderCamera1.targetTexture = tempRenderTex;
        await UniTask.Yield(PlayerLoopTiming.Update);
        renderCamera1.Render();

        var old_rt = RenderTexture.active;
        // ReadPixels copies from the active render texture, so the temporary target must be made
        // active first.
        RenderTexture.active = tempRenderTex;
        screenShot.ReadPixels(new Rect(0, 0, tempRenderTex.width, tempRenderTex.height), 0, 0);
        screenShot.Apply();

        RenderTexture.active = old_rt;
        renderCamera1.targetTexture = null;

        mainCamera.gameObject.SetActive(true);
        mainCamera.ResetAspect();
        renderCamera1.gameObject.SetActive(false);
        renderCamera1.ResetAspect();
        return screenShot;
    }

    /// <summary>
    /// Scales with point filtering by blitting onto a temporary render texture and reading it back.
    /// The source's filterMode stays Point afterwards, and RenderTexture.active is left null.
    /// </summary>
    public static Texture2D Resize(Texture2D source, int newWidth, int newHeight)
    {
        source.filterMode = FilterMode.Point;
        var temp = RenderTexture.GetTemporary(newWidth, newHeight);
        temp.filterMode = FilterMode.Point;
        RenderTexture.active = temp;
        Graphics.Blit(source, temp);
        var nTex2D = new Texture2D(newWidth, newHeight);
        nTex2D.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        nTex2D.Apply();
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(temp);
        return nTex2D;
    }

    /// <summary>
    /// Camera.main is read before the main camera is deactivated, since it only finds an active
    /// camera.
    /// </summary>
    private static void PrepareCameras()
    {
        mainCamera = Camera.main;
        mainCamera.gameObject.SetActive(false);
        renderCamera1.gameObject.SetActive(true);
    }

    private static void SetDefaultDirectory(string defaultDirectory)
    {
        ScreenCapExporter.defaultDirectory = defaultDirectory;
    }

    private static void RenderImage(string path, string fileName, int width, int height, ScreenShotFormat format = ScreenShotFormat.PNG, int quality = 75)
    {
        var screenShot = new Texture2D(width, height, TextureFormat.ARGB32, false);
        var temprenderTex = new RenderTexture(width, height, depth);

        // The back camera renders first into the same target, and renderCamera1 renders into it
        // afterwards.
        if (backCamera2 != null && backCamera2.gameObject.activeInHierarchy)
        {
            backCamera2.targetTexture = temprenderTex;
            backCamera2.Render();
            backCamera2.targetTexture = null;
        }
        renderCamera1.targetTexture = temprenderTex;
        renderCamera1.Render();

        var old_rt = RenderTexture.active;
        RenderTexture.active = temprenderTex;
        screenShot.ReadPixels(new Rect(0, 0, temprenderTex.width, temprenderTex.height), 0, 0);
        screenShot.Apply();

        byte[] bytes = null;
        string extension = "png";
        switch (format)
        {
            case ScreenShotFormat.PNG:
                // Encode texture into PNG
                bytes = screenShot.EncodeToPNG();
                extension = "png";
                break;
            case ScreenShotFormat.JPG:
                // Encode texture into JPG
                bytes = screenShot.EncodeToJPG(quality);
                extension = "jpg";
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(format), format, null);
        }

        // With no path, the dialog suggests fileName, or the random fallback name when fileName is
        // empty. If the dialog returns an empty path, nothing is written.
        if (string.IsNullOrEmpty(path))
        {
            var name = "Nordwell " + UnityEngine.Random.Range(1000, 9999).ToString();
            if (!string.IsNullOrEmpty(fileName))
            {
                name = fileName;
            }
            var defaultDirectory = Application.streamingAssetsPath;
            defaultDirectory = GetDefaultScreenShotDirectory(defaultDirectory);
            path = FileBrowser.SaveFile("Сохранить как изображение", defaultDirectory, name, extension);
        }

        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, bytes);
            
            SaveDefaultScreenshotDirectory(path);
        }

        // Restores the previous active render texture, frees the temporaries and switches the main
        // camera back on.
        RenderTexture.active = old_rt;
        temprenderTex.Release();
        UnityEngine.Object.Destroy(temprenderTex);
        UnityEngine.Object.Destroy(screenShot);

        renderCamera1.targetTexture = null;
        mainCamera.gameObject.SetActive(true);
        renderCamera1.gameObject.SetActive(false);
    }

    /// <summary>
    /// Keeps the directory in the static field and rewrites the file; failures are only logged.
    /// </summary>
    private static void SaveDefaultScreenshotDirectory(string path)
    {
        try
        {
            defaultDirectory = Path.GetDirectoryName(path);
            if (File.Exists(Paths.screenshotDirectoryFullPath))
            {
                File.Delete(Paths.screenshotDirectoryFullPath);
            }
            File.WriteAllText(Paths.screenshotDirectoryFullPath, defaultDirectory);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(new Exception("ScreenCapExporter.RenderImage - " + e));
        }
    }

    /// <summary>
    /// Prefers the stored directory if it is non-empty and still exists; otherwise directorySave is
    /// returned unchanged. The static field from an earlier save is still used when the file is
    /// missing.
    /// </summary>
    private static string GetDefaultScreenShotDirectory(string directorySave)
    {
        try
        {
            if (File.Exists(Paths.screenshotDirectoryFullPath))
            {
                defaultDirectory = File.ReadAllText(Paths.screenshotDirectoryFullPath);
            }
            if (!string.IsNullOrEmpty(defaultDirectory) && Directory.Exists(defaultDirectory))
            {
                directorySave = defaultDirectory;
            }
        } 
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(new Exception("ScreenCapExporter.GetDefaultScreenShotDirectory - " + e));
        }
        return directorySave;

    }
}
