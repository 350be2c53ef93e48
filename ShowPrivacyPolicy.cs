/*
 * Opens a message window with three buttons that open external web pages and one close button. A
 * guard prevents a second open while the previous one is still in progress.
 */
using System;
using PelraTro.UiWindows.MessageWindow;
using UniRx.Async;
using UnityEngine;

public class ShowPrivacyPolicy : MonoBehaviour
{
	[SerializeField]
	private MessageWindowSceneLoader _messageWindowScene;

	private UniTask _showTask;

	public void ShowWindow()
	{
		if (_showTask.IsCompleted)
		{
			// A press that comes before ShowWindowAsync finishes is ignored.
			_showTask = ShowWindowAsync();
		}
	}

	private async UniTask ShowWindowAsync()
	{
		float minButtonSize = 400;
		MessageWindowScene scene = await _messageWindowScene.ShowWindowAsync();
		// All four buttons share a minimum size of 400. The first three keep the window open after
		// opening their page, while the last sets neither a handler nor that flag, so it takes the
		// context's defaults.
		MessageWindowContext context = new MessageWindowContext
		{
			ButtonContexts = new[]
			{
				new MessageWindowButtonContext
				{
					TextButton = "Политика конфиденциальности",
					MinSize = minButtonSize,
					OnPressButton = (_, __) =>
					{
						OpenUrl("http://company.example/privacy-policy-2/");
					},
					IsCloseWindowAfterPress = false,
				},
				new MessageWindowButtonContext
				{
					TextButton = "Правообладатели",
					MinSize = minButtonSize,
					OnPressButton = (_, __) =>
					{
						OpenUrl("http://company.example/pravoobladateli/");
					},
					IsCloseWindowAfterPress = false,
				},
				new MessageWindowButtonContext
				{
					TextButton = "Информация о команде",
					MinSize = minButtonSize,
					OnPressButton = (_, __) =>
					{
						OpenUrl("https://dev-team.example/");
					},
					IsCloseWindowAfterPress = false,
				},
				new MessageWindowButtonContext
				{
					TextButton = "Закрыть",
					MinSize = minButtonSize,
				}
			}
		};
		scene.ShowWindow(context);
	}

	private void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}
}
