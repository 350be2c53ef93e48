/*
 * Modal yes/no dialog. Showing it sets UISofaPainting.IsActive to false, and hiding it sets it
 * back to true. The first ShowMessage overload hides the dialog as soon as yes is pressed. The
 * EndToken overload keeps it open with a progress indicator until the token's isEnd becomes
 * nonzero. Both overloads rebind the button listeners on every call, so only the current actions
 * run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMessageWindow : UIAbstractWindow
{
    [SerializeField] private GameObject _messageWindow;
    [SerializeField] private Text _messageText;

    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;
    [SerializeField] private Text _textYesButton;
    [SerializeField] private Text _textNoButton;
    [SerializeField] private GameObject _progressIndicator;
    public EndToken endToken;

    public override int displayOrderPriority => 350;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        _messageWindow.SetActive(false);
    }

    void HideMessage()
    {
        _messageWindow.SetActive(false);
        UISofaPainting.IsActive = true;
    }

    public void ShowMessage(string message,
        string affirmative, string negative,
        UnityAction action, UnityAction cancelAction, bool isShowNoButton = true)
    {
        UISofaPainting.IsActive = false;

        _messageWindow.SetActive(true);

        _messageText.text = message;

        _yesButton.onClick.RemoveAllListeners();
        // The hide listener is added before the action, so an action that opens a new message is
        // not hidden right after.
        _yesButton.onClick.AddListener(() => { HideMessage(); });
        _yesButton.onClick.AddListener(action);

        _noButton.gameObject.SetActive(isShowNoButton);
        _noButton.onClick.RemoveAllListeners();
        _noButton.onClick.AddListener(() => { HideMessage(); });
        // A null cancel action leaves no just hiding the dialog.
        if (cancelAction != null) _noButton.onClick.AddListener(cancelAction);

        _textYesButton.text = affirmative;
        _textNoButton.text = negative;
    }

    public void ShowMessage(string message, string affirmative, string negative, UnityAction action,
        UnityAction cancelAction, EndToken endToken, bool isShowNoButton = true)
    {
        UISofaPainting.IsActive = false;
        _messageWindow.SetActive(true);
        _messageText.text = message;
        this.endToken = endToken;

        _yesButton.onClick.RemoveAllListeners();
        // The coroutine runs up to its first yield at once, showing the indicator, and the action
        // runs after it.
        _yesButton.onClick.AddListener(() => StartCoroutine(waitLoop()));
        _yesButton.onClick.AddListener(action);

        _noButton.gameObject.SetActive(isShowNoButton);
        _noButton.onClick.RemoveAllListeners();
        _noButton.onClick.AddListener(() => { HideMessage(); });
        if (cancelAction != null) _noButton.onClick.AddListener(cancelAction);

        _textYesButton.text = affirmative;
        _textNoButton.text = negative;
    }

    /// <summary>
    /// Polls once per frame while the token is set and isEnd is 0; a null token ends the wait at
    /// once.
    /// </summary>
    private IEnumerator waitLoop()
    {
        _progressIndicator?.SetActive(true);

        while (endToken != null && endToken.isEnd == 0)
        {
            yield return null;
        }

        _progressIndicator?.SetActive(false);
        HideMessage();
    }

    /// <summary>
    /// Reports the inner message panel's state, not the window object's.
    /// </summary>
    public override bool IsShow()
    {
        return _messageWindow.activeSelf;
    }

    public class EndToken
    {
        public int isEnd;
    }
}
