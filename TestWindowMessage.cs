using PelraTro.UiWindows.MessageWindow;
using UnityEngine;

public class TestWindowMessage : MonoBehaviour
{
	public MessageWindowSceneLoader messageWindowSceneLoader;

	/// <summary>
	/// Callable from the component's context menu in the Editor to show a test error message.
	/// </summary>
	[ContextMenu("ShowMessageWindow")]
	public void ShowMessageWindow()
	{
		messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync("Hello", true);
	}

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
