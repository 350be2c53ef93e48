/*
 * Shows a window with changelog text fetched over the network. ShowChangeLog activates the window
 * and starts LoadChangeLog unless a load is still running. The load shows a loader, downloads the
 * file, bolds certain lines through ReplaceTags, and hides the loader whatever the outcome.
 */
using System;
using System.IO;
using System.Text;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using TMPro;
using UniRx.Async;
using UnityEngine;

public class ChangeLogWindow : MonoBehaviour
{
    private const string changelogInfo = "changelog.txt";
    [SerializeField]
    private TextMeshProUGUI _changeLogText;
    [SerializeField]
    private Transform _loader;

    /// <summary>
    /// Holds the current load so ShowChangeLog can tell whether one is still in flight.
    /// </summary>
    private UniTask _task;

    public void ShowChangeLog()
    {
        gameObject.Show();
        // Reopening the window while a download is running reuses that download instead of
        // starting another.
        if (_task.IsCompleted)
        {
            _task = LoadChangeLog();
        }
    }

    private async UniTask LoadChangeLog()
    {
        _loader.Show();
        _changeLogText.text = "";
        // Any failure, including a non-empty errorString, is only logged. The text then stays
        // empty and the finally block still hides the loader.
        try
        {
            CheckUpdate.DownloadTools.Result loadFile = await DownloadFile($"{FileExtension.NetworkValues.UpdateContentRoot}/changelog.txt");
            if (!string.IsNullOrEmpty(loadFile.errorString))
            {
                throw new Exception("Не удалось получить информацию об изменениях");
            }
            _changeLogText.text = ReplaceTags(loadFile.downloadedString);
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception($"ChangeLogWindow.LoadChangeLog - {e}"));
        }
        finally
        {
            _loader.Hide();
        }
    }

    private string ReplaceTags(string text)
    {
        StringReader stringReader = new StringReader(text);
        StringBuilder stringBuilder = new StringBuilder();
        string line;
        while ((line = stringReader.ReadLine()) != null)
        {
            int equalQuantity = 0;
            foreach (var c in line)
            {
                if (c == '=')
                {
                    equalQuantity += 1;
                }
            }
            // Exactly two '=' characters mark a heading: "=Fixes=" becomes bold, while "== Fixes
            // ==", which has four, is left plain.
            if (equalQuantity == 2)
            {
                line = $"<b>{line}</b>";
            }
            stringBuilder.AppendLine(line);
        }

        return stringBuilder.ToString();
    }

    private async UniTask<CheckUpdate.DownloadTools.Result> DownloadFile(string url)
    {
        return await CheckUpdate.DownloadTools.DownloadFile(new CheckUpdate.DownloadTools.Config {url=url});
    }

    public void OnPressButtonClose()
    {
        gameObject.Hide();
    }
}
